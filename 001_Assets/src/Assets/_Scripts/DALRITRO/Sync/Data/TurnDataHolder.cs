/*
 * Stores turn data by turn ID in a sorted, recycling map and tracks the highest turn ID added,
 * where -1 means none has been added yet.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Sync.Controllers;
using DALRITRO.Basic.Cache;

using UnityEngine; // debug

namespace DALRITRO.Sync.Data
{
	public class TurnDataHolder : SyncLogicContextHolder
	{
		public const int INIT_TURN_ID = -1; // -1 means TurnData has not initialized

		private SortedRecycableDataMap<int, TurnData> mData = new SortedRecycableDataMap<int, TurnData>();

		private int mLastTurnID = INIT_TURN_ID;

		internal TurnDataHolder(SyncLogicContext context) : base(context) { }

		public int LastTurnID { get { return mLastTurnID; } }

		/// <summary>
		/// A turn ID that is already present is ignored, so the first data for a turn wins and the
		/// incoming object is not stored.
		/// </summary>
		public void AddData(TurnData turnData)
		{
			TurnLog("AddData[{0}] {1} time:{2}", turnData.TurnID, Context.TurnFrameID, Time.time);
			if (!mData.ContainsKey(turnData.TurnID))
			{
				mData.AddData(turnData.TurnID, turnData);
				
				mLastTurnID = Math.Max(mLastTurnID, turnData.TurnID);
			}
		}

		public TurnData GetDataByID(int turnID)
		{
			return mData.GetDataByID(turnID);
		}

		public int Count { get { return mData.Count; } }

		public void Reset()
		{
			mData.Clear();
			mLastTurnID = INIT_TURN_ID;
		}

		/// <summary>
		/// Removal does not lower LastTurnID; only Reset returns it to -1.
		/// </summary>
		public void RemoveTurnData(int turnID)
		{
			mData.Remove(turnID);
		}
	}
}
