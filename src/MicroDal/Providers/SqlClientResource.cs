/*
 * SQL Server implementation of IDbResource around one SqlConnection that is opened on first use
 * and kept open until Dispose. GetTransaction stores the transaction it begins, and every command
 * created afterwards is given it, so later work runs inside that transaction. Each public command
 * method first rejects use after Dispose, then builds a command, copies parameters in and runs it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Generic;

namespace MicroDal.Providers
{
    internal class SqlClientResource : IDbResource
    {
        private SqlConnection _connection;
        private bool _disposed;
        /// <summary>
        /// Set by GetTransaction and passed to every command created afterwards; SqlClient rejects
        /// commands on a connection with a pending local transaction unless they carry it.
        /// </summary>
        private SqlTransaction _tx;

        public SqlClientResource(string connectionString)
        {
            _connection = new SqlConnection(connectionString);
            // With false, server errors are thrown as SqlException instead of being delivered
            // through InfoMessage, so the handler below sees only informational messages such as
            // PRINT output.
            _connection.FireInfoMessageEventOnUserErrors = false;
            _connection.InfoMessage += (s, ea) => { Tracer.WriteMessage(ea.Message); };
            _disposed = false;
        }

        public object ExecuteScalar(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            if(_disposed)
                throw new ObjectDisposedException("SqlClientResource was disposed.");

            using (var command = new SqlCommand(sql, this._connection, _tx))
            {
                command.CommandType = commandType;
                // Each element is cast, so a parameter that is not a SqlParameter throws
                // InvalidCastException.
                foreach (SqlParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open)
                    this._connection.Open();

                return command.ExecuteScalar();
            }
        }

        public int Execute(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            if (_disposed)
                throw new ObjectDisposedException("SqlClientResource was disposed.");

            using (var command = new SqlCommand(sql, this._connection, _tx))
            {
                command.CommandType = commandType;
                foreach (SqlParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open)
                    this._connection.Open();

                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Not an iterator itself, so the disposed check and connection opening happen at call
        /// time, while the reader runs only when the returned sequence is enumerated.
        /// </summary>
        public IEnumerable<T> Fetch<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            if (_disposed)
                throw new ObjectDisposedException("SqlClientResource was disposed.");

            using (SqlCommand command = new SqlCommand(sql, this._connection, _tx))
            {
                command.CommandType = commandType;
                foreach (SqlParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open) 
                    this._connection.Open();

                return FetchInternal(command, mapper);
            }
        }

        /// <summary>
        /// Iterator that opens the reader on the first MoveNext, maps each row through the mapper
        /// and closes the reader when enumeration finishes or is abandoned.
        /// </summary>
        private IEnumerable<T> FetchInternal<T>(SqlCommand command, Func<DbDataReader, T> mapper)
        {
            using (SqlDataReader reader = command.ExecuteReader())
            {
                if (!reader.HasRows)
                {
                    reader.Close();
                    yield break;
                }

                while (reader.Read())
                    yield return mapper(reader);

                reader.Close();
            }
        }

        public T FetchOne<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            if (_disposed)
                throw new ObjectDisposedException("SqlClientResource was disposed.");

            using (SqlCommand command = new SqlCommand(sql, this._connection, _tx))
            {
                command.CommandType = commandType;
                foreach (SqlParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open)
                    this._connection.Open();

                // SingleRow lets the server stop after the first row; no rows yields default(T).
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                {
                    var result = reader.Read() ? mapper(reader) : default(T);
                    reader.Close();

                    return result;
                }
            }
        }

        public T GetLastInsertedId<T>()
        {
            if(_disposed)
                throw new ObjectDisposedException("SqlClientResource was disposed.");
            string sql;
            // @@IDENTITY is numeric(38,0) and would come back as a boxed decimal, so the CAST
            // makes the boxed type equal T for the unboxing cast below; for T = long the query
            // casts AS bigint and returns a boxed Int64. Any type not listed, such as Guid, throws
            // ArgumentException.
            switch (typeof(T).Name)
            {
                case "Int32": sql = "SELECT CAST(@@IDENTITY AS int)"; break;
                case "Int64": sql = "SELECT CAST(@@IDENTITY AS bigint)"; break;
                case "Int16": sql = "SELECT CAST(@@IDENTITY AS smallint)"; break;
                case "Byte": sql = "SELECT CAST(@@IDENTITY AS tinyint)"; break;
                case "Decimal": sql = "SELECT @@IDENTITY"; break;
                default:
                    throw new ArgumentException("Type: " + typeof(T).Name + " is not supported.");
            }

            using (SqlCommand command = new SqlCommand(sql, this._connection, _tx))
            {
                // Returns default(T), e.g. 0, when the connection is not open, since @@IDENTITY is
                // scoped to the session that did the insert.
                if (this._connection.State != ConnectionState.Open)
                    return default(T);

                return (T)command.ExecuteScalar();
            }
        }

        public Func<ParameterConfig, object, DbParameter> ParameterInitializer
        {
            get 
            {
                return (config, val) =>
                    {
                        return new SqlParameter(config.Name,val) {Direction = config.Direction};
                    };
            }
        }

        public string ParameterPattern
        {
            // The leading non-"@" character is optional, so a name at the very start of the text
            // also matches; in "WHERE Id=@id" the captured name is "@id".
            get { return @"[^@]?(?<name>@\w+)"; }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The body runs once, guarded by _disposed; only the disposing path disposes the
        /// connection and writes the trace line.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if(disposing)
                {
                    if(_connection != null)
                        _connection.Dispose();

                    Tracer.WriteTrace("SqlClientResource disposed.");                    
                }
                
                _connection = null;
                _disposed = true;
            }
        }


        public DbTransaction GetTransaction(IsolationLevel isolationLevel)
        {
            if(_connection.State != ConnectionState.Open)
                _connection.Open();

            _tx = _connection.BeginTransaction(isolationLevel);

            return _tx;
        }
    }
}
