/*
 * Keeps player sessions in a map sorted by byte player ID, remembers the local player's session,
 * and sends local input through the context's sender. When no data for the next turn exists yet,
 * it builds that turn from the inputs the sessions currently hold.
 */
using DALRITRO.Basic.Collections;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Data;
using System.Collections.Generic;
using Assets.Target.Common.Tools;

namespace DALRITRO.Sync.Controllers
{
    public class PlayerSessionManager : SyncLogicContextHolder, IEnumerable<KeyValuePair<byte, PlayerSession>>
    {
        private PlayerSession mSelf;

        private SortedDataMap<byte, PlayerSession> mData = new SortedDataMap<byte, PlayerSession>();

        internal PlayerSessionManager(SyncLogicContext context) : base(context)
        {
        }

        private void Log(string format, params object[] para)
        {
            if (DebugToggles.BattleLogRecorderLogEnabled)
            {
                SCLogger.Log("<color=#00FF00>PlayerSessionManager:{0}</color>", string.Format(format, para));
            }
        }

        public PlayerSession Self
        {
            get { return mSelf; }
        }

        public void AddSession(PlayerSession session)
        {
            // A session flagged Self becomes Self and is given CameraFollow; if several are added,
            // the last one wins.
            mData.AddData(session.ID, session);
            if (session.HasFlag(PlayerSession.Flag.Self))
            {
                mSelf = session;
                session.AddFlag(PlayerSession.Flag.CameraFollow);
            }
        }

        public void Reset()
        {
            mData.Reset();
            mSelf = null;
        }

        public List<PlayerSession> Sessions
        {
            get
            {
                // A new list is built on every access, in the map's ID order, so callers may
                // change it without affecting the map.
                var list = new List<PlayerSession>();
                foreach (var pair in mData)
                {
                    list.Add(pair.Value);
                }
                return list;
            }
        }

        public PlayerSession GetSessionByID(byte playerID)
        {
            return mData.GetDataByID(playerID);
        }

        public void SendUserInput()
        {
            // Self is null until a Self-flagged session has been added, and again after Reset.
            Context.Sender.SendInputData(mSelf, mData);
        }

        /// <summary>
        /// A very simple simulate input mechanism.
        /// If no-networking status detected and no next turn data.
        /// Players input will be simulated as user input.
        /// </summary>
        public void SimulatorInputAsStandAlone()
        {
            // Example: with TurnFrameID 5 the next turn is 6; if LastTurnID is 6 or more, real
            // data for it already exists and nothing is simulated.
            int NextTurnDataIndex = Context.TurnFrameID + 1;
            // already got next turn data from server.
            if (NextTurnDataIndex <= Context.TurnDataMgr.LastTurnID)
            {
                return;
            }

            var MFakeData = Context.DataCache.CreateOrReuse<TurnData>();

            foreach (var pair in mData)
            {
                PlayerSession session = pair.Value;
                // Only sessions that gather input and hold a payload contribute, each stored under
                // its player ID with a Clone of its payload.
                if (session.HasFlag(PlayerSession.Flag.GatherInput) && session.Input != null)
                {
                    if (session.Input.Payload != null)
                    {
                        var playerID = pair.Value.ID;
                        InputData vInput = MFakeData.Inputs.EnsureGetDataByID(Context.DataCache, playerID);
                        vInput.Payload = session.Input.Payload.Clone() as InputData.AbsPayloadData;
                    }
                }
            }

            MFakeData.TurnID = (short)NextTurnDataIndex;
            // Two logic frames per turn: for TurnID 6 the next turn's first logic frame is (6 + 1)
            // * 2 = 14.
            MFakeData.NextTurnLogicFrameID = (short)((MFakeData.TurnID + 1) * 2);
            Context.TurnDataMgr.AddData(MFakeData);
        }

        #region IEnumerable的实现
        public IEnumerator<KeyValuePair<byte, PlayerSession>> GetEnumerator()
        {
            return mData.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mData.GetEnumerator();
        }
        #endregion
    }
}
