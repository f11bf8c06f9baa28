/*
 * Keeps one TurnVarifyData per turn ID and owns the stored objects: Reset and RemoveDataByID
 * recycle them before dropping them.
 */
using System.Collections.Generic;
using DALRITRO.Basic.Cache;
using DALRITRO.Sync.Controllers;
using UnityEngine; // debug

namespace DALRITRO.Sync.Data
{
	public class TurnVarifyDataHolder : SyncLogicContextHolder
	{
		private Dictionary<int, TurnVarifyData> mData = new Dictionary<int, TurnVarifyData>();

		internal TurnVarifyDataHolder(SyncLogicContext context) : base(context) { }

		public void AddData(TurnVarifyData data)
		{
			TurnLog("AddTurnVarifyData[{0}] t{1} s{2} time:{3}", data.TurnID, data.TurnDataHash, data.SyncObjctHash, Time.time);
			// A duplicate turn ID is ignored: the existing entry stays, and the new object is
			// neither stored nor recycled here, so the caller still owns it.
			if (!mData.ContainsKey(data.TurnID))
			{
				mData.Add(data.TurnID, data);
			}
		}

		public TurnVarifyData GetDataByID(int turnID)
		{
			TurnVarifyData data = null;
			mData.TryGetValue(turnID, out data);
			return data;
		}

		public int Count { get { return mData.Count; } }

		public void Reset()
		{
			foreach (var kv in mData)
			{
				kv.Value.Recycle();
			}
			mData.Clear();
		}

		public void RemoveDataByID(int turnID)
		{
			TurnVarifyData data = null;
			if (mData.TryGetValue(turnID, out data))
			{
				data.Recycle();
				mData.Remove(turnID);
			}
		}
	}
}
