/*
 * IDbResource that touches no database: command methods return fixed results (null, -1, an empty
 * sequence, default(T)) and transactions are no-op objects.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections.Generic;

namespace MicroDal.Providers
{
    internal class TestingResource : IDbResource
    {
        public TestingResource(string connectionstring)
        {
        }

        public object ExecuteScalar(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            WriteCommandParameters(sql, commandType, parameters);
            return null;
        }

        public int Execute(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            WriteCommandParameters(sql, commandType, parameters);
            return -1;
        }

        /// <summary>
        /// As an iterator, the parameters are enumerated only when the returned sequence is read.
        /// </summary>
        public IEnumerable<T> Fetch<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            WriteCommandParameters(sql, commandType, parameters);
            yield break;
        }

        public T FetchOne<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            WriteCommandParameters(sql, commandType, parameters);
            return default(T);
        }

        /// <summary>
        /// Enumerates the parameter sequence without using it, which forces lazy sequences such as
        /// SqlParser.GetParameterEnumerator to run and raise their name checks.
        /// </summary>
        private void WriteCommandParameters(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            foreach (var item in parameters)
            {
            }
        }

        public T GetLastInsertedId<T>()
        {
            return default(T);
        }

        public void Dispose()
        {
        }


        public Func<ParameterConfig, object, DbParameter> ParameterInitializer
        {
            // Unlike the OLE DB resource, direction is not copied from the config.
            get { return (c, v) => new OleDbParameter(c.Name, v); }
        }

        public string ParameterPattern
        {
            // Same name pattern as SqlClientResource, so parsed names look like "@id".
            get { return @"[^@]?(?<name>@\w+)"; }
        }


        public DbTransaction GetTransaction(IsolationLevel isolationLevel)
        {
            return new Transaction();
        }


        /// <summary>
        /// Commit and Rollback do nothing, so TransactionalScope works over it; DbConnection and
        /// IsolationLevel throw NotImplementedException.
        /// </summary>
        public class Transaction : DbTransaction
        {
            public override void Commit()
            {
            }

            protected override DbConnection DbConnection
            {
                get { throw new NotImplementedException(); }
            }

            public override IsolationLevel IsolationLevel
            {
                get { throw new NotImplementedException(); }
            }

            public override void Rollback()
            {
            }
        }
    }
}
