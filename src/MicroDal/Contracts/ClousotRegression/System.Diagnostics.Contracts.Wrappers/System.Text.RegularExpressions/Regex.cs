/*
 * Forwards to a Regex instance's IsMatch and Replace after checking that the input, and for
 * Replace also the replacement, is non-null; the regex itself is not checked.
 */
using System.Text.RegularExpressions;
namespace System.Diagnostics.Contracts.Wrappers.System.Text.RegularExpressions {
	[Serializable]
	public static class Regex
	{
		static internal bool IsMatch(global::System.Text.RegularExpressions.Regex  _regex, string input)
		{
			__ContractsRuntime.Requires(input != null, null, "input != null");
			return _regex.IsMatch(input);
		}

		static internal string Replace(global::System.Text.RegularExpressions.Regex  _regex, string input, string replacement)
		{
			__ContractsRuntime.Requires(input != null, null, "input != null");
			__ContractsRuntime.Requires(replacement != null, null, "replacement != null");
			return _regex.Replace(input, replacement);
		}
	}
}
