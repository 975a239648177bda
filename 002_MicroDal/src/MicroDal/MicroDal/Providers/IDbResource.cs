/*
 * Provider abstraction that DataSession hands its SQL to. Each member takes SQL text, a
 * CommandType and a ParameterCollection, and the fetch members also take a reader-to-T mapper. The
 * type is disposable, and its preconditions are declared in IDbResourceContract.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.Contracts;

namespace MicroDal.Providers
{
	[ContractClass(typeof(IDbResourceContract))]
	internal interface IDbResource : IDisposable
	{
		object ExecuteScalar(string sql, System.Data.CommandType commandType, ParameterCollection parameters);
		int Execute(string sql, System.Data.CommandType commandType, ParameterCollection parameters);
		IEnumerable<T> Fetch<T>(string sql, System.Data.CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper);
		T FetchOne<T>(string sql, System.Data.CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper);
	}
}
