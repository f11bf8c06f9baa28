/*
 * Keeps at most one InputData per player ID, keyed by a byte, and owns the entries: replacing an
 * entry or clearing the map recycles the old objects. EnsureGetDataByID fills a missing entry from
 * an ObjectCache. GetContentHashCode folds every entry into one value that does not depend on
 * order.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Basic.Cache;
using UnityEngine;

namespace DALRITRO.Sync.Data
{
	public sealed class InputDataMap : IEnumerable<KeyValuePair<byte, InputData>>
	{
		private Dictionary<byte, InputData> mData;

		public InputDataMap()
		{
			mData = new Dictionary<byte, InputData>();
		}

		/// <summary>
		/// Any earlier entry for the same PlayerID is recycled and removed before the add, because
		/// Dictionary.Add throws on a duplicate key.
		/// </summary>
		public void AddData(InputData data)
		{
			InputData inputData = null;
			if (mData.TryGetValue(data.PlayerID, out inputData))
			{
				inputData.Recycle();

				mData.Remove(data.PlayerID);
			}
			mData.Add(data.PlayerID, data);
		}

		public InputData EnsureGetDataByID(ObjectCache cache, byte playerID)
		{
			InputData inputData = null;
			if (!mData.TryGetValue(playerID, out inputData)) // 如果是合法输入则应该尝试返回一个已经有数据的InputData
			{
				inputData = cache.CreateOrReuse<InputData>();
				inputData.PlayerID = playerID;
				
				AddData(inputData);
			}
			return inputData;
		}

		public InputData GetDataByID(byte playerID)
		{
			InputData ret = null;
			mData.TryGetValue(playerID, out ret);
			return ret;
		}

		public void Foreach(Action<byte, InputData> action)
		{
			foreach (var data in mData)
			{
				action(data.Key, data.Value);
			}
		}

		public void Clear()
		{
			foreach (var data in mData)
			{
				data.Value.Recycle();
			}
			mData.Clear();
		}

		public int Count { get { return mData.Count; } }

		/// <summary>
		/// XOR makes the result independent of dictionary order, and an empty map gives 0.
		/// </summary>
		public int GetContentHashCode()
		{
			int hashCode = 0;
			foreach (var data in mData)
			{
				hashCode ^= data.Value.GetContentHashCode();
			}
			return hashCode;
		}

		public IEnumerator<KeyValuePair<byte, InputData>> GetEnumerator()
		{
			return mData.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return mData.GetEnumerator();
		}
	}
}
