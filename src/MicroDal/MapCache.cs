/*
 * Caches reader-to-object mapping expressions keyed by the target type's hash code, and builds one
 * through MapGenerator the first time a type is asked for. Get compiles a new delegate from the
 * stored expression on every call. Bind overwrites any existing entry, so a mapper set through it
 * replaces a generated one.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Data.Common;

namespace MicroDal {
	internal class MapCache {
		public Func<DbDataReader, T> Get<T>() {
			// key
			int key = typeof(T).GetHashCode( );

			if(!cache.ContainsKey(key)) {
				Tracer.WriteTrace("Cache didn't contain mapper of type: {0}", typeof(T).Name);
				lock (_lock) {
					if(!cache.ContainsKey(key)) {
						Bind(key, MapGenerator.DbDataReaderMapper<T>());
					}
				}
			}

			var expr = cache[key];

			// Rebuilding the lambda with T turns the untyped stored expression into one whose
			// Compile yields Func<DbDataReader, T>.
			var lambdaExpr = Expression.Lambda<Func<DbDataReader, T>>(expr.Body, expr.Parameters);
			return lambdaExpr.Compile();
		}

		public void Bind(long key, LambdaExpression func) {
			if(func == null) {
				throw new ArgumentNullException( );
			}

			Tracer.WriteTrace("Setting cache key: {0}", key);
			lock (_lock) {
				Tracer.WriteTrace("Expression:\n{0}", func.Body);

				if(cache.ContainsKey(key)) {
					cache[key] = func;
				} else {
					cache.TryAdd(key, func);
				}
			}
		}

		private ConcurrentDictionary<long, LambdaExpression> cache = new ConcurrentDictionary<long, LambdaExpression>( );
		private object _lock = new object( );

	}
}
