/*
 * Checks the generic cache through its public calls: a value added under a key is read back by Get
 * and by the indexer, a second Add replaces it, Remove clears it, and an expired entry reads as
 * null.
 */
using System.Threading;
using Viking.Caching;
using Xunit;

namespace Viking.Tests
{
    public class CacheTests
    {
        [Fact]
        public void AddedValueIsGotBackUntilRemoved()
        {
            Cache<string> cache = new Cache<string>(60);
            cache.Add("key", "value");
            Assert.Equal("value", cache.Get("key"));
            Assert.Equal("value", cache["key"]);
            cache.Add("key", "other");
            Assert.Equal("other", cache.Get("key"));

            cache.Remove("key");
            Assert.Null(cache.Get("key"));
        }

        [Fact]
        public void ExpiredItemGivesTheDefault()
        {
            // A lifetime of 0 lets the entry lapse at once; the 50 ms sleep gives the expiry time
            // to happen before the read.
            Cache<string> cache = new Cache<string>(0);
            cache.Add("key", "value");
            Thread.Sleep(50);
            Assert.Null(cache["key"]);
        }

        [Fact]
        public void ReplacedItemIsNotRemovedByTheTimerOfTheOldOne()
        {
            // The read comes at 8.5 s, after the first entry's lifetime of 5 has run out, but only
            // 4.5 s after the replacing Add.
            Cache<string> cache = new Cache<string>(5);
            cache.Add("key", "old");
            Thread.Sleep(4000);
            cache.Add("key", "new");
            Thread.Sleep(4500);
            Assert.Equal("new", cache["key"]);
        }
    }
}
