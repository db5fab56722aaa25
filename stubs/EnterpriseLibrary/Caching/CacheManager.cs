// Stand-in for Enterprise Library Caching (not served): an in-memory cache with absolute expirations,
// only the members the repo calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    public enum CacheItemPriority
    {
        Normal
    }

    /// <summary>
    /// Told when an item has expired and been removed.
    /// </summary>
    public interface ICacheItemRefreshAction
    {
        void Refresh(string removedKey, object expiredValue);
    }

    public interface ICacheItemExpiration
    {
        bool HasExpired();
    }

    public static class CacheFactory
    {
        private static readonly CacheManager defaultManager = new CacheManager();

        /// <summary>
        /// The one cache of the process.
        /// </summary>
        public static CacheManager GetCacheManager()
        {
            return defaultManager;
        }
    }

    /// <summary>
    /// Keeps items by key. An item is removed as soon as it is looked at after one of its
    /// expirations has passed, and its refresh action is then told.
    /// </summary>
    public class CacheManager
    {
        private class CacheItem
        {
            public object Value;
            public ICacheItemRefreshAction RefreshAction;
            public ICacheItemExpiration[] Expirations;
        }

        private readonly Dictionary<string, CacheItem> items = new Dictionary<string, CacheItem>();

        public void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            lock (items)
            {
                items[key] = new CacheItem { Value = value, RefreshAction = refreshAction, Expirations = expirations ?? new ICacheItemExpiration[0] };
            }
        }

        public void Remove(string key)
        {
            lock (items)
            {
                items.Remove(key);
            }
        }

        public bool Contains(string key)
        {
            CacheItem item;
            return TryGetLive(key, out item);
        }

        public object GetData(string key)
        {
            CacheItem item;
            return TryGetLive(key, out item) ? item.Value : null;
        }

        private bool TryGetLive(string key, out CacheItem item)
        {
            lock (items)
            {
                if (!items.TryGetValue(key, out item))
                    return false;
                if (!item.Expirations.Any(expiration => expiration.HasExpired()))
                    return true;
                items.Remove(key);
            }
            if (item.RefreshAction != null)
                item.RefreshAction.Refresh(key, item.Value);
            item = null;
            return false;
        }
    }
}
