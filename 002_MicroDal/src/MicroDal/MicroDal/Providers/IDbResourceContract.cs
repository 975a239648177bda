/*
 * Carries the preconditions of IDbResource for the contracts tooling named by the ContractClass
 * attribute. Its members are explicit interface implementations on an abstract class, so they are
 * reached only through the interface. Their return values exist only to satisfy the signatures.
 * The SQL text must be non-empty and the parameters non-null, and FetchOne also needs a mapper.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Data;

namespace MicroDal.Providers
{
	[ContractClassFor(typeof(IDbResource))]
	internal abstract class IDbResourceContract : IDbResource
	{
		object IDbResource.ExecuteScalar(string sql, CommandType commandType, ParameterCollection parameters)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");

			return null;
		}

		int IDbResource.Execute(string sql, CommandType commandType, ParameterCollection parameters)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");

			return 0;
		}

		/// <summary>
		/// Unlike its siblings, Fetch declares no preconditions here, so nothing is stated about
		/// empty SQL, null parameters or a null mapper.
		/// </summary>
		IEnumerable<T> IDbResource.Fetch<T>(string sql, CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper)
		{
			return null;
		}

		T IDbResource.FetchOne<T>(string sql, CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");
			Contract.Requires(mapper != null, null, "mapper != null");

			return default(T);
		}
		public void Dispose()
		{
			
		}
	}
}
