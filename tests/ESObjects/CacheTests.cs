/*
 * Exercises ESCache's two stores: per-instance session entries, and static global entries that
 * every ESCache shares. Keys are matched without regard to case. TTL and refresh frequency are in
 * seconds, so the sleeps of 1600 ms outlast a one-second TTL. Global entries and the static
 * refresh event outlive a test, so tests that add them remove them or use names no other test
 * uses.
 */
using System;
using System.Threading;
using ESObjects;
using Xunit;

namespace Backend.Tests.ESObjects
{
    public class CacheTests
    {
        /// <summary>
        /// TTL and refresh default to 0, which in these tests neither expires the view nor
        /// refreshes it.
        /// </summary>
        private static CachedView View(string key, int ttl = 0, int refresh = 0) =>
            new CachedView { CacheKey = key, TTL = ttl, RefreshFrequency = refresh, View = new ESView { CubeName = "Sales", ViewName = "View of " + key } };

        [Fact]
        public void SessionViewIsFoundUntilItExpires()
        {
            var cache = new ESCache();
            cache.ViewAdd(View("Expiring", ttl: 1));

            Assert.NotNull(cache.FindViewInCache("EXPIRING", CacheScope.Session));
            Assert.Equal("View of Expiring", cache.ViewGet("expiring", null).ViewName);
            // An entry added to the session store is not visible in the global one.
            Assert.Null(cache.FindViewInCache("expiring", CacheScope.Global));

            Thread.Sleep(1600);
            Assert.Null(cache.FindViewInCache("expiring", CacheScope.Session));
        }

        [Fact]
        public void ViewWithAnotherDefinitionIsAMiss()
        {
            var cache = new ESCache();
            var defn = ViewDefnTests.SalesView();
            var cached = View("Defined");
            cached.ViewDefn = defn;
            cache.ViewAdd(cached);

            // A fresh SalesView is a different object with the same content, and it still hits.
            Assert.NotNull(cache.ViewGet("defined", ViewDefnTests.SalesView()));
            var other = ViewDefnTests.SalesView();
            other.RowDims[0].Members = new ESDimensionMemberList(new[] { "East" });
            // One changed row selection is enough for a miss, even under the same key.
            Assert.Null(cache.ViewGet("defined", other));
        }

        [Fact]
        public void GlobalViewRefreshesAndIsUpdatedUnderItsKey()
        {
            var refreshed = new ManualResetEventSlim();
            // The event is static, so the handler filters on its own key to ignore other
            // refreshes.
            ESCache.OnViewRefreshHandler handler = (s, e) => { if (e.CachedView.CacheKey == "RefreshMe") refreshed.Set(); };
            ESCache.OnViewRefresh += handler;
            try
            {
                ESCache.ViewGlobalAdd(View("RefreshMe"));
                // With a refresh frequency of 0, no refresh fires within 300 ms.
                Assert.False(refreshed.Wait(300));

                var update = View("RefreshMe", refresh: 1);
                // The update sets a one-second refresh under the same key, so a refresh is
                // expected within 3 s.
                ESCache.ViewGlobalUpdate(update);
                Assert.True(refreshed.Wait(3000));
                // A new instance sees the update, because the global store is shared.
                Assert.Equal(1, new ESCache().FindViewInCache("refreshme", CacheScope.Global).RefreshFrequency);
            }
            finally
            {
                // Runs even when an assert fails, so the static handler and entry do not leak into
                // other tests.
                ESCache.OnViewRefresh -= handler;
                ESCache.ViewGlobalRemove("refreshme");
            }
            Assert.False(ESCache.ViewGlobalExists("refreshme"));
        }

        [Fact]
        public void SessionDimensionIsKeptByItsName()
        {
            var cache = new ESCache();
            var subset = new ESSubset { DimName = "Region" };
            cache.DimensionAdd(subset, 0);

            Assert.Same(subset, cache.DimensionGet("REGION"));
        }

        [Fact]
        public void ADimensionsRefreshStopsWhenItIsReplacedOrRemoved()
        {
            CachedDimension Refreshing() => new CachedDimension { CacheRefresh = CacheRefresh.Duration, RefreshFrequency = 60, SubsetProcessingOptions = new SubsetProcOptions { DimName = "Refreshed" } };
            var first = Refreshing();
            var second = Refreshing();
            ESCache.DimensionGlobalAdd(first);
            // A second add under the same name replaces the first and disables its timer.
            ESCache.DimensionGlobalAdd(second);

            Assert.False(first.TimerRefresh.Enabled);
            Assert.True(second.TimerRefresh.Enabled);
            ESCache.DimensionGlobalRemove("refreshed");
            Assert.False(second.TimerRefresh.Enabled);
        }

        [Fact]
        public void GlobalDimensionIsKeptByNameAndExpires()
        {
            var subset = new ESSubset { DimName = "Region" };
            subset.Members.Add(new ESMember { ID = "North", Name = "North" });
            var cached = new CachedDimension
            {
                Dimension = subset,
                TTL = 1,
                SubsetProcessingOptions = new SubsetProcOptions { DimName = "Region" },
                Members = new System.Collections.Hashtable { { "North", subset.Members[0] } }
            };
            ESCache.DimensionGlobalAdd(cached);

            Assert.True(ESCache.DimensionGlobalExists("REGION"));
            Assert.Same(subset, ESCache.DimensionGlobalGet("region"));
            Assert.Equal("North", ESCache.DimensionGlobalMemberGet("Region", "North").Name);
            // Dimension names ignore case, but member keys do not, so "north" misses.
            Assert.Null(ESCache.DimensionGlobalMemberGet("Region", "north"));

            Thread.Sleep(1600);
            Assert.False(ESCache.DimensionGlobalExists("region"));
        }
    }
}
