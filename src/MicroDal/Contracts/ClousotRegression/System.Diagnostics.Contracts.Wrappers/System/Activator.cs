/*
 * Checks that the type is non-null, then returns a new instance from Activator.CreateInstance.
 */
namespace System.Diagnostics.Contracts.Wrappers.System {
  public static class Activator {
    static internal object CreateInstance(Type type) {
      __ContractsRuntime.Requires(type != null, null, "type != null");
      return global::System.Activator.CreateInstance(type);
  }
}
}
