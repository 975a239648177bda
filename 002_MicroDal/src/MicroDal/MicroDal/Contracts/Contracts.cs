/*
 * Declares an assembly attribute and a Contract class inside System.Diagnostics.Contracts. The
 * three-argument Requires, Ensures and Invariant methods used across the library have empty
 * bodies, so their conditions are evaluated but never enforced.
 */
using System;
namespace System.Diagnostics.Contracts {
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	class ContractDeclarativeAssemblyAttribute : Attribute
	{
	}

	sealed class Contract
	{
		public static void Ensures(bool condition, string userSuppliedString, string sourceText) { }

		public static void Requires(bool condition, string userSuppliedString, string sourceText) { }

		public static void Invariant(bool condition, string userSuppliedString, string sourceText) { }

	}
}
