/*
 * Indexer get and set on a non-generic IDictionary, each first checking that the key is non-null;
 * neither the dictionary nor the stored value is checked.
 */
using System.Collections;
namespace System.Diagnostics.Contracts.Wrappers.System.Collections {
  public static class IDictionary{
    static internal  object Get(global::System.Collections.IDictionary _dict, object key) {
      __ContractsRuntime.Requires(key != null, null, "key != null");
      return _dict[key];
    }
    static internal  void Set(global::System.Collections.IDictionary _dict, object key, object value) {
      __ContractsRuntime.Requires(key != null, null, "key != null");
      _dict[key]= value;
    }
  }
}
