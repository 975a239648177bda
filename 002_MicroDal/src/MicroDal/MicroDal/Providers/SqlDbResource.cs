/*
 * IDbResource provider for SQL Server that wraps one SqlConnection built from the given connection
 * string. Fetch creates a new SqlCommand on each enumeration, copies every name/value pair into
 * its parameters, opens the shared connection if it is not already open and streams rows through
 * the mapper. Disposing the provider disposes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics.Contracts;

namespace MicroDal.Providers
{
	internal class SqlDbResource : IDbResource
	{
		SqlConnection _connection;


		#region CTOR
		public SqlDbResource(string connectionString)
		{
			_connection = new SqlConnection(connectionString);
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
		/// Lazy iterator: the command runs only when enumeration begins. An early stop still
		/// disposes the reader and the command through the using blocks.
		/// </summary>
		public IEnumerable<T> Fetch<T>(string sql, System.Data.CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> mapper)
		{
			using (SqlCommand command = new SqlCommand(sql, this._connection)) {
				try {
					command.CommandType = commandType;


					foreach (var param in parameters) {
						command.Parameters.AddWithValue(param.Key, param.Value);
					}

					// Opens the connection on first use and keeps it open for later calls until
					// Dispose.
					if(_connection.State != System.Data.ConnectionState.Open)
						_connection.Open();

					using(SqlDataReader reader = command.ExecuteReader()) {
						// With no rows, Read returns false at once, so the sequence is empty and
						// the mapper never runs.
						while(reader.Read()) {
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
