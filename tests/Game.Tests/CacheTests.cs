/*
 * Checks the pooling rules that the sync and render code rely on. ObjectCache.CreateOrReuse counts
 * each object in a per-type section. Recycle returns an object to that section's pool, and reuse
 * hands it back reset. SortedRecycableDataMap and CacheableObjectManager give objects back to the
 * cache when they are removed or cleared. SectionOf reads the per-type counters behind these
 * checks. Each test that uses a cache makes its own, so no counts carry over; SortedDataMap
 * ordering and Binder's one-way lookup are checked without a cache.
 */
using System.Collections.Generic;
using System.Linq;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.Collections;
using DALRITRO.Sync.Data;
using Xunit;

namespace Game.Tests
{
    // The sync logic takes its per-turn data from an ObjectCache and gives it back with Recycle();
    // logic and render objects live in a CacheableObjectManager that commits changes once a frame.
    public class CacheTests
    {
        /// <summary>
        /// Visits every section and keeps the last one whose CachedObjectType equals T exactly, so
        /// Tower objects count in their own section and not in Unit's. Gives null when the cache
        /// has no section for T, for example after Clear.
        /// </summary>
        private static ObjectCacheSection SectionOf<T>(ObjectCache cache)
        {
            ObjectCacheSection found = null;
            cache.Foreach(s => { if (s.CachedObjectType == typeof(T)) found = s; });
            return found;
        }

        [Fact]
        public void Recycled_turn_varify_data_is_reused_with_its_hashes_reset_and_counted_once()
        {
            var cache = new ObjectCache();
            // Two objects are made without any recycling in between, so the section starts at two
            // running and none recycled.
            var first = cache.CreateOrReuse<TurnVarifyData>();
            var second = cache.CreateOrReuse<TurnVarifyData>();
            first.TurnID = 7;
            first.TurnDataHash = 123;
            first.SyncObjctHash = 456;
            Assert.Same(cache, first.GetCache());
            Assert.Equal(2, SectionOf<TurnVarifyData>(cache).RunningCount);

            // The first Recycle moves the object from running to pooled: (2, 0) becomes (1, 1).
            first.Recycle();
            first.Recycle(); // a second recycle must not put it in the pool twice
            var section = SectionOf<TurnVarifyData>(cache);
            // The counts are still (1, 1) after the duplicate call, which shows it changed
            // nothing.
            Assert.Equal((1, 1), (section.RunningCount, section.RecycledCount));

            // The overload that takes a Type hands back the single pooled instance.
            var reused = cache.CreateOrReuse(typeof(TurnVarifyData)) as TurnVarifyData;
            Assert.Same(first, reused);
            // The hashes written before recycling come back as zero, so reused data carries no
            // stale turn state.
            Assert.Equal((0, 0), (reused.TurnDataHash, reused.SyncObjctHash));
            // The pool is empty now, so a new object is made; running then counts first, second
            // and this one: 3.
            Assert.NotSame(reused, cache.CreateOrReuse<TurnVarifyData>());
            Assert.Equal((3, 0), (section.RunningCount, section.RecycledCount));

            // Clear drops every section. Recycling second afterwards does not bring a section
            // back, and the next request builds a new object.
            cache.Clear();
            second.Recycle();
            Assert.Null(SectionOf<TurnVarifyData>(cache));
            Assert.NotSame(second, cache.CreateOrReuse<TurnVarifyData>());
        }

        [Fact]
        public void Sorted_recycable_map_gives_removed_and_cleared_data_back_to_the_cache()
        {
            var cache = new ObjectCache();
            // The map owns cache objects keyed by turn id; removing or clearing it recycles them.
            var map = new SortedRecycableDataMap<int, TurnVarifyData>();
            for (short id = 0; id < 3; id++)
            {
                var data = cache.CreateOrReuse<TurnVarifyData>();
                data.TurnID = id;
                map.AddData(id, data);
            }
            Assert.True(map.ContainsKey(1));
            Assert.Equal(1, map.GetDataByID(1).TurnID);

            // A successful Remove returns true and recycles the data; removing the same key again
            // returns false.
            Assert.True(map.Remove(1));
            Assert.False(map.Remove(1));
            Assert.Null(map.GetDataByID(1));
            Assert.Equal(2, map.Count);
            Assert.Equal(1, SectionOf<TurnVarifyData>(cache).RecycledCount);

            // Clear recycles the two entries that are left: running goes from 3 to 0 and recycled
            // from 0 to 3.
            map.Clear();
            Assert.Equal(0, map.Count);
            Assert.Equal((0, 3), (SectionOf<TurnVarifyData>(cache).RunningCount, SectionOf<TurnVarifyData>(cache).RecycledCount));
        }

        /// <summary>
        /// Reset zeroes Hp, which lets the manager test see that a reused Tower comes back clean.
        /// </summary>
        private class Unit : ManagedRecycableObject
        {
            public int Hp;
            public override void Reset() { Hp = 0; }
        }

        private class Tower : Unit { }

        [Fact]
        public void Object_manager_commits_adds_and_removes_at_post_update_and_recycles_removed_objects()
        {
            var cache = new ObjectCache();
            // With useObjectCache set, objects the manager removes are recycled into their own
            // cache sections.
            var mgr = new CacheableObjectManager<Unit>(useObjectCache: true);
            var a = cache.CreateOrReuse<Unit>();
            var b = cache.CreateOrReuse<Tower>();
            // ObjectIDs are given in the order objects are added, starting at 1. Added objects
            // stay pending, so Count is 0, but GetObjectByID already finds them.
            mgr.AddObject(a);
            mgr.AddObject(b);
            Assert.Equal((1, 2), (a.ObjectID, b.ObjectID));
            Assert.Equal(0, mgr.Count);
            Assert.Same(b, mgr.GetObjectByID<Tower>(2));

            // PostUpdate commits the pending adds, keeping the order in which they were added.
            mgr.PostUpdate();
            Assert.Equal(new[] { a, b }, mgr.ToArray());
            Assert.Same(b, mgr.Find<Tower>(t => true));
            var found = new List<Unit>();
            // Filter returns whether anything matched. Nothing matches while every Hp is 0, and
            // the list stays empty, so the next call's result holds only b.
            Assert.False(mgr.Filter<Unit>(u => u.Hp > 0, found));
            b.Hp = 5;
            Assert.True(mgr.Filter<Unit>(u => u.Hp > 0, found));
            Assert.Equal(new[] { b }, found);

            // Removal is queued until PostUpdate; an ID the manager does not hold returns false.
            Assert.True(mgr.RemoveObjectByID(1));
            Assert.False(mgr.RemoveObjectByID(9));
            Assert.Equal(2, mgr.Count); // still there until PostUpdate
            Assert.Contains(a, mgr.ObjectsToRemove);
            mgr.PostUpdate();
            Assert.Null(mgr.GetObjectByID(1));
            Assert.Equal(1, SectionOf<Unit>(cache).RecycledCount);

            // Reset empties the manager and recycles b into the Tower section, not the Unit one.
            mgr.Reset();
            Assert.Equal(0, mgr.Count);
            Assert.Equal(1, SectionOf<Tower>(cache).RecycledCount);
            var again = cache.CreateOrReuse<Tower>();
            // The Hp of 5 set earlier was cleared by Reset on reuse.
            Assert.Equal(0, again.Hp);
            mgr.AddObject(again);
            // IDs start again at 1 after Reset.
            Assert.Equal(1, again.ObjectID);
        }

        [Fact]
        public void Sorted_data_map_iterates_by_key_and_binder_finds_bound_targets()
        {
            // Keys are added out of order and key 3 twice. Enumeration follows key order, and the
            // second add for 3 replaces "c" with "C".
            var map = new SortedDataMap<byte, string>();
            map.AddData(3, "c");
            map.AddData(1, "a");
            map.AddData(2, "b");
            map.AddData(3, "C");
            Assert.Equal(new byte[] { 1, 2, 3 }, map.Select(p => p.Key).ToArray());
            Assert.Equal("C", map.GetDataByID(3));
            Assert.Null(map.GetDataByID(4));
            map.Reset();
            Assert.Empty(map);

            // In OneWay mode a lookup works only from source to target, so the bound target used
            // as a source finds nothing.
            var binder = new Binder<System.Type, System.Type>(Binder<System.Type, System.Type>.Mode.OneWay);
            binder.Bind(typeof(int), typeof(string));
            Assert.Equal(typeof(string), binder.GetTargetBySource(typeof(int)));
            Assert.Null(binder.GetTargetBySource(typeof(string)));
            Assert.Equal(1, binder.Count);
            binder.ClearBindings();
            Assert.Null(binder.GetTargetBySource(typeof(int)));
        }
    }
}
