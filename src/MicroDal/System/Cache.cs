namespace System
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// A simple thread save cache
    /// </summary>
    internal class Cache<TKey, TValue>
    {
        #region PRIVATE MEMBERS

        private Func<TKey, TValue> missingAction; // Action to preform if item is not in cache
        private object _lock = new object(); // Used at cache write operations
        private ConcurrentDictionary<TKey, TValue> cache = new ConcurrentDictionary<TKey, TValue>(); // The cache

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="missingAction">The action to use on cache key miss</param>
        public Cache(Func<TKey, TValue> missingAction)
        {
            this.missingAction = missingAction;
        }

        /// <summary>
        /// Gets cached value or performs a missingAction
        /// </summary>
        /// <param name="key">The key to cache item with</param>
        /// <returns>The item with key</returns>
        public TValue Get(TKey key)
        {
            TValue value;
            // Hits are read without locking; only misses take the lock.
            if (!cache.TryGetValue(key, out value))
            {
                lock (_lock)
                {
                    // The check is repeated under the lock, so missingAction runs at most once per
                    // key until Invalidate. All writes happen under this lock, so TryAdd cannot
                    // fail.
                    if (!cache.ContainsKey(key))
                    {
                        // This runs while the lock is held, so a slow miss delays misses on every
                        // other key. If it throws, nothing is cached and the next Get retries.
                        value = missingAction(key);
                        cache.TryAdd(key, value);
                    }
                    else
                    {
                        // Somebody snuck in front..
                        value = cache[key];
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Invalidates the cache key so that the next usage will perform the missingAction
        /// </summary>
        /// <param name="key">The key to invalidate</param>
        public void Invalidate(TKey key)
        {
            // Taking the same lock keeps a removal from landing between another thread's
            // ContainsKey and TryAdd.
            lock (_lock)
            {
                cache.TryRemove(key, out _);    
            }
        }
    }
}
