/*
 * Contract for battle log readers: Begin, then ReadThenFill once per turn, then End. mCRC32 starts
 * at the CRC_SALT value, and mLastTurnID records the last turn read.
 */
using UnityEngine;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Basic.Cache;


namespace DALRITRO.Sync.Data.BattleLog
{
	public abstract class IBattleLogReader : IBattleLogIOOperator 
	{
		protected short mLastTurnID						= 0;
		protected int mCRC32							= 305419024;
		

		public abstract bool readHeader();

		public abstract bool readPlayerInfo();

		public abstract bool readBattleRoom();

		public abstract bool ReadThenFill(TurnData turnData, TurnVarifyData turnVarifyData);

		public int CRC32 { get { return mCRC32; } }
		
		public abstract ReaderBeginStatus Begin(string token);

		public abstract bool End();

	}

}
