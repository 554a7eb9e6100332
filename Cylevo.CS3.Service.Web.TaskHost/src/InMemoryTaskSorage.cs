/*
 * Keeps task objects in the process-wide MemoryCache.Default under lower-cased keys. One sliding
 * expiration applies to every entry, so a task stays available until it goes that long without
 * being read or saved.
 */
using System;
using System.Runtime.Caching;

namespace Cylevo.CS3.Service.Web.TaskHost
{
    public class InMemoryTaskSorage : ITaskStorage
    {
        private readonly CacheItemPolicy _cacheItemPolicy;

        public InMemoryTaskSorage(TimeSpan slidingExpiration)
        {
            _cacheItemPolicy = new CacheItemPolicy { SlidingExpiration = slidingExpiration };
        }

        public bool Save(object task, string key)
        {
            // Keys are lower-cased, so "Task1" and "task1" name the same entry.
            var identifier = key.ToLower();
            // An existing entry is replaced with Set, which also renews its expiration; otherwise
            // a new entry is added. The result is always true.
            if (MemoryCache.Default.Contains(identifier))
            {
                var cacheItem = MemoryCache.Default.GetCacheItem(identifier);
                if (cacheItem != null)
                    MemoryCache.Default.Set(identifier, task, _cacheItemPolicy);
            }
            else
            {
                MemoryCache.Default.Add(new CacheItem(identifier, task), _cacheItemPolicy);
            }
            return true;
        }

        public object Load(string key)
        {
            var identifier = key.ToLower();
            var cacheItem = MemoryCache.Default.GetCacheItem(identifier);
            if (cacheItem != null)
            {
                return cacheItem.Value;
            }
            return null;
        }
    }
}
