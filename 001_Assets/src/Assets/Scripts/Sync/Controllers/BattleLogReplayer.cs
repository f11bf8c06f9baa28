namespace DALRITRO.Sync.Controllers
{
    using DALRITRO.Basic.Logging;
    using DALRITRO.Sync.Data;
    using DALRITRO.Sync.Data.BattleLog;
    using System.Collections.Generic;
    using com.selritor.moba.entitys;

    public class BattleLogReplayer : SyncLogicContextHolder
    {
        private BattleLogReaderProxy mReaderProxy = new BattleLogReaderProxy();

        /// <summary>
        /// The read lock is taken once here, so one replayer reads one log.
        /// </summary>
        internal BattleLogReplayer(StorageType type, SyncLogicContext context) : base(context)
        {
            mReaderProxy.LockForRead(type, context);
        }

        public IBattleLogReader getBattleLogReader()
        {
            return mReaderProxy.Reader;
        }

        public List<MMO_User> getBattleLogUsers()
        {
            return mReaderProxy.Reader.BattleLogData.BattleLogUsers;
        }

        public short getTurnCount()
        {
            return mReaderProxy.Reader.BattleLogData.Header.TurnCount;
        }

        public int getRoomId()
        {
            return mReaderProxy.Reader.BattleLogData.BattleRoomId;
        }

        /// <summary>
        /// Begin a replay.
        /// </summary>
        /// <returns> Header got from reader if success. or null if reader failed to begin. </returns>
        public BattleLogHeader Begin()
        {
            var beginStatus = mReaderProxy.Reader.Begin(Context.BattleToken);
            if (beginStatus == ReaderBeginStatus.OK)
            {
                // During replay the global client version follows the log header. End restores it
                // to SYNC_CLIENT_VERSION_CONFIG.
                SyncConfig.SYNC_CLIENT_VERSION = mReaderProxy.Reader.BattleLogData.Header.Version;
                // fetch the first turn.
                this.FetchOneTurn();
                return mReaderProxy.Reader.BattleLogData.Header;
            }

            return null;
        }

        /// <summary>
        /// Read one turn data and corresponding verification data, then add to the manager.
        /// </summary>
        /// <returns> Whether reading is successful when fetching turn data. </returns>
        public bool FetchOneTurn()
        {
            // Both instances come from the data cache. They reach the managers only when
            // FetchAndFill reports success.
            var dataWillFillTo = Context.DataCache.CreateOrReuse<TurnData>();
            var verifyDataWillFillTo = Context.DataCache.CreateOrReuse<TurnVarifyData>();
            var success = FetchAndFill(dataWillFillTo, verifyDataWillFillTo);
            if (success)
            {
                Context.TurnDataMgr.AddData(dataWillFillTo);
                Context.TurnDataVarifer.AddData(verifyDataWillFillTo);
            }

            return success;
        }

        /// <summary>
        /// Varify the current turn data and verification data to the actual turn data and verification data.
        /// Varification flags come from data header of the battle log.
        /// </summary>
        /// <param name="currentData"> Logic Data of the current turn. </param>
        /// <param name="logData"> Logic Data of the current turn from log. </param>
        /// <returns> True if the current data passed. False if any verificaiton failed. </returns>
        public bool varifyCurrentScene(TurnVarifyData currentData, TurnVarifyData logData)
        {
            // Only hashes whose flag is set in the header's Extra are compared. With no flags set,
            // every turn passes.
            var extra = mReaderProxy.Reader.BattleLogData.Header.Extra;
            if (extra.HasFlag(BattleLogHeader.TurnExtra.DataHash) && currentData.TurnDataHash != logData.TurnDataHash)
            {
                return false;
            }

            if (mReaderProxy.Reader.BattleLogData.Header.Extra.HasFlag(BattleLogHeader.TurnExtra.SyncHash) && currentData.SyncObjctHash != logData.SyncObjctHash)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Actually fetch a turn data and corresponding verification data from the reader and fill the data to given cache.
        /// </summary>
        /// <param name="turnData"> Turn data instance to be filled. </param>
        /// <param name="turnVarifyData"> Turn verification data instance to be filled. </param>
        /// <returns> Whether reading is successful. </returns>
        public bool FetchAndFill(TurnData turnData, TurnVarifyData turnVarifyData)
        {
            // Short-circuits: when the proxy is not ready, the reader is not touched and the
            // result is false.
            return mReaderProxy.IsReaderReady && mReaderProxy.Reader.ReadThenFill(turnData, turnVarifyData);
        }

        /// <summary>
        /// End the replay.
        /// </summary>
        public void End()
        {
            // The version is restored before the readiness check, so it is reset even if the
            // reader never became ready.
            SyncConfig.SYNC_CLIENT_VERSION = SyncConfig.SYNC_CLIENT_VERSION_CONFIG;
            if (mReaderProxy.IsReaderReady)
            {
                mReaderProxy.Reader.End();
            }
        }
    }
}
