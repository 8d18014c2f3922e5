/*
 * Stand-in for the commerce host's object cache (EPiServer.Framework.Cache): an in-memory
 * dictionary that keeps every inserted entry.
 */
using System.Collections.Concurrent;

namespace EPiServer.Framework.Cache
{
    public enum CacheTimeoutType
    {
        Absolute
    }

    public class CacheEvictionPolicy
    {
        public CacheEvictionPolicy(TimeSpan expiration, CacheTimeoutType timeoutType)
        {
        }
    }

    public interface ISynchronizedObjectInstanceCache
    {
        object? Get(string key);
        void Insert(string key, object value, CacheEvictionPolicy evictionPolicy);
    }

    public class InMemoryObjectInstanceCache : ISynchronizedObjectInstanceCache
    {
        private readonly ConcurrentDictionary<string, object> _entries = new ConcurrentDictionary<string, object>();

        public object? Get(string key)
        {
            return _entries.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Ignores the eviction policy, so entries never expire, unlike the host's cache.
        /// </summary>
        public void Insert(string key, object value, CacheEvictionPolicy evictionPolicy)
        {
            _entries[key] = value;
        }
    }
}
