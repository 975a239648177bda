/*
 * Test resource with no database behind it. Every query method only walks the supplied parameters
 * and returns a fixed result: null, -1, an empty sequence or default(T). Parameters are built as
 * OleDbParameter objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace MicroDal.Providers
{
    [ProviderName("Test")]
    internal class TestingDbResource : IDbResource
    {
        /// <summary>
        /// The connection string is ignored; there is no connection to open or dispose.
        /// </summary>
        public TestingDbResource(string connectionstring)
        { }

        public object ExecuteScalar(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            WriteCommandParameters(sql, commandType, parameters);
            return null;
        }

        public int Execute(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            WriteCommandParameters(sql, commandType, parameters);
            // Always reports -1 rows affected.
            return -1;
        }

        public IEnumerable<T> Fetch<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters,
                                       Func<DbDataReader, T> mapper)
        {
            WriteCommandParameters(sql, commandType, parameters);
            // Because this method is an iterator, the parameter walk runs only when the result is
            // enumerated, and the sequence is always empty.
            yield break;
        }

        public T FetchOne<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            WriteCommandParameters(sql, commandType, parameters);
            return default(T);
        }

        private void WriteCommandParameters(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            // Enumerates the parameter sequence without acting on any item, so lazily built
            // parameters are still evaluated.
            foreach (var param in parameters)
            {
            }
        }

        public T GetLastInsertedId<T>()
        {
            return default(T);
        }

        public ParameterInitializer ParameterInitializer
        {
            get
            {
                // Produces OleDbParameter objects and ignores config.Direction, unlike the SQL
                // Server resource.
                return (config, val) =>
                    new OleDbParameter(config.Name, val);
            }
        }

        #region IDisposable Members

        public void Dispose()
        { }

        #endregion
    }
}
