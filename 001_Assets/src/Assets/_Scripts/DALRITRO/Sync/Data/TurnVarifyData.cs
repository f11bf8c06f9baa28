/*
 * Carries a turn ID and two per-turn hashes used to check a turn; instances are recyclable.
 */
using DALRITRO.Basic.Cache;
using UnityEngine;

namespace DALRITRO.Sync.Data
{
	public sealed class TurnVarifyData : RecycableObject, IContentVarifiable
	{
		private short mTurnID;
		private int mTurnDataHash;
		private int mSyncObjctHash;
		
		
		public TurnVarifyData()
		{
		}
		
		public short TurnID { get { return mTurnID; } set { mTurnID = value; } }
		public int TurnDataHash { get { return mTurnDataHash; } set { mTurnDataHash = value; } }
		public int SyncObjctHash { get { return mSyncObjctHash; } set { mSyncObjctHash = value; } }

		/// <summary>
		/// TurnID is not cleared here; the readers and the writer set it for each turn.
		/// </summary>
		public override void Reset()
		{
			mTurnDataHash = 0;
			mSyncObjctHash = 0;
		}

		/// <summary>
		/// XOR of the three fields, with the short turn ID sign-extended to int first.
		/// </summary>
		public int GetContentHashCode()
		{
			int code = 0;
			code ^= mTurnID;
			code ^= mTurnDataHash;
			code ^= mSyncObjctHash;
			return code;
		}

	}
}
