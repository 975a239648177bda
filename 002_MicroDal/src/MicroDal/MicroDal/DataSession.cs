/*
 * Session over an IDbResource provider that offers typed fetch, execute and scalar calls. Each
 * call takes raw SQL with either positional values or a CommandType and a ParameterCollection. The
 * Fetch overload that takes a mapper is the streaming path: it traces the statement, pulls rows
 * lazily from the provider and traces each row. Every session shares the static mapping cache, the
 * session-storage strategy and two regular expressions that scan SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Text.RegularExpressions;
using MicroDal.Providers;

namespace MicroDal
{
	public class DataSession : IDisposable
	{
		/// <summary>
		/// Provider that runs the statements. The object invariant requires it to be non-null, and
		/// Fetch dereferences it without checking.
		/// </summary>
		IDbResource _resource;


		static MapCache _mapCache;
		static Context.ISessionStorage _sessionStorage;
				
		/// <summary>
		/// Captures the identifier that follows where, update, delete, insert, use, merge, into or
		/// a comma, with optional square brackets and case ignored. For example, "update [Orders]
		/// set" yields tablename Orders. The identifier needs at least two characters, and an
		/// underscore is accepted only as its first character.
		/// </summary>
		static Regex SQL_PATTERN = new Regex(@"(where|update|delete|insert|use|merge|into|,)[\s]*\[?(?<tablename>[a-z_][a-z0-9]+)\]?", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		static Regex PARAM_PATTERN = new Regex(@"\@(?<name>[a-z_][a-z0-9]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		volatile bool _disposed;

		public DataSession(string connectionName)
		{
			Contract.Requires(!string.IsNullOrEmpty(connectionName), null, "!string.IsNullOrEmpty(connectionName)");
		}

		#region API
		public T FetchOne<T>(string sql, params object[] values) where T : new()
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");

			return default(T);
		}

		public T FetchOne<T>(string sql, Func<DbDataReader, T> map, params object[] values)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(map != null, null, "map != null");

			return default(T);
		}

		public T FetchOne<T>(string sql, CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> map)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");
			Contract.Requires(map != null, null, "map != null");

			return default(T);
		}

		public IEnumerable<T> Fetch<T>(string sql, params object[] values) where T : new()
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");

			return null;
		}

		public IEnumerable<T> Fetch<T>(string sql, Func<DbDataReader, T> map, params object[] values)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");

			return null;
		}

		/// <summary>
		/// Runs as an iterator, so nothing happens until the caller starts enumerating, not even
		/// TraceOutput or the provider call, and each new enumeration repeats all of it. Unlike the
		/// other overloads, it states no preconditions.
		/// </summary>
		public IEnumerable<T> Fetch<T>(string sql, CommandType commandType, ParameterCollection parameters, Func<DbDataReader, T> map)
		{
			TraceOutput(sql, commandType, parameters);

			IEnumerable<T> resultSet = _resource.Fetch<T>(sql, commandType, parameters, map);

			int rowReturned = 0;

			// Disposing the provider's enumerator here releases its command and reader even when
			// the caller stops early, for example with First() or break.
			using(var enumerator = resultSet.GetEnumerator()) {
				T row;
				while(enumerator.MoveNext()) {
					row = enumerator.Current;
					// rowReturned counts from zero, so three rows are traced as Row 0, 1 and 2.
					Tracer.WriteTrace("Row: {0}, Data: {1}", rowReturned++, row);
					yield return row;
				}
			}
			// Reached only when every row has been consumed. Three rows log "Rows returned:3",
			// while an early stop logs no total.
			Tracer.WriteMessage("Rows returned:{0}", rowReturned);
		}

		public int Execute(string sql, params object[] values)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");

			return 0;
		}

		public int Execute(string sql, CommandType commandType, ParameterCollection parameters)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");

			return 0;
		}

		public T ExecuteScalar<T>(string sql, params object[] values)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");

			return default(T);
		}

		public T ExecuteScalar<T>(string sql, CommandType commandType, ParameterCollection parameters)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");
			Contract.Requires(parameters != null, null, "parameters != null");

			return default(T);
		}

		static CommandType EstimateCommandType(string sql)
		{
			Contract.Requires(!String.IsNullOrEmpty(sql), "Parameter: sql should not be null or empty", "!string.IsNullOrEmpty(sql)");

			return default(CommandType);
		}
		static string ExtractParameternames(string sql)
		{
			Contract.Requires(sql != null, null, "sql != null");

			return null;
		}
		#endregion


		#region IDisposable
		public void Dispose()
		{

		}
		#endregion

		/// <summary>
		/// Declares that _resource stays non-null for the whole life of the object.
		/// </summary>
		[ContractInvariantMethod]
		void ObjectInvariant()
		{
			Contract.Invariant(this._resource != null, null, "this._resource != null");
		}

		#region API
		public bool IsDisposed
		{
			get
			{
				return false;
			}
		}
		#endregion

		public static DataSession Current { 
			get { 
				return null;
			} 
		}

		private void TraceOutput(string sql, CommandType commandType, ParameterCollection parameterCollection) {
		}
	}
}
