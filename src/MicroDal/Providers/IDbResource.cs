/*
 * Provider contract that runs SQL on one connection, maps reader rows through a caller's function,
 * builds provider-specific parameters and starts transactions; SqlParser takes its parameter
 * factory and name pattern.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace MicroDal.Providers 
{
    public interface IDbResource : IDisposable 
    {
        object ExecuteScalar(string sql, CommandType commandType, IEnumerable<DbParameter> parameters);
        int Execute(string sql, CommandType commandType, IEnumerable<DbParameter> parameters);

        IEnumerable<T> Fetch<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper);
        T FetchOne<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper);
        T GetLastInsertedId<T>();

        Func<ParameterConfig, object, DbParameter> ParameterInitializer { get; }
        /// <summary>
        /// Regex whose "name" group captures each parameter name found in SQL text.
        /// </summary>
        string ParameterPattern { get; }

        DbTransaction GetTransaction(IsolationLevel isolationLevel);
    }
}
