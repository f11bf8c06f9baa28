/*
 * Reads recorded battle logs back into turn data, either from a compressed binary file under
 * persistentDataPath/battlelog or from a JSON file under persistentDataPath/netbattlelog. Begin
 * opens the source and reads the header, then the player list, then the room ID, and returns a
 * distinct status at the first failure. ReadThenFill is then called once per turn, and End checks
 * the header against the last turn ID plus one and the running CRC. The binary reader depends on
 * stream position, so these steps must run in this order. BattleLogReaderProxy creates the chosen
 * kind of reader once and hands it out.
 */
using com.selritor.moba.entitys;
using DALRITRO.Basic.Json;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Target.Common.Tools;

namespace DALRITRO.Sync.Data.BattleLog
{
    public sealed class BattleLogReader : IBattleLogReader
    {
        /// <summary>
        /// The IO is rooted at the battlelog directory under persistentDataPath; nothing is opened
        /// until Begin.
        /// </summary>
        public BattleLogReader(Basic.Cache.ObjectCache cache)
        {
            DataCache = cache;
            BattleLogData = new BattleLogData();
            BattleLogData.BattleLogUsers = new List<MMO_User>();

            IO = new Basic.FileSystem.CompressedFileIO(Path.Combine(UnityEngine.Application.persistentDataPath, ROOT_DIR_NAME));
        }

        /// <summary>
        /// Seeks back to offset 0 before reading, so the header always comes from the start of the
        /// stream whatever the current position. Fails when no stream is open.
        /// </summary>
        public override bool readHeader()
        {
            if (!IO.IsStreamReadly)
                return false;

            bool ret = true;
            ret &= IO.Seek(0, SeekOrigin.Begin);
            if (!ret)
                return ret;

            ret &= BattleLogBinaryProcessor.handleHeader(IO, BattleLogData.Header, StreamMode.Read);
            if (!ret)
                return ret;

            return ret;
        }

        /// <summary>
        /// The layout is one count byte (so at most 255 players), then for each player an ID byte
        /// and the MMO_User body. The list is cleared first. On a failed read the loop stops, the
        /// players read so far stay in the list, and the method returns false.
        /// </summary>
        public override bool readPlayerInfo()
        {
            if (!IO.IsStreamReadly)
                return false;

            bool ret = true;

            BattleLogData.BattleLogUsers.Clear();

            byte mmoUsersCount = 0;
            ret &= IO.ReadByte(out mmoUsersCount);
            if (!ret)
                return ret;
            for (int i = 0; i < mmoUsersCount; ++i)
            {
                // read id
                byte id = 0;
                ret &= IO.ReadByte(out id);
                if (!ret)
                    break;
                MMO_User user = new MMO_User();
                // The ID has its own byte ahead of the body and is set on the object before the
                // body is read into it.
                user.setId(id);

                // read MMO_User instance
                ret &= BattleLogBinaryProcessor.handleMMOUser(IO, user, StreamMode.Read);
                if (!ret)
                    break;

                if (ret)
                    BattleLogData.BattleLogUsers.Add(user);
            }

            return ret;
        }

        /// <summary>
        /// The room ID is the single byte that follows the player list.
        /// </summary>
        public override bool readBattleRoom()
        {
            if (!IO.IsStreamReadly)
                return false;

            bool ret = true;
            byte roomId = 0;
            ret &= IO.ReadByte(out roomId);
            if (!ret)
                return ret;

            BattleLogData.BattleRoomId = roomId;

            return ret;
        }

        /// <summary>
        /// Each turn holds an Int16 turn ID and the turn data. Then, only when the header's Extra
        /// flags select them, it holds an Int32 data hash, an Int32 sync-object hash and an Int32
        /// CRC, in that order. Both hashes are XORed into mCRC32 as they are read; for example,
        /// starting from salt S with hashes 5 and 3 for turn 0, mCRC32 becomes S^5^3. The stored
        /// CRC is compared with that running value, and a mismatch is only logged and does not fail
        /// the read.
        /// </summary>
        public override bool ReadThenFill(TurnData turnData, TurnVarifyData turnVarifyData)
        {
            if (!IO.IsStreamReadly)
                return false;

            bool ret = true;
            short turnID = 0;

            ret &= IO.ReadInt16(out turnID);
            if (!ret)
                return ret;

            // The same turn ID is copied into both objects so that callers can pair them.
            turnData.TurnID = turnID;
            turnVarifyData.TurnID = turnID;

            ret &= BattleLogBinaryProcessor.handleTurnData(IO, DataCache, turnData, StreamMode.Read);
            if (!ret)
                return false;


            if (BattleLogData.Header.Extra.HasFlag(BattleLogHeader.TurnExtra.DataHash))
            {
                int turnDataHash = 0;
                ret &= IO.ReadInt32(out turnDataHash);
                if (!ret)
                    return ret;

                turnVarifyData.TurnDataHash = turnDataHash;

                mCRC32 ^= turnVarifyData.TurnDataHash;
            }

            if (BattleLogData.Header.Extra.HasFlag(BattleLogHeader.TurnExtra.SyncHash))
            {
                int syncObjectHash = 0;
                ret &= IO.ReadInt32(out syncObjectHash);
                if (!ret)
                    return ret;

                turnVarifyData.SyncObjctHash = syncObjectHash;

                mCRC32 ^= turnVarifyData.SyncObjctHash;
            }

            if (BattleLogData.Header.Extra.HasFlag(BattleLogHeader.TurnExtra.CRC32))
            {
                int crc32 = 0;

                ret &= IO.ReadInt32(out crc32);
                if (!ret)
                    return ret;

                if (crc32 != mCRC32)
                {
                    SCLogger.LogError("ReadThenFill[{0}] crc32 check failed", turnData.TurnID);
                }
            }

            // Set only after a successful read; End uses this value plus one as the turn count to
            // check.
            mLastTurnID = turnData.TurnID;

            return ret;
        }

        /// <summary>
        /// Each stage maps to its own status: open failure, header read failure, a header rejected
        /// by InvalidateFormat, player read failure, zero players, and room read failure.
        /// </summary>
        public override ReaderBeginStatus Begin(string token)
        {
            bool ret = true;
            ret &= IO.TryOpen(token, false);
            if (!ret)
                return ReaderBeginStatus.OpenFileFailed;

            ret &= readHeader();
            if (!ret)
                return ReaderBeginStatus.HeaderError;
            if (!BattleLogData.Header.InvalidateFormat())
                return ReaderBeginStatus.FileFormatError;

            ret &= readPlayerInfo();
            if (!ret)
                return ReaderBeginStatus.PlayerInfoError;
            if (BattleLogData.BattleLogUsers.Count < 1)
                return ReaderBeginStatus.PlayerCountError;

            ret &= readBattleRoom();
            if (!ret)
                return ReaderBeginStatus.BattleRoomError;

            return ReaderBeginStatus.OK;
        }

        /// <summary>
        /// The content check runs even when the stream is already closed, and its failure is only
        /// logged. The return value reflects only whether an open stream was closed.
        /// </summary>
        public override bool End()
        {
            if (!BattleLogData.Header.InvalidateContent((short)(mLastTurnID + 1), mCRC32))
            {
                SCLogger.LogError("Battle log reader content invalidate failed!");
            }

            if (!IO.IsStreamReadly)
                return false;

            bool ret = true;
            ret &= IO.TryClose();
            if (!ret)
                return ret;

            return ret;
        }
    }


    /// <summary>
    /// Parses the whole JSON log in Begin and then walks turns with an internal counter; there is
    /// no stream, so End has nothing to close.
    /// </summary>
    public sealed class BattleLogReaderForJson : IBattleLogReader
    {

        public BattleLogReaderForJson(Basic.Cache.ObjectCache cache)
        {
            DataCache = cache;
            BattleLogData = new BattleLogData();
            BattleLogData.BattleLogUsers = new List<MMO_User>();
        }

        private JSONObject battlelog;
        /// <summary>
        /// Stays null when "turnDatas" is an object keyed by turn index. When "turnDatas" is an
        /// array, Begin fills this object keyed by each entry's "id", so both forms can be looked
        /// up by turn index.
        /// </summary>
        private JSONObject turnDictData = null;

        /// <summary>
        /// Index of the next turn to read; it starts at 0 and advances after each successful
        /// ReadThenFill.
        /// </summary>
        private short mCurrentTurnIndex;

        /// <summary>
        /// "head" must be a non-empty array that Header.ReadJson accepts. Unlike the binary reader,
        /// the InvalidateFormat result is ignored here.
        /// </summary>
        public override bool readHeader()
        {
            JSONObject jsonHeader = battlelog.GetField("head");
            if (jsonHeader != null && jsonHeader.IsArray && jsonHeader.list.Count > 0
                && BattleLogData.Header.ReadJson(jsonHeader))
            {
                BattleLogData.Header.InvalidateFormat();
                return true;
            }

            return false;
        }

        /// <summary>
        /// "players" must be a non-empty array. ret is combined with &amp;=, so once one entry
        /// fails, that entry and every later one are left out of the list and false is returned.
        /// The entry at index 1 is marked IsMine.
        /// </summary>
        public override bool readPlayerInfo()
        {
            JSONObject jsonPlayers = battlelog.GetField("players");
            if (jsonPlayers == null || jsonPlayers.IsArray == false || jsonPlayers.list.Count <= 0)
            {
                return false;
            }

            bool ret = true;

            BattleLogData.BattleLogUsers.Clear();

            byte mmoUsersCount = (byte)jsonPlayers.list.Count;
            for (int i = 0; i < mmoUsersCount; ++i)
            {
                MMO_User user = new MMO_User();

                JSONObject jsonPlayer = jsonPlayers[i];
                ret &= user.ReadJson(jsonPlayer);

                if (ret)
                    BattleLogData.BattleLogUsers.Add(user);

                if (i == 1)
                {
                    user.IsMine = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// "mapid" is read as a number and narrowed to a byte.
        /// </summary>
        public override bool readBattleRoom()
        {
            JSONObject jsonMapID = battlelog.GetField("mapid");
            if (jsonMapID == null)
                return false;

            BattleLogData.BattleRoomId = (byte)jsonMapID.ValueAsFloat();

            return true;
        }

        /// <summary>
        /// The turn ID is not read from the log but taken from the counter, so turns come out as 0,
        /// 1, 2 and so on. If no entry exists for the index, turnData is left unread, the next
        /// frame defaults to (index + 1) * 2, and true is returned; for example, index 3 with no
        /// entry gives frame 8.
        /// </summary>
        public override bool ReadThenFill(TurnData turnData, TurnVarifyData turnVarifyData)
        {
            bool ret = true;

            short currentTurnIndex = mCurrentTurnIndex;

            turnData.TurnID = currentTurnIndex;
            turnVarifyData.TurnID = currentTurnIndex;

            int logicFrameId = (currentTurnIndex + 1) * 2;

            JSONObject jsonTurnLog;

            // Object form: the value under the turn index is the turn data itself and carries no
            // frame, so the default frame is kept.
            if (turnDictData == null)
            {
                JSONObject jsonTurnDatas = battlelog.GetField("turnDatas");
                if (jsonTurnDatas == null || jsonTurnDatas.IsObject == false)
                {
                    return false;
                }

                 jsonTurnLog = jsonTurnDatas[currentTurnIndex.ToString()];

                if (jsonTurnLog != null)
                {
                    ret &= turnData.ReadJson(jsonTurnLog, DataCache);
                    if (!ret)
                        return ret;
                }
            }
            else
            {
               // Array form, converted in Begin: the actions sit under "act", and "frame"
               // overrides the default next logic frame.
               jsonTurnLog = turnDictData[currentTurnIndex.ToString()];

                if (jsonTurnLog != null)
                {
                    JSONObject jsonActions = jsonTurnLog.GetField("act");
                    ret &= turnData.ReadJson(jsonActions, DataCache);
                    if (!ret)
                        return ret;
                    logicFrameId = (int)jsonTurnLog.GetField("frame").ValueAsFloat();
                }
            }

            mLastTurnID = turnData.TurnID;
            turnData.NextTurnLogicFrameID = (short)logicFrameId;

            // Reached only on success. A failed ReadJson returns earlier, so the same index is
            // tried again on the next call.
            mCurrentTurnIndex++;
            return ret;
        }

        /// <summary>
        /// The token names a file inside persistentDataPath/netbattlelog. Any exception while
        /// reading it, and a null parse result, both map to OpenFileFailed.
        /// </summary>
        public override ReaderBeginStatus Begin(string token)
        {
            bool ret = true;

            string rootDir = Path.Combine(UnityEngine.Application.persistentDataPath, NET_ROOT_DIR_NAME);
            if (!Directory.Exists(rootDir))
                return ReaderBeginStatus.OpenFileFailed;

            string txt;

            try
            {
                string battleLogPath = Path.Combine(rootDir, token);
                txt = File.ReadAllText(battleLogPath);
            }
            catch (Exception)
            {
                return ReaderBeginStatus.OpenFileFailed;
            }

            battlelog = JSONObject.Create(txt, -2, false, false);

            if (battlelog == null)
                return ReaderBeginStatus.OpenFileFailed;


            ret &= readHeader();
            if (!ret)
                return ReaderBeginStatus.HeaderError;


            ret &= readPlayerInfo();
            if (!ret)
                return ReaderBeginStatus.PlayerInfoError;

            if (BattleLogData.BattleLogUsers.Count < 1)
                return ReaderBeginStatus.PlayerCountError;

            ret &= readBattleRoom();
            if (!ret)
                return ReaderBeginStatus.BattleRoomError;

            // A missing or empty "turnDatas", or one of any other JSON type, is a format error;
            // only the non-empty array form needs conversion.
            JSONObject jsonTurnDatas = battlelog.GetField("turnDatas");
            if (jsonTurnDatas != null && jsonTurnDatas.IsArray && jsonTurnDatas.list.Count > 0)
            {
                ret &= convertTurnData();
                if (!ret)
                    return ReaderBeginStatus.TurnDataError;
            }
            else if (jsonTurnDatas != null && jsonTurnDatas.IsObject)
            {
                //... nothing to do
            }
            else
            {
                return ReaderBeginStatus.FileFormatError;
            }

            return ReaderBeginStatus.OK;
        }

        /// <summary>
        /// Rebuilds turnDictData as an object whose keys are each entry's "id" as a string; for
        /// example, an entry with id 7 becomes key "7", matching the string keys that ReadThenFill
        /// looks up.
        /// </summary>
        private bool convertTurnData()
        {
            turnDictData = JSONObject.Create(JSONObject.Type.OBJECT);

            JSONObject jsonTurnDatas = battlelog.GetField("turnDatas");
            if (jsonTurnDatas != null && jsonTurnDatas.IsArray && jsonTurnDatas.list.Count > 0)
            {

                int lenTurnData = jsonTurnDatas.list.Count;
                for (int i = 0; i < lenTurnData; ++i)
                {
                    JSONObject jsonTurnData = jsonTurnDatas[i];

                    int turnId = (int)jsonTurnData.GetField("id").ValueAsFloat();
                    turnDictData.AddField(turnId.ToString(), jsonTurnData);

                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A failed content check is logged, but the method returns true regardless.
        /// </summary>
        public override bool End()
        {
            if (!BattleLogData.Header.InvalidateContent((short)(mLastTurnID + 1), mCRC32)
                )
            {
                SCLogger.LogError("Battle log reader content invalidate failed!");
            }

            return true;
        }


    }



    /// <summary>
    /// Holds at most one reader; once one exists, later LockForRead calls return false and keep it.
    /// </summary>
    public class BattleLogReaderProxy
    {
        private IBattleLogReader mReaderContext;

        public IBattleLogReader Reader { get { return mReaderContext; } }

        public bool IsReaderReady { get { return (!(null == mReaderContext)); } }

        /// <summary>
        /// 锁定Reader写的使用权。
        /// 如果之前没有创建过对应的Reader，就强制创建一个新的Reader，
        /// 创建Reader时依赖于SyncLogicContext中的DataCache。
        /// </summary>
        public bool LockForRead(StorageType type, SyncLogicContext syncContext)
        {
            if (IsReaderReady)
                return false;

            // A type the switch does not cover leaves the reader null, and the method returns
            // false.
            switch (type)
            {
                case StorageType.Binary:
                    mReaderContext = new BattleLogReader(syncContext.DataCache);
                    break;
                case StorageType.Json:
                    mReaderContext = new BattleLogReaderForJson(syncContext.DataCache);
                    break;
            }

            if (null != mReaderContext)
                return true;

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
