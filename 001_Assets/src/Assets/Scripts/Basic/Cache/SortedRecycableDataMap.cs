/*
 * Sorted key-to-data map that owns its values: a value that leaves the map through replacement,
 * Remove or Clear is recycled.
 */
using System.Collections.Generic;

namespace DALRITRO.Basic.Cache {
    /// <summary>
    /// 按键排序的可回收数据表: 被替换、删除或清空的数据还回其缓存.
    /// </summary>
    public sealed class SortedRecycableDataMap<K, V> where V : RecycableObject {
        private readonly SortedDictionary<K, V> mData = new SortedDictionary<K, V>();

        public int Count { get { return mData.Count; } }

        public void AddData(K key, V data) {
            V old;
            // Re-adding the same instance under its key keeps it and skips recycling; only a
            // different old value is recycled.
            if (mData.TryGetValue(key, out old) && old != data) {
                old.Recycle();
            }
            mData[key] = data;
        }

        public bool ContainsKey(K key) {
            return mData.ContainsKey(key);
        }

        public V GetDataByID(K key) {
            V data;
            mData.TryGetValue(key, out data);
            return data;
        }

        public bool Remove(K key) {
            V data;
            if (!mData.TryGetValue(key, out data)) {
                return false;
            }
            mData.Remove(key);
            // The entry is removed from the map before recycling, so the map does not hold a
            // recycled value.
            data.Recycle();
            return true;
        }

        public void Clear() {
            foreach (var data in mData.Values) {
                data.Recycle();
            }
            mData.Clear();
        }
    }
}
