/*
 * Holds objects keyed by ID with deferred membership. AddObject numbers and queues an object,
 * RemoveObjectByID and RemoveAll queue removals, and PostUpdate commits both queues. GetObjectByID
 * also sees queued additions. Foreach, Filter, Find and enumeration see only committed objects, in
 * ascending ID order. Committed removals are recycled only when useObjectCache was set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DALRITRO.Basic.Cache {
    /// <summary>
    /// 带ID的对象管理器.
    /// 添加和删除先记入待添加/待删除集合, 在PostUpdate()时生效, 因此遍历时可以安全地添加和删除.
    /// </summary>
    public sealed class CacheableObjectManager<T> : IEnumerable<T> where T : ManagedRecycableObject {
        private readonly bool mUseObjectCache;

        // 按ID排序, 保证各端遍历顺序一致
        private readonly SortedDictionary<int, T> mObjects = new SortedDictionary<int, T>();

        /// <summary>
        /// Pre-incremented in AddObject, so the first ID is 1 and 0 is never assigned.
        /// </summary>
        private int mLastObjectID = 0;

        public CacheableObjectManager(bool useObjectCache) {
            mUseObjectCache = useObjectCache;
            ObjectsToAdd = new HashSet<T>();
            ObjectsToRemove = new HashSet<T>();
        }

        public HashSet<T> ObjectsToAdd { get; private set; }

        public HashSet<T> ObjectsToRemove { get; private set; }

        public int Count { get { return mObjects.Count; } }

        /// <summary>
        /// 分配对象ID, 在下次PostUpdate()时加入.
        /// </summary>
        public void AddObject(T obj) {
            obj.ObjectID = ++mLastObjectID;
            ObjectsToAdd.Add(obj);
        }

        public T GetObjectByID(int objectID) {
            T obj;
            if (mObjects.TryGetValue(objectID, out obj)) {
                return obj;
            }
            // Linear scan of queued additions, so an object can be found by ID in the frame it was
            // added. Objects queued for removal are still returned until PostUpdate.
            foreach (var added in ObjectsToAdd) {
                if (added.ObjectID == objectID) {
                    return added;
                }
            }
            return null;
        }

        public U GetObjectByID<U>(int objectID) where U : T {
            return GetObjectByID(objectID) as U;
        }

        /// <summary>
        /// 标记删除, 在下次PostUpdate()时移除.
        /// </summary>
        /// <returns>找到该对象且尚未标记删除.</returns>
        public bool RemoveObjectByID(int objectID) {
            var obj = GetObjectByID(objectID);
            if (obj == null) {
                return false;
            }
            // HashSet.Add returns false when the object is already queued for removal.
            return ObjectsToRemove.Add(obj);
        }

        public void RemoveAll() {
            foreach (var obj in mObjects.Values) {
                ObjectsToRemove.Add(obj);
            }
            // Queued additions are queued for removal too, so after PostUpdate none of them
            // remain.
            foreach (var obj in ObjectsToAdd) {
                ObjectsToRemove.Add(obj);
            }
        }

        /// <summary>
        /// 提交待添加和待删除的对象; 删除的对象使用缓存时还回缓存.
        /// </summary>
        public void PostUpdate() {
            // Additions are applied before removals. An object added and removed before the same
            // PostUpdate ends up absent, and is recycled if the cache is in use.
            foreach (var obj in ObjectsToAdd) {
                // Indexer assignment overwrites a committed object with the same ID instead of
                // throwing.
                mObjects[obj.ObjectID] = obj;
            }
            ObjectsToAdd.Clear();

            foreach (var obj in ObjectsToRemove) {
                mObjects.Remove(obj.ObjectID);
                if (mUseObjectCache) {
                    obj.Recycle();
                }
            }
            ObjectsToRemove.Clear();
        }

        /// <summary>
        /// 立即清空所有对象并重新从1分配ID.
        /// </summary>
        public void Reset() {
            // Commits at once, recycling everything when the cache is in use.
            RemoveAll();
            PostUpdate();
            mLastObjectID = 0;
        }

        public void Foreach(Action<T> action) {
            // Calling PostUpdate inside the action would modify mObjects during enumeration, which
            // SortedDictionary rejects with an exception. AddObject and RemoveObjectByID touch
            // only the queues.
            foreach (var obj in mObjects.Values) {
                action(obj);
            }
        }

        public void Foreach<U>(Action<U> action) where U : T {
            foreach (var obj in mObjects.Values) {
                var target = obj as U;
                if (target != null) {
                    action(target);
                }
            }
        }

        /// <summary>
        /// 把满足条件的对象加入result.
        /// </summary>
        /// <returns>是否找到了对象.</returns>
        public bool Filter<U>(Predicate<U> filterFunc, List<U> result) where U : T {
            // Appends to result without clearing it; the return value reports only this call's
            // matches.
            bool found = false;
            foreach (var obj in mObjects.Values) {
                var target = obj as U;
                if (target != null && filterFunc(target)) {
                    result.Add(target);
                    found = true;
                }
            }
            return found;
        }

        public U Find<U>(Predicate<U> filterFunc) where U : T {
            foreach (var obj in mObjects.Values) {
                var target = obj as U;
                if (target != null && filterFunc(target)) {
                    return target;
                }
            }
            return null;
        }

        public IEnumerator<T> GetEnumerator() {
            return mObjects.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
