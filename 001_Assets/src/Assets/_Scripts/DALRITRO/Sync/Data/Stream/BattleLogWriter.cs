/*
 * Writes a battle log in the compressed binary layout that BattleLogReader reads: the header at
 * offset 0, a player count byte, each player's ID byte and body, a room ID byte, then one record
 * per appended turn. Begin writes everything before the first turn. Append adds turns and updates
 * the header's TurnCount and CRC32 in memory. End rewrites the header at offset 0 with those
 * totals before closing. BattleLogWriterProxy creates the single writer and chooses which per-turn
 * hashes the header asks for.
 */
using Assets.Target.Common.Tools;
using com.selritor.moba.entitys;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data.BattleLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace DALRITRO.Sync.Data.BattleLog
{
	public sealed class BattleLogWriter : IBattleLogIOOperator
	{
		private bool mAutoRewriteHeader = true;

		internal BattleLogWriter(ObjectCache cache)
		{
			DataCache = cache;
			BattleLogData = new BattleLogData();

			BattleLogData.Header = new BattleLogHeader();

			IO = new Basic.FileSystem.CompressedFileIO(Path.Combine(UnityEngine.Application.persistentDataPath, ROOT_DIR_NAME));
		}

		public bool AutoRewriteHeader
		{
			get { return mAutoRewriteHeader; }
			set { mAutoRewriteHeader = value; }
		}

		private void Log(string format, params object[] para)
		{
			if (Assets.Target.Common.Tools.DebugToggles.BattleLogRecorderLogEnabled)
			{
				SCLogger.Log("<color=#00FF00>BattleLogWriter:{0}</color>", string.Format(format, para));
			}
		}

		/// <summary>
		/// Seeking to 0 makes this write overwrite the header written in Begin, so the totals
		/// written at End land where the reader looks for them.
		/// </summary>
		private bool writeHeader()
		{
			if (!IO.IsStreamReadly)
				return false;

			bool ret = true;
			ret &= IO.Seek(0, SeekOrigin.Begin);
			if (!ret)
				return ret;

			ret &= BattleLogBinaryProcessor.handleHeader(IO, BattleLogData.Header, StreamMode.Write);
			if (!ret)
				return ret;

			return ret;
		}

		/// <summary>
		/// The count and the IDs are narrowed to bytes to match the reader's one-byte fields.
		/// </summary>
		private bool writePlayerInfo()
		{
			if (!IO.IsStreamReadly)
				return false;

			bool ret = true;
			ret &= IO.WriteByte((byte)BattleLogData.BattleLogUsers.Count);
			if (!ret)
				return ret;

			foreach (var user in BattleLogData.BattleLogUsers)
			{
				byte playerID = (byte)user.getId();
				ret &= IO.WriteByte(playerID);
				if (!ret)
					break;

				ret &= BattleLogBinaryProcessor.handleMMOUser(IO, user, StreamMode.Write);
				if (!ret)
					break;
			}

			return ret;
		}

		private bool writeBattleRoomId()
		{
			if (!IO.IsStreamReadly)
				return false;

			bool ret = true;
			ret &= IO.WriteByte(BattleLogData.BattleRoomId);
			if (!ret)
				return ret;

			return ret;
		}

		/// <summary>
		/// The user list is stored by reference, not copied. An empty list still has its zero count
		/// written, but Begin then returns false, and the reader would report such a file as
		/// PlayerCountError. roomId is truncated to a byte, so 300 is stored as 44.
		/// </summary>
		public bool Begin(string token, List<MMO_User> mmoUsers, int roomId)
		{
			BattleLogData.BattleLogUsers = mmoUsers;
			BattleLogData.BattleRoomId = (byte)roomId;

			bool ret = true;

			ret &= IO.TryOpen(token, true);
			if (!ret)
				return ret;

			ret &= writeHeader();
			if (!ret)
				return ret;

			ret &= BattleLogData.BattleLogUsers.Count > 0;
			ret &= writePlayerInfo();
			if (!ret)
				return ret;


			ret &= writeBattleRoomId();
			if (!ret)
				return ret;

			return ret;
		}

		/// <summary>
		/// turnVarifyData must be non-null whenever the header selects DataHash or SyncHash,
		/// because those branches read it. The selected hashes are XORed into Header.CRC32, and if
		/// CRC32 is also selected the running total is written after them; this is the same
		/// sequence the reader recomputes.
		/// </summary>
		public bool Append(TurnData turnData, TurnVarifyData turnVarifyData)
		{
			if (!IO.IsStreamReadly)
				return false;

			if (turnVarifyData != null && turnData.TurnID != turnVarifyData.TurnID)
			{
				SCLogger.LogError("BattleLogWriter.Append with incorrect turn and varify");
				return false;
			}

			bool ret = true;

			ret &= IO.WriteInt16(turnData.TurnID);
			if (!ret)
				return ret;

			ret &= BattleLogBinaryProcessor.handleTurnData(IO, DataCache, turnData, StreamMode.Write);
			if (!ret)
				return ret;

            int contentHashCode = turnData.GetContentHashCode();

            Log("turnData.Inputs.Count:{0}", turnData.Inputs.Count);
			Log("turnData.NextTurnLogicFrameID:{0}", turnData.NextTurnLogicFrameID);
			Log("turnData.RandomSeed:{0}", turnData.RandomSeed);


			if (BattleLogData.Header.Extra.HasFlag(BattleLogHeader.TurnExtra.DataHash))
			{
				ret &= IO.WriteInt32(turnVarifyData.TurnDataHash);
				if (!ret)
					return ret;

				BattleLogData.Header.CRC32 ^= turnVarifyData.TurnDataHash;
			}

			if (BattleLogData.Header.Extra.HasFlag(BattleLogHeader.TurnExtra.SyncHash))
			{
				ret &= IO.WriteInt32(turnVarifyData.SyncObjctHash);
				if (!ret)
					return ret;

				BattleLogData.Header.CRC32 ^= turnVarifyData.SyncObjctHash;
			}

			if (BattleLogData.Header.Extra.HasFlag(BattleLogHeader.TurnExtra.CRC32))
			{
				ret &= IO.WriteInt32(BattleLogData.Header.CRC32);
				if (!ret)
					return ret;
			}


			// TurnCount grows only after every field of the turn has been written; End writes it
			// out with the header.
			BattleLogData.Header.TurnCount += 1;



			ret &= IO.Flush();
			if (!ret)
				return ret;

			if (AutoRewriteHeader)
			{
				long currentPosition = 0;
				if (0 != currentPosition)
				{
					ret &= IO.GetPosition(out currentPosition);
					if (!ret)
						return ret;

					ret &= writeHeader();

					ret &= IO.Seek((int)currentPosition, SeekOrigin.Begin);
				}
			}

			return ret;
		}

		/// <summary>
		/// The header has to be rewritten here because Begin wrote it before any turn was counted.
		/// </summary>
		public bool End()
		{
			if (!IO.IsStreamReadly)
				return false;

			bool ret = true;
			ret &= IO.Flush();
			if (!ret)
				return ret;

			ret &= writeHeader();
			if (!ret)
				return ret;

			ret &= IO.TryClose();
			if (!ret)
				return ret;

			return ret;
		}

	}



	public class BattleLogWriterProxy
	{
		private BattleLogWriter mWriterContext;

		public BattleLogWriter Writer { get { return mWriterContext; } }

		public bool IsWriteReady { get { return (!(null == mWriterContext)); } }

		/// <summary>
		/// 锁定Writer写的使用权。
		/// </summary>
		public bool LockForWrite(SyncLogicContext syncContext)
		{
			// Only the first call creates a writer; later calls return false and keep the existing
			// one.
			if (IsWriteReady)
				return false;

			mWriterContext = new BattleLogWriter(syncContext.DataCache);

			if (null != mWriterContext)
			{
				if (syncContext.SendSyncVarifyData)
				{
					// Only DataHash and SyncHash are selected, so writers made here write no
					// per-turn CRC field unless Extra is changed later.
					mWriterContext.BattleLogData.Header.Extra = BattleLogHeader.TurnExtra.DataHash | BattleLogHeader.TurnExtra.SyncHash;
				}
				return true;
			}

			return false;
		}


		private void Log(string format, params object[] para)
		{
			if (Assets.Target.Common.Tools.DebugToggles.BattleLogStorageLogEnabled)
			{
				SCLogger.Log("<color=#FF8800>BattleLogStorage:{0}</color>", string.Format(format, para));
			}
		}


	}

}
