/*
 * Checks that the format string is non-null, then forwards to string.Format; either argument may
 * be null.
 */
using System;
namespace System.Diagnostics.Contracts.Wrappers.System {
	[Serializable]
	public static class String
	{
		static internal string Format(string format, object arg0, object arg1)
		{
			__ContractsRuntime.Requires(format != null, null, "format != null");
			return string.Format(format, arg0, arg1);
		}
	}
}
