/*
 * Keeps values by key in a dictionary, each stamped with its local creation time, and treats an
 * entry as a hit only while its age does not exceed the lifetime given to the constructor. Reads
 * and writes take the same lock, which also guards the hit and miss counters. Expired entries stay
 * in the dictionary and count as misses until Set replaces them.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    /// <summary>
    /// A simple nergic caching implementation.
    /// </summary>
    /// <typeparam name="TKey">Type of the cache key.</typeparam>
    /// <typeparam name="TValue">Type of the cached value.</typeparam>
    public class Cache<TKey, TValue> where TKey : notnull
    {
        private readonly TimeSpan cacheEntryLifetime;

        private readonly Dictionary<TKey, CacheEntry<TValue>> cacheEntries = [];

        public int CacheHitCount { get; private set; }

        public int CacheMissCount { get; private set; }

        private readonly object syncRoot = new object();

        public Cache(TimeSpan cacheEntryLifetime)
        {
            this.cacheEntryLifetime = cacheEntryLifetime;
        }

        public bool GetCurrentEntry(TKey key, out TValue value)
        {
            lock (syncRoot)
            {
                // With a five-minute lifetime, an entry set at t is a hit at t+4 min and a miss at
                // t+6 min; the comparison is strict, so an age of exactly five minutes still hits.
                if (cacheEntries.TryGetValue(key, out CacheEntry<TValue> entry) &&
                    !entry.IsOutdated(cacheEntryLifetime))
                {
                    value = entry.Value;
                    ++this.CacheHitCount;
                    return true;
                }

                value = default(TValue);
                this.CacheMissCount++;
                return false;
            }
        }

        /// <summary>
        /// Inserts or overrides a given key within the cache
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The new value.</param>
        public void Set(TKey key, TValue value)
        {
            lock (syncRoot)
            {
                cacheEntries[key] = new CacheEntry<TValue>(value);
            }
        }
    }

    internal record CacheEntry<T>
    {
        public CacheEntry(T value)
        {
            this.Value = value;
            this.creationTime = DateTime.Now;
        }

        private readonly DateTime creationTime;

        public T Value { get; }

        public bool IsOutdated(TimeSpan timeSpan)
        {
            return DateTime.Now - this.creationTime > timeSpan;
        }
    }
}
