/*
 * IDbResource provider for SQLite that wraps one SQLiteConnection created from the given
 * connection string. Fetch builds a fresh command on each enumeration, copies the parameters,
 * opens the shared connection if needed and streams mapped rows. Disposing the provider disposes
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.Common;
using System.Diagnostics.Contracts;

namespace MicroDal.Providers
{
	internal class SQLIteDbResource : IDbResource
	{
		SQLiteConnection _connection;


		#region CTOR
		public SQLIteDbResource(string connectionString)
		{
			_connection = new SQLiteConnection(connectionString);
		}
		#endregion

		#region IDbResource Members
		public object ExecuteScalar(string sql, System.Data.CommandType commandType, ParameterCollection parameters)
		{
			return null;
		}
		public int Execute(string sql, System.Data.CommandType commandType, ParameterCollection parameters)
		{
			return 0;
		}
		/// <summary>
		/// Lazy iterator: the command is created and run only when enumeration starts. Leaving the
		/// loop early still disposes the reader and the command through the using blocks.
		/// </summary>
		public IEnumerable<T> Fetch<T>(string sql, System.Data.CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper)
		{
			using (SQLiteCommand command = new SQLiteCommand(sql, this._connection)) {
				try {
					command.CommandType = commandType;

					// Each key is used verbatim as the parameter name, so it must match the
					// placeholder in the SQL, for example "@id".
					foreach (var param in parameters) {
						command.Parameters.AddWithValue(param.Key, param.Value);
					}

					// The connection is opened on first use and left open for later calls. It is
					// closed only through Dispose.
					if (_connection.State != System.Data.ConnectionState.Open)
						_connection.Open();

					using (var reader = command.ExecuteReader()) {
						// An empty result ends the sequence without ever calling the mapper.
						if (!reader.HasRows)
						{
							yield break;
						}
						while (reader.Read()) {
							// The mapper runs once per row while the reader sits on that row, so
							// it must read the values it needs before the next MoveNext.
							yield return mapper(reader);
						}
						reader.Close();
					}

				} finally { }
			}
		}
		public T FetchOne<T>(string sql, System.Data.CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper)
		{
			return default(T);
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
		}
		/// <summary>
		/// Disposes the connection only when called with disposing true and the connection exists.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing && _connection != null)
				_connection.Dispose();
		}
		#endregion

		#region Invariant
		[ContractInvariantMethod]
		void ObjectInvariant()
		{
			Contract.Invariant(_connection != null, null, "_connection != null");
		}
		#endregion

	}
}
