/*
 * Wraps one SQLite connection behind IDbResource and uses it to run commands that return a scalar,
 * an affected-row count, mapped rows or a transaction. Each query method builds a command on the
 * shared connection, adds the caller's parameters, opens the connection if it is not already open,
 * then executes. The connection stays open between calls until Dispose releases it.
 * GetLastInsertedId reads a value only after an earlier call has opened the connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Data.SQLite;

namespace MicroDal.Providers
{
    [ProviderName("System.Data.SQLite")]
    public class SQLiteResource : IDbResource
    {
        /// <summary>
        /// Created unopened in the constructor, opened by the first command or transaction, and set
        /// to null by Dispose.
        /// </summary>
        private SQLiteConnection _connection;

        public SQLiteResource(string connectionString)
        {
            _connection = new SQLiteConnection(connectionString);
        }


        public object ExecuteScalar(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            using (var command = new SQLiteCommand(sql, _connection))
            {
                command.CommandType = commandType;
                foreach (var param in parameters)
                {
                    command.Parameters.Add(param);
                }
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();
                return command.ExecuteScalar();
            }
        }

        public int Execute(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            using (var command = new SQLiteCommand(sql, _connection))
            {
                command.CommandType = commandType;
                foreach (var param in parameters)
                {
                    command.Parameters.Add(param);
                }
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// An iterator, so nothing runs until enumeration starts, not even opening the connection.
        /// The command and reader stay alive until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<T> Fetch<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            using (var command = new SQLiteCommand(sql, _connection))
            {
                command.CommandType = commandType;
                foreach (var param in parameters)
                {
                    command.Parameters.Add(param);
                }
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();
                var reader = command.ExecuteReader();
                // With no rows the reader is closed here and the caller gets an empty sequence.
                if (!reader.HasRows)
                {
                    reader.Close();
                    yield break;
                }
                while (reader.Read())
                {
                    // The mapper sees the reader positioned on the current row, so it must copy
                    // values out rather than keep the reader.
                    yield return mapper(reader);
                }
                reader.Close();
            }
        }
        

        public T FetchOne<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            using (var command = new SQLiteCommand(sql, _connection))
            {
                command.CommandType = commandType;
                foreach (var param in parameters)
                {
                    command.Parameters.Add(param);
                }
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();
                var reader = command.ExecuteReader(CommandBehavior.SingleRow);
                // If no row comes back, the result is default(T), for example null for a class or
                // 0 for an int.
                var result = reader.Read() ? mapper(reader) : default(T);
                reader.Close();
                return result;
            }
        }


        public T GetLastInsertedId<T>()
        {
            using (var command = new SQLiteCommand("SELECT last_insert_rowid()", _connection))
            {
                // The per-connection last_insert_rowid is queried only on an open connection,
                // otherwise default(T) is returned. The unboxing cast needs T to match the boxed
                // result type exactly.
                return _connection.State == ConnectionState.Open ? (T)command.ExecuteScalar() : default(T);
            }
        }

        public Func<ParameterConfig, object, DbParameter> ParameterInitializer
        {
            get
            {
                return (config, value) =>
                    {
                        // Name and direction come from the config, while the value's runtime type
                        // decides the SQLite type.
                        return new SQLiteParameter(config.Name, value) { Direction = config.Direction };
                    };
            }
        }

        public string ParameterPattern
        {
            // Captures each @-prefixed token, so "WHERE id = @id" yields "@id" in the name group.
            get { return @"[^@]?(?<name>@\w+)"; }
        }

        public DbTransaction GetTransaction(IsolationLevel isolationLevel)
        {
            if (_connection.State != ConnectionState.Open)
                _connection.Open();

            return _connection.BeginTransaction(isolationLevel);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulling the connection makes a second Dispose call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }
    }
}
