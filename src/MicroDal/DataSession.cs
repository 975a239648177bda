namespace MicroDal
{
    using MicroDal.Providers;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq.Expressions;

    /// <summary>
    /// The MicroDal session facade, </br>
    /// MicroDal resolves the active provider by specifying the ConnectionName attribute in app.config </br>
    /// Example of configuring MySql provider </br>
    /// - &lt; add name="sakila" connectionString="&lt;Connection.string>" providerName="MySql.Data.MySqlClient"/>&lt;/br>
    /// </summary>
    public sealed class DataSession : IDisposable
    {
        /// <summary>
        /// Get or create a MapCache for the DataSession
        /// </summary>
        internal static MapCache _mapCache = new MapCache();

        #region PRIVATE MEMBERS

        /// <summary>
        /// Owned by this session and disposed with it; null after Dispose.
        /// </summary>
        private IDbResource _resource;
        /// <summary>
        /// Parse stores its result on the parser, so each call must read Query and CommandType
        /// right after its own Parse.
        /// </summary>
        private SqlParser _parser;

        /// <summary>
        /// Volatile so that IsDisposed sees the latest value from any thread.
        /// </summary>
        private volatile bool _disposed;
        /// <summary>
        /// Set only by OverrideSessionStorrage; while null, Current falls back to SessionFactory.
        /// </summary>
        private static DataSession _Current;

        #endregion

        #region CTOR && DTOR

        /// <summary>
        /// Creates a database session, the proper provider is returned by specifying
        /// the connectionName parameter
        /// </summary>
        /// <param name="connectionName">ConnectionName, can not be null or empty</param>
        /// <example>&lt;add name="sakila" connectionString="&lt;Connection.string&gt;" providerName="MySql.Data.MySqlClient"/&gt;</example>
        public DataSession(string connectionName)
        {
            // Checked before the factory is called, so no resource is created for a bad name.
            if (String.IsNullOrEmpty(connectionName))
                throw new ArgumentException("ConnectionName can not be null or empty.", "connectionName");

            _resource = DbResourceFactory.Create(connectionName);        
            Tracer.WriteTrace("DataSession constructed with resource: {0}", _resource.GetType().Name );

            // The parser takes the resource, so the resource must be assigned first.
            _parser = new SqlParser(_resource);

            // DbResourceCall.. event is local to DataSession no need to unregister
            DbResourceCall += (s, ea) =>
            {
                Tracer.WriteMessage(ea.SqlQuery);
                Tracer.WriteParametersIfVerbose(ea.Parameters);
            };

            _disposed = false;           
        }

        /// <summary>
        /// Creates a database session
        /// </summary>
        /// <param name="connectionstring">The raw db connection string</param>
        /// <param name="providerName">The assembly provider name of the provider could be &quot;MySql.Data.MySqlClient&quot;, also MicroDal naming schema could be supplied e.g. &quot;MySql&quot;</param>
        /// <example>DataSession db = new DataSession(&quot;&lt;Connection.string&gt;&quot;, &quot;MySql.Data.MySqlClient&quot;);</example>
        public DataSession(string connectionstring, string providerName)
        {
            _resource = DbResourceFactory.Create(connectionstring, providerName);
            Tracer.WriteTrace("DataSession constructed with resource: {0}", _resource.GetType().Name);

            _parser = new SqlParser(_resource);

            // DbResourceCall.. event is local to DataSession no need to unregister
            DbResourceCall += (s, ea) =>
            {
                Tracer.WriteMessage(ea.SqlQuery);
                Tracer.WriteParametersIfVerbose(ea.Parameters);
            };

            _disposed = false;           
        }

        /// <summary>
        /// Creates a database session
        /// </summary>
        /// <param name="resource">A IDbResource instance</param>
        /// <example>DataSession db = new DataSession( new MySqlResource(&quot;&lt;Connection.string&gt;&quot;) );</example>
        /// <remarks>The IDbResource typically is one of the concrete provider classes i.e. MySqlResource, SqlResource etc.</remarks>
        public DataSession(IDbResource resource)
        {
            // resource must not be null, because the trace call below dereferences it.
            _resource = resource;
            Tracer.WriteTrace("DataSession constructed with resource: {0}", _resource.GetType().Name);

            _parser = new SqlParser(_resource);
            
            // DbResourceCall.. event is local to DataSession no need to unregister
            DbResourceCall += (s, ea) =>
            {
                Tracer.WriteMessage(ea.SqlQuery);
                Tracer.WriteParametersIfVerbose(ea.Parameters);
            };

            _disposed = false;           
        }

        #endregion

        #region EVENT HANDLING (RAISE)

        /// <summary>
        /// Registered event handlers are invoked with SQL statements issues by this DataSession
        /// </summary>
        public event EventHandler<DbResourceCallEventArgs> DbResourceCall;

        private void OnDbResourceCall(string query, object[] parameters)
        {
            OnDbResourceCall(new DbResourceCallEventArgs(query, parameters));
        }

        private void OnDbResourceCall(DbResourceCallEventArgs ea)
        {
            // With no subscribers, nothing is raised.
            if (DbResourceCall != null)
                DbResourceCall(this, ea);
        }

        /// <summary>
        /// Registered event handlers are invoked with data returned from DataSession (scalar or row)
        /// </summary>
        public event EventHandler<DataReturnedEventArgs> DataReturned;

        private void OnDataReturned(DataReturnedEventArgs ea)
        {
            if (DataReturned != null)
                DataReturned(this, ea);
        }

        /// <summary>
        /// The event args are allocated only when someone listens, which avoids one allocation per
        /// fetched row.
        /// </summary>
        private void OnDataReturned(object data)
        {
            if (DataReturned != null)
                DataReturned(this, new DataReturnedEventArgs { Data = data });
        }

        #endregion

        #region PUBLIC API

        /// <summary>
        /// Uses the MapGenerator to generate an anonymous dynamic object type from the query resultset
        /// </summary>
        /// <param name="sql">SQL select query</param>
        /// <param name="values">SQL parameters</param>
        /// <returns>An dynamic object resulted from the generic EmptyDto type T wrapped in a IEnumerable&lt;T&gt; by implicit yield</returns>
        public object FetchOne(string sql, params object[] values)
        {
            // DynamicMapper.Map returns object, so T is object and each row becomes a DynamicDto.
            return FetchOne(sql, DynamicMapper.Map, values);
        }

        /// <summary>
        /// Uses the MapGenerator to generate a map method from the anonymous type T.i.e. class or struct with public properties
        /// </summary>
        /// <typeparam name="T">The projected type containing public properties and public default ctor</typeparam>
        /// <param name="sql">SQL select query</param>
        /// <param name="values">SQL parameters</param>
        /// <returns>An object of T that is filled from the SELECT statement and mapped using MapGenerator</returns>
        public T FetchOne<T>(string sql, params object[] values) where T : new()
        {
            // MapCache.Get compiles a new delegate on every call, even when the expression is
            // cached.
            return FetchOne(sql, _mapCache.Get<T>(), values);
        }

        /// <summary>
        /// Uses provided method to map a record from an Fetch statement
        /// </summary>
        /// <typeparam name="T">The projected type containing public properties and public default ctor</typeparam>
        /// <param name="sql">SQL select query</param>
        /// <param name="map">The Func delegate that maps fetched record to an object of T (internally by wrapping the func in a IEnumerable yield)</param>
        /// <param name="values">SQL parameters</param>
        /// <returns>An object of T that is filled from the SELECT statement and mapped using provided method</returns>
        public T FetchOne<T>(string sql, Func<DbDataReader, T> map, params object[] values)
        {
            // The disposed check comes first, so a disposed session throws ObjectDisposedException
            // even for bad arguments.
            if (_disposed)
                throw new ObjectDisposedException("DataSession was disposed.");

            if (String.IsNullOrEmpty(sql))
                throw new ArgumentException("SQL query should not be null or empty", "sql");

            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Parse must run before GetParameterEnumerator, which binds values to the parameters
            // Parse found.
            _parser.Parse(sql);
            var args = _parser.GetParameterEnumerator(values);

            // Listeners get the parsed query here.
            OnDbResourceCall(_parser.Query, values);
            var result = _resource.FetchOne<T>(_parser.Query, _parser.CommandType, args, map);
            // When no row matched, listeners receive default(T).
            OnDataReturned(new DataReturnedEventArgs { Data = result });
            return result;
        }

        /// <summary>
        /// Uses the MapGenerator to generate an anonymous dynamic object type from the fetched records
        /// </summary>
        /// <param name="sql">SQL select query</param>
        /// <param name="values">SQL parameters</param>
        /// <returns>An enumerable collection of dynamic objects filled from the SELECT statement</returns>
        public IEnumerable<object> Fetch(string sql, params object[] values)
        {
            return Fetch(sql, DynamicMapper.Map, values);
        }

        /// <summary>
        /// Uses the MapGenerator to generate a map method from the anonymous type T.i.e. class or struct with public properties
        /// </summary>
        /// <typeparam name="T">The projected type containing public properties and public default ctor</typeparam>
        /// <param name="sql">SQL select query</param>
        /// <param name="values">SQL parameters</param>
        /// <returns>An enumerable collection of T is filled from the SELECT statement and mapped using MapGenerator</returns>
        public IEnumerable<T> Fetch<T>(string sql, params object[] values) where T : new()
        {
            return Fetch(sql, _mapCache.Get<T>(), values);
        }

        /// <summary>
        /// Uses provided method to map a record from an Fetch statement
        /// </summary>
        /// <typeparam name="T">The projected type containing public properties and public default ctor</typeparam>
        /// <param name="sql">SQL select query</param>
        /// <param name="map">The Func delegate that maps fetched record to an object of T (internally by wrapping the func in a IEnumerable yield)</param>
        /// <param name="values">SQL parameters</param>
        /// <returns>An enumerable collection of T is filled from the SELECT statement and mapped using the func map</returns>
        public IEnumerable<T> Fetch<T>(string sql, Func<DbDataReader, T> map, params object[] values)
        {
            if (_disposed)
                throw new ObjectDisposedException("DataSession was disposed.");

            if (String.IsNullOrEmpty(sql))
                throw new ArgumentException("SQL query should not be null or empty", "sql");

            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Parsing and parameter binding happen now, when Fetch is called, not when the result
            // is enumerated.
            _parser.Parse(sql);
            var args = _parser.GetParameterEnumerator(values);

            // Listeners get the raw sql text, not the parsed query.
            OnDbResourceCall(sql, values);
            // Fetch implementation is split into seperate method to raise the DataReturned
            // event when the consumer calls Current on the enumerator instance
            return FetchImpl<T>(_parser.Query, _parser.CommandType, args, map);
        }

        /// <summary>
        /// Kept as a separate iterator so the checks in Fetch run eagerly. Nothing reaches the
        /// database until the caller enumerates.
        /// </summary>
        private IEnumerable<T> FetchImpl<T>(String sql, CommandType commandType, IEnumerable<DbParameter> parameters, Func<DbDataReader, T> map)
        {
            foreach (var item in _resource.Fetch(sql, commandType, parameters, map))
            {
                yield return item;
                // This runs only when the caller resumes with the next MoveNext. If the caller
                // stops early, for example with First(), the event for the last item taken never
                // fires.
                OnDataReturned(item);
            }
        }

        /// <summary>
        /// Usefull for INSERT/UPDATE/DELETE queries
        /// </summary>
        /// <param name="sql">Sql command</param>
        /// <param name="values">Sql parameters</param>
        /// <returns>Number of affected rows</returns>
        public int Execute(string sql, params object[] values)
        {
            if (_disposed)
                throw new ObjectDisposedException("DataSession was disposed.");

            if (String.IsNullOrEmpty(sql))
                throw new ArgumentException("SQL query should not be null or empty", "sql");

            _parser.Parse(sql);
            var args = _parser.GetParameterEnumerator(values);

            OnDbResourceCall(sql, values);
            // The affected-row count is returned and passed to listeners boxed.
            var result = _resource.Execute(_parser.Query, _parser.CommandType, args);
            OnDataReturned(new DataReturnedEventArgs { Data = result });
            return result;
        }

        /// <summary>
        /// Usefull for scalar queries
        /// </summary>
        /// <typeparam name="T">Just like FetchOne a projected class with public properties</typeparam>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public T FetchScalar<T>(string sql, params object[] values)
        {
            if (_disposed)
                throw new ObjectDisposedException("DataSession was disposed.");

            if (String.IsNullOrEmpty(sql))
                throw new ArgumentException("SQL query should not be null or empty", "sql");

            _parser.Parse(sql);
            var args = _parser.GetParameterEnumerator(values);

            OnDbResourceCall(sql, values);
            var scalar = _resource.ExecuteScalar(_parser.Query, _parser.CommandType, args);

            // Convert to T
            T t = typeof(T).IsValueType ? (T)Activator.CreateInstance(typeof(T)) : default(T);

            // A null or DBNull scalar keeps the default: 0 for int, null for reference and
            // nullable types.
            if (scalar != null && scalar != DBNull.Value)
            { 
                // This is a direct unbox, so the boxed type must equal T. For example, a long
                // scalar read as int throws InvalidCastException.
                t = (T)scalar;
            }

            OnDataReturned(new DataReturnedEventArgs { Data = t });
            return t;
        }

        /// <summary>
        /// Get the last insert id for the provider
        /// </summary>
        /// <typeparam name="T">Type to convert the value to</typeparam>
        /// <returns>The last inserted id - AUTO_INCREMENT probably</returns>
        public T GetLastInsertedId<T>()
        {
            if (_disposed)
                throw new ObjectDisposedException("DataSession was disposed.");

            return _resource.GetLastInsertedId<T>();
        }

        /// <summary>
        /// Create a transaction using isolationlevel
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <returns>A transactionscope that holds a dbtransaction object - call Commit to from the returned object to commit the transaction, dispose to rollback</returns>
        public TransactionalScope GetTransaction(System.Data.IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified)
        {
            if (_disposed)
                throw new ObjectDisposedException("DataSession was disposed.");

            // Only one open transaction is allowed per session; a scope that is no longer open
            // allows a new one.
            if (HasOpenTransaction)
                throw new InvalidOperationException("Nested transactions not supported.");

            // The scope is kept so that HasOpenTransaction can ask it whether it is still open.
            return _currentTransactionalScope = new TransactionalScope(this, isolationLevel);
        }

        private TransactionalScope _currentTransactionalScope;

        /// <summary>
        /// The DataSession has an open transaction
        /// </summary>
        public bool HasOpenTransaction
        {
            get
            {
                return _currentTransactionalScope != null && _currentTransactionalScope.IsOpen;
            }
        }

        /// <summary>
        /// Binds a projected generic parameter T type to an anonymous method.
        /// </summary>
        /// <typeparam name="T">Generic type param with ctor requirements (explicit binding)</typeparam>
        /// <param name="mapper">Projecting method</param>
        public void SetMapper<T>(Expression<Func<DbDataReader, T>> mapper)
        {
            // _mapCache is static, so this binding applies to every session. It replaces any
            // mapper for T, and Get<T> then uses it instead of generating one.
            _mapCache.Bind(typeof(T).GetHashCode(), mapper);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        public void Dispose(bool disposing)
        {
            // Repeated calls are no-ops once _disposed is set.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_resource != null)
                        _resource.Dispose();
                    Tracer.WriteTrace("DataSession._ressource disposed");
                }
                // The reference is cleared even when disposing is false, but only the disposing
                // path disposes the resource.
                _resource = null;
                _disposed = true;
            }
        }

        /// <summary>
        /// Indicates whether this datasession was disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// Gets the current session - defaults to SessionFactory.GetCurrent()
        /// </summary>
        public static DataSession Current
        {
            get
            {
                // An override set for tests takes precedence over the factory.
                return _Current ?? SessionFactory.GetCurrent();
            }
        }

        /// <summary>
        /// For testing..
        /// </summary>
        /// <param name="override"></param>
        public static void OverrideSessionStorrage(DataSession @override)
        {
            _Current = @override;
        }

        /// <summary>
        /// null after Dispose.
        /// </summary>
        internal IDbResource CurrentResource
        {
            get { return _resource; }
        }
        #endregion
    }
}
