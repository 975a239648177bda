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

			object retVal = default(object);
			return retVal;
		}

		int IDbResource.Execute(string sql, CommandType commandType, ParameterCollection parameters)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");

			int retVal = default(int);
			return retVal;
		}

		IEnumerable<T> IDbResource.Fetch<T>(string sql, CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper)
		{
			IEnumerable<T> retVal = default(IEnumerable<T>);
			return retVal;
		}

		T IDbResource.FetchOne<T>(string sql, CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");
			Contract.Requires(mapper != null, null, "mapper != null");

			T retVal = default(T);
			return retVal;
		}
		public void Dispose()
		{
			
		}
	}
}
