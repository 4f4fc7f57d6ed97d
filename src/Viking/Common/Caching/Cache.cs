/*
 * Keeps items under string keys for a fixed number of seconds, optionally holding them only
 * through weak references. Add wraps each item in a CacheItem that starts its own timer; when the
 * timer fires it clears the item and raises ItemExpired, and the cache then drops the entry if it
 * is still the one stored under that key. Get treats an entry as missing once its expiration time
 * has passed or its weak target is gone, so reads can return default before the timer fires.
 * Collection access goes through padLock because timer callbacks run on other threads.
 */
using System;
using System.Collections.Specialized;
using System.Timers;

namespace Viking.Caching
{
    /// <summary>
    /// A class that supports storing cache data associated with a string key
    /// </summary>
    public class Cache<T> : NameObjectCollectionBase
    {
        private readonly object padLock = "for synchronize access to the cached items";

        private int expirationDelay;

        private bool useWeakReferences;

        public Cache(int expirationDelay)
            : this(expirationDelay, false)
        { }

        public Cache(int expirationDelay, bool useWeakReferences)
        {
            this.useWeakReferences = useWeakReferences;
            this.expirationDelay = expirationDelay;
        }

        public void Add(string key, T item)
        {
            lock (padLock)
            {
                // The expiration date is now plus expirationDelay seconds; adding under an
                // existing key replaces the stored entry, but the old entry's timer still fires
                // later.
                CacheItem<T> cacheItem = new CacheItem<T>(key, item, DateTime.Now.AddSeconds(expirationDelay), useWeakReferences);
                cacheItem.ItemExpired += OnItemExpired;
                BaseSet(key, cacheItem);
            }
        }

        protected void OnItemExpired(object sender, EventArgs e)
        {
            CacheItem<T> cacheItem = (CacheItem<T>)sender;
            lock (padLock)
            {
                // Removes only when the stored entry is this same object, so an old item's timer
                // cannot evict a newer value added under the same key.
                if (BaseGet(cacheItem.Key) == cacheItem) BaseRemove(cacheItem.Key);
            }
        }

        public T Get(string key)
        {
            lock (padLock)
            {
                CacheItem<T> cacheItem = (CacheItem<T>)BaseGet(key);
                if (cacheItem == null) return default(T);
                // The item is copied into a local before the Expired check, so a weakly held value
                // has a strong reference while it is tested and returned.
                T item = cacheItem.Item;
                if (cacheItem.Expired) return default(T);
                return item;
            }
        }

        public void Remove(string key)
        {
            lock (padLock)
            {
                BaseRemove(key);
            }
        }

        public T this[string index]
        {
            get
            {
                return Get(index);
            }
        }

        private class CacheItem<T1>
        {
            private System.WeakReference weakReference;
            private bool useWeakReference;

            private string key;
            private T1 item;
            private DateTime expirationDate;
            private Timer timer;

            public event OnItemExpired ItemExpired;

            public delegate void OnItemExpired(object sender, EventArgs e);

            public CacheItem(string key, T1 item, DateTime expirationDate, bool useWeakReference)
            {
                this.key = key;
                this.expirationDate = expirationDate;
                this.useWeakReference = useWeakReference;

                if (this.useWeakReference) weakReference = new WeakReference(item);
                else this.item = item;

                TimeSpan interval = expirationDate - DateTime.Now;

                // The timer fires 3000 ms after the expiration date; with a delay of 60 seconds it
                // runs about 63000 ms after construction, and Elapsed arrives on a thread-pool
                // thread.
                timer = new Timer(interval.TotalMilliseconds + 3000);
                timer.Elapsed += Expire;
                timer.Start();
            }

            public string Key
            {
                get
                {
                    return key;
                }
            }

            public T1 Item
            {
                get
                {
                    if (useWeakReference) return (T1)weakReference.Target;
                    return item;
                }
            }

            private void Expire(object sender, ElapsedEventArgs e)
            {
                timer.Stop();
                T1 value = default(T1);
                if (useWeakReference)
                {
                    value = (T1)weakReference.Target;
                    weakReference.Target = null;
                }
				else
				{
                    value = item;
                    item = default(T1);
				}
                if (ItemExpired != null) ItemExpired.Invoke(this, null);
                value = default(T1);
            }

            public bool Expired
            {
                get
                {
                    // With weak references an item also counts as expired once the garbage
                    // collector has reclaimed its target, even before the expiration date.
                    if (useWeakReference) return (DateTime.Now > expirationDate || weakReference.Target == null);
                    return (DateTime.Now > expirationDate);
                }
            }
        }
    }
}
