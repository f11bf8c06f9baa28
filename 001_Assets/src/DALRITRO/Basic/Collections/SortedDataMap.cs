/*
 * Keeps key-value pairs in a SortedDictionary, so enumeration runs in ascending key order under
 * the key type's default comparer; for example adding keys 3, 1, 2 enumerates 1, 2, 3. Writing an
 * existing key replaces its value, a missing key returns the default, and Reset empties the map.
 */
using System.Collections;
using System.Collections.Generic;

namespace DALRITRO.Basic.Collections
{
    /// <summary>
    /// 按键排序的数据表, 按键的顺序遍历.
    /// </summary>
    public class SortedDataMap<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private readonly SortedDictionary<K, V> mData = new SortedDictionary<K, V>();

        /// <summary>
        /// 添加数据, 键已存在时替换.
        /// </summary>
        public void AddData(K key, V data)
        {
            mData[key] = data;
        }

        /// <summary>
        /// 没有该键时返回默认值.
        /// </summary>
        public V GetDataByID(K key)
        {
            V data;
            mData.TryGetValue(key, out data);
            return data;
        }

        public void Reset()
        {
            mData.Clear();
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return mData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
