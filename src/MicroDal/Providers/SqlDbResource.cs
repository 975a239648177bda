/*
 * Runs SQL against SQL Server through one SqlConnection that the resource owns and every call
 * reuses. Each query method builds a SqlCommand on that connection, attaches the caller's
 * parameters, and opens the connection if it is not already open. The connection then stays open
 * for later calls and is released only by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace MicroDal.Providers
{
    [ProviderName("System.Data.SqlClient")]
    internal class SqlDbResource : IDbResource
    {
        /// <summary>
        /// Shared by all commands; Dispose sets it to null, so a second Dispose does nothing.
        /// </summary>
        private SqlConnection _connection;

        public SqlDbResource(string connectionString)
        {
            _connection = new SqlConnection(connectionString);
            // With false, server errors raise SqlException instead of arriving as InfoMessage
            // events, so only informational messages reach the handler below.
            _connection.FireInfoMessageEventOnUserErrors = false;
            // Forwards server informational output, such as PRINT text, to Tracer.WriteMessage.
            _connection.InfoMessage += (s, ea) => Tracer.WriteMessage(ea.Message);
        }

        public object ExecuteScalar(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = commandType;

                foreach (var param in parameters)
                    command.Parameters.Add(param);

                // The connection is opened lazily here and left open for later calls on this
                // resource.
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();

                // Returns the first column of the first row, or null when the result set is empty.
                return command.ExecuteScalar();
            }
        }

        public int Execute(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = commandType;

                foreach (var param in parameters)
                    command.Parameters.Add(param);

                if (_connection.State != ConnectionState.Open)
                    _connection.Open();

                // Returns the affected-row count reported by SQL Server, which is -1 for
                // statements such as SELECT.
                return command.ExecuteNonQuery();
            }
        }

        public IEnumerable<T> Fetch<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = commandType;

                foreach (var param in parameters)
                    command.Parameters.Add(param);

                if (_connection.State != ConnectionState.Open)
                    _connection.Open();

                // FetchInternal is an iterator, so no reader is opened until the caller starts
                // enumerating the returned sequence.
                return FetchInternal(command, mapper);
            }
        }

        /// <summary>
        /// Yields one mapper result per row and hands the mapper the reader positioned on that row.
        /// The using block closes the reader on an empty result, at the end, or when the caller
        /// stops enumerating early.
        /// </summary>
        private IEnumerable<T> FetchInternal<T>(SqlCommand command, Func<DbDataReader, T> mapper)
        {
            using (var reader = command.ExecuteReader())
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
            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = commandType;

                foreach (var param in parameters)
                    command.Parameters.Add(param);

                if (_connection.State != ConnectionState.Open) _connection.Open();

                // SingleRow lets the provider return only the first row; any further rows are
                // ignored.
                using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        reader.Close();
                        // No row yields default(T), which is null for reference types and zero for
                        // numbers.
                        return default(T);
                    }

                    var retval = mapper(reader);

                    reader.Close();

                    return retval;
                }
            }
        }

        public T GetLastInsertedId<T>()
        {
            string stmt;

            // @@IDENTITY is numeric on the server and arrives as decimal, so integral types are
            // CAST server-side. The unboxing cast below needs the exact boxed type; for example,
            // T=int needs an Int32.
            switch (typeof(T).Name)
            {
                case "Int32":
                    stmt = "SELECT CAST(@@IDENTITY AS int)";
                    break;
                case "Int64":
                    stmt = "SELECT CAST(@@IDENTITY AS bigint)";
                    break;
                case "Int16":
                    stmt = "SELECT CAST(@@IDENTITY AS smallint)";
                    break;
                case "Byte":
                    stmt = "SELECT CAST(@@IDENTITY AS tinyint)";
                    break;
                case "Decimal":
                    stmt = "SELECT @@IDENTITY";
                    break;
                default:
                    // Any other T, such as Guid or string, is rejected before the connection is
                    // touched.
                    throw new ArgumentException("Type: " + typeof(T).Name + " is not supported.");
            }

            using (var cmd = new SqlCommand(stmt, _connection))
            {
                // If no earlier call has opened the connection, there is no session identity to
                // read, so default(T) is returned.
                if (_connection.State != ConnectionState.Open)
                    return default(T);

                // @@IDENTITY gives the last identity value generated in this connection's session,
                // in any scope including triggers.
                return (T)cmd.ExecuteScalar();
            }
        }

        public ParameterInitializer ParameterInitializer
        {
            get
            {
                // Each call builds a SqlParameter from the configured name, value and direction;
                // SqlClient infers the database type from the value.
                return (config, val) =>
                    {
                        return new SqlParameter(config.Name, val)
                        {
                            Direction = config.Direction
                        };
                    };
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        #endregion
    }
}
