/*
 * Wraps the default Enterprise Library cache manager, obtained once when the class is first used,
 * behind static add, lookup and remove calls. Every Add stores items with an absolute expiration,
 * and lookups with a null or empty key return null instead of reaching the manager.
 */
using System;

using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;

namespace Velderen.Common.Caching
{
    public static class CacheService
    {
        private static Microsoft.Practices.EnterpriseLibrary.Caching.CacheManager manager = CacheFactory.GetCacheManager();

        public static void Add(string key, object value)
        {
            // Without an explicit lifetime, an item expires one day after it is added.
            manager.Add(key, value, CacheItemPriority.Normal, null, new AbsoluteTime(DateTime.Now.AddDays(1)));
        }

        public static void Add(string key, object value, TimeSpan timeExpiration)
        {
            manager.Add(key, value, CacheItemPriority.Normal, null, new AbsoluteTime(timeExpiration));
        }

        public static void Add(string key, object value, 
            CacheItemPriority priority, ICacheItemRefreshAction refreshAction, TimeSpan timeExpiration)
        {
            manager.Add(key, value, priority, refreshAction, new AbsoluteTime(timeExpiration));
        }

        public static void Remove(string key)
        {
            if (!string.IsNullOrEmpty(key))
                manager.Remove(key);
        }

        public static bool Contains(string key)
        {
            return manager.Contains(key);
        }

        public static object GetData(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            // A key the manager does not hold returns null here, before GetData is called.
            if (!manager.Contains(key))
                return null;
            return manager.GetData(key);
        }
    }
}
