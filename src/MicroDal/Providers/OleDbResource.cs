/*
 * OLE DB implementation of IDbResource over one connection that is created in the constructor,
 * opened by the first command that needs it and kept open until Dispose. Each command method
 * builds a fresh command, copies in the given parameters and runs it; Fetch streams rows through
 * the mapper while FetchOne maps at most the first. Transactions are not supported.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections.Generic;

namespace MicroDal.Providers
{
    internal class OleDbResource : IDbResource
    {
        private OleDbConnection _connection;

        public OleDbResource(string connectionString)
        {
            _connection = new OleDbConnection(connectionString);
        }

        public object ExecuteScalar(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            using (var command = new OleDbCommand(sql, this._connection))
            {
                command.CommandType = commandType;
                // The loop casts each element, so a parameter that is not an OleDbParameter throws
                // InvalidCastException here.
                foreach (OleDbParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open)
                    this._connection.Open();

                return command.ExecuteScalar();
            }
        }

        public int Execute(string sql, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            using (var command = new OleDbCommand(sql, this._connection))
            {
                command.CommandType = commandType;
                foreach (OleDbParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open)
                    this._connection.Open();

                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Being an iterator, this runs nothing until enumeration starts; the command and reader
        /// then stay alive until the sequence is fully read or its enumerator is disposed.
        /// </summary>
        public IEnumerable<T> Fetch<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            using (OleDbCommand command = new OleDbCommand(sql, this._connection))
            {
                command.CommandType = commandType;
                foreach (OleDbParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open) this._connection.Open();

                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    // An empty result ends the sequence at once without calling the mapper.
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
        }

        public T FetchOne<T>(string sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> mapper)
        {
            using (OleDbCommand command = new OleDbCommand(sql, this._connection))
            {
                command.CommandType = commandType;
                foreach (OleDbParameter parameter in parameters)
                    command.Parameters.Add(parameter);

                if (this._connection.State != ConnectionState.Open)
                    this._connection.Open();

                // SingleRow lets the provider stop after the first row; with no rows the result is
                // default(T), e.g. null for a reference type or 0 for int.
                using (OleDbDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                {
                    var result = reader.Read() ? mapper(reader) : default(T);
                    reader.Close();

                    return result;
                }
            }
        }

        /// <summary>
        /// Reads the last identity value generated on this connection, so it must follow the insert
        /// on the same open connection; it does not open the connection itself.
        /// </summary>
        public T GetLastInsertedId<T>()
        {
            using (OleDbCommand command = new OleDbCommand("SELECT @@IDENTITY", this._connection))
            {
                // The cast unboxes, so T must be exactly the runtime type of the returned value or
                // an InvalidCastException is thrown.
                return (T)command.ExecuteScalar();
            }
        }

        public Func<ParameterConfig, object, DbParameter> ParameterInitializer
        {
            get 
            {
                return (config, value) =>
                    {
                        return new OleDbParameter(config.Name, value) { Direction = config.Direction };
                    };
            }
        }

        public string ParameterPattern
        {
            // A name is "?" or "@" plus word characters and must follow a character that is
            // neither; in "Id = @id" the match is " @id" and the name "@id", while "@@IDENTITY"
            // yields no match because no word character follows its first "@".
            get { return @"[^\?@](?<name>[\?@]\w+)"; }
        }

        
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


        public DbTransaction GetTransaction(IsolationLevel isolationLevel)
        {
            throw new NotImplementedException("OleDb dataprovider does not support transactions.");
        }
    }
}
