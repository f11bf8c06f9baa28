/*
 * Holds the whole state of a fixed-step lockstep simulation and decides, once per tick, what kind
 * of frame the tick is. A state machine moves from None to Prepared (through Prepared), then to
 * Ticking (through CheckTickStart or ForceStart), then to End, which resets everything back to
 * None. PreTick advances a float timer toward logic frames of 1/30 s and marks a turn frame when
 * the next logic frame reaches the frame the previous turn announced. It then fetches that turn's
 * data, pausing as a pending frame when the data is not there yet. PostTick reports the outcome
 * and, on success, drops cached data of the previous turn.
 */
using System;
using System.Linq;
using UnityEngine;
using DALRITRO.Sync.Data;
using DALRITRO.Basic.FixNum;
using Assets.Target.Common.Tools;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Data.BattleLog;
using DALRITRO.Network;

namespace DALRITRO.Sync.Controllers
{
    /// <summary>
    /// 定点同步逻辑上下文
    /// 作用：管理所有数据，并提供主同步逻辑
    /// </summary>
    public class SyncLogicContext
    {
        #region Depends

        public SyncLogic Logic { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Every service is built here with this context passed in, so they all share one state.
        /// CurRandom is created once, and only its BaseRandom is replaced per turn.
        /// </summary>
        public SyncLogicContext(SyncLogic logic)
        {
            Logic = logic;

            CurRandom = new SyncRandom();

            mTurnDataHolder = new TurnDataHolder(this);
            mTurnDataVarifer = new TurnVarifyDataHolder(this);
            mLogicObjectMgr = new LogicObjectManager(this);
            mRenderObjectMgr = new RenderObjectManager(this);

            mSender = new SyncSender(this);
            mReceiver = new SyncReceiver(this);

            mDataCache = new SyncDataCache(this);

            mInputQueue = new SyncInputQueue(this);
            mPlayerSessionMgr = new PlayerSessionManager(this);
            mObjestAdapter = new SyncObjectAdapter(this);
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// CheckTickStart waits until more turns than this are buffered, that is, at least two.
        /// </summary>
        public const int TURN_BUFFER_SIZE = 1;

        #endregion

        #region Static Fields

        private static class Spec
        {
            public const int TURN_FPS = 15;

            public const int LOGIC_FPS = 30;

            /// <summary>
            /// 1/30 of a second, about 0.0333 s, compared against the float render timer; the Fix
            /// value below holds the same ratio in fixed point.
            /// </summary>
            public const float LOGIC_FRAME_DURATION = (1 / (float)LOGIC_FPS);

            public static readonly Fix FIX_LOG_FRAME_DURATON = Fix.Ratio(1, LOGIC_FPS);
        }

        #endregion

        #region Internal Type

        /// <summary>
        /// Bit flags combined in PreTick: every tick is a RenderFrame, and LogicFrame, TurnFrame
        /// and PendingFrame are added on top of it.
        /// </summary>
        private enum FrameType
        {
            None = 0 << 0,
            LogicFrame = 1 << 0,
            TurnFrame = 1 << 1,
            RenderFrame = 1 << 2,
            PendingFrame = 1 << 3,
        }

        private enum GameLogicState
        {
            None = 0,
            Prepared = 1,
            Ticking = 2,
            End = 3,
        }

        private enum GameLogicTickState
        {
            Passed = 0,
            Failed = 1,
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// 回合数据管理服务
        /// 抽象1:一个回合由一系列逻辑帧驱动
        /// </summary>
        private TurnDataHolder mTurnDataHolder;

        /// <summary>
        /// 回合数据查验服务
        /// </summary>
        private TurnVarifyDataHolder mTurnDataVarifer;

        /// <summary>
        /// 逻辑对象管理服务
        /// 抽象2: 游戏逻辑对象 可以看作 链表结构
        /// </summary>
        private LogicObjectManager mLogicObjectMgr;

        private RenderObjectManager mRenderObjectMgr;

        private SyncSender mSender;

        private SyncReceiver mReceiver;


        private SyncDataCache mDataCache;


        private SyncInputQueue mInputQueue;

        private PlayerSessionManager mPlayerSessionMgr;

        private SyncObjectAdapter mObjestAdapter;


        private BattleLogRecorder mBattleRecorder;

        private BattleLogReplayer mBattleReplayer;



        private GameLogicState mLogicState;

        private GameLogicTickState mTickState;


        private FrameType mTypeOfFrame;

        private readonly Fix mLogicFrameDuration = Spec.FIX_LOG_FRAME_DURATON;
        private Fix mLogicTime = Fix.Zero;


        private float mLogicTimer = 0f;
        /// <summary>
        /// Both frame IDs start at -1 so the first logic frame becomes 0. mLogicFrameID4NextTurn
        /// starting at 0 makes that first logic frame a turn frame that requests turn 0.
        /// </summary>
        private int mTurnFrameID = -1;

        private int mLogicFrameID = -1;
        private int mLogicFrameID4NextTurn = 0;

        /// <summary>
        /// The initial value comes from a debug toggle; the SendSyncVarifyData property reads and
        /// writes it.
        /// </summary>
        public bool mSendSyncVarifyData = DebugToggles.SendSyncVarifyData;
        #endregion

        #region Properties

        /// <summary>
        /// Writes only when the context log toggle is on, formatting the message first and wrapping
        /// it in a colour tag.
        /// </summary>
        public void Log(string format, params object[] para)
        {
            if (DebugToggles.SyncContextLogEnabled)
            {
                SCLogger.Log("<color=#00FFFF>Sync.Context:{0}</color>", string.Format(format, para));
            }
        }

        public string BattleToken { get; internal set; }

        public TurnDataHolder TurnDataMgr { get { return mTurnDataHolder; } }

        public TurnVarifyDataHolder TurnDataVarifer { get { return mTurnDataVarifer; } }

        internal LogicObjectManager LogicObjectMgr { get { return mLogicObjectMgr; } }

        internal RenderObjectManager RenderObjectMgr { get { return mRenderObjectMgr; } }

        internal SyncSender Sender { get { return mSender; } }

        internal SyncReceiver Receiver { get { return mReceiver; } }


        internal SyncDataCache DataCache { get { return mDataCache; } }

        internal SyncInputQueue InputQueue { get { return mInputQueue; } }

        internal PlayerSessionManager PlayerSessionMgr { get { return mPlayerSessionMgr; } }

        internal SyncObjectAdapter ObjectAdapter { get { return mObjestAdapter; } }


        internal BattleLogRecorder BattleRecorder { get { return mBattleRecorder; } }

        internal BattleLogReplayer BattleReplayer { get { return mBattleReplayer; } }


        GameLogicState LogicState
        {
            get
            {
                return mLogicState;
            }
            // Setting the same state again does nothing, so onGameLogicStateChanged fires only on
            // a real change. Setting Prepared twice therefore begins the recorder only once.
            set
            {
                if (mLogicState != value)
                {
                    GameLogicState oldState = mLogicState;
                    mLogicState = value;

                    onGameLogicStateChanged(oldState, value);
                }
            }
        }

        internal int TurnFrameID
        {
            get
            {
                return mTurnFrameID;
            }
        }

        internal int LogicFrameID
        {
            get
            {
                return mLogicFrameID;
            }
        }


        /// <summary>
        /// Counts every non-pending tick, with or without a logic frame.
        /// </summary>
        internal uint RenderFrameID { get; private set; }


        internal bool IsTurnFrame { get { return mTypeOfFrame.HasFlag(FrameType.TurnFrame); } }

        public bool IsLogicFrame { get { return mTypeOfFrame.HasFlag(FrameType.LogicFrame); } }

        public bool IsPendingFrame { get { return mTypeOfFrame.HasFlag(FrameType.PendingFrame); } }

        public TurnData CurTurnData { get; private set; }

        public SyncRandom CurRandom { get; private set; }

        public float LogicTimer
        {
            get
            {
                return mLogicTimer;
            }
        }

        public Fix LogicTime
        {
            get
            {
                return mLogicTime;
            }
        }

        public Fix LogicFrameDuration
        {
            get
            {
                return mLogicFrameDuration;
            }
        }

        #endregion

        #region Public APIs


        /// <summary>
        /// Each check logs an error and returns without changing state, so a failed call leaves the
        /// context where it was. The binding check is skipped when the legacy logic toggle is on.
        /// </summary>
        public void Prepared()
        {
            if (!DebugToggles.UseLagacyLogic && mObjestAdapter.LogicObject2RenderObjectBindingCount <= 0)
            {
                SCLogger.LogError("SyncLogicSeal error:{0}", "Not L 2 R binding");
                return;
            }


            if (mPlayerSessionMgr.Sessions.Count <= 0)
            {
                SCLogger.LogError("SyncLogicSeal error:{0}", "No player session");
                return;
            }

            if (null == mPlayerSessionMgr.Self)
            {
                SCLogger.LogError("SyncLogicSeal error:{0}", "No player self specified");
                return;
            }

            LogicState = GameLogicState.Prepared;
        }

        public void End()
        {
            LogicState = GameLogicState.End;
        }


        /// <summary>
        /// Only Ticking counts as syncing; in any other state TickUpdate runs no logic tick.
        /// </summary>
        public bool IsSycning { get { return LogicState == GameLogicState.Ticking; } }


        public bool IsCurrentTurnBlocked { get { return null == CurTurnData; } }

        /// <summary>
        /// Example: last received turn 10 while turn 7 has run gives 3.
        /// </summary>
        public int LagTurnCount { get { return TurnDataMgr.LastTurnID - mTurnFrameID; } }


        public bool IsTickStatePassed { get { return mTickState == GameLogicTickState.Passed; } }



        /// <summary>
        /// A lag of 2 or more turns makes TickUpdate run CatchupSpeed extra forced logic frames per
        /// call.
        /// </summary>
        public bool IsNeedCatchup { get { return LagTurnCount > 1; } }

        public int CatchupSpeed
        {
            get
            {
                return 2;
            }
        }

        public bool BattleLogEnable { get; private set; }


        public bool SendSyncVarifyData {
            get
            {
                return mSendSyncVarifyData;
            }
            set
            {
                mSendSyncVarifyData = value;
            }
        }

        public bool IsReplaying { get; private set; }
        #endregion

        #region Private Methods

        void onGameLogicStateChanged(GameLogicState oldState, GameLogicState newState)
        {
            switch (newState)
            {
                case GameLogicState.Prepared:
                    // Recording begins with the room's users and map at the moment the context is
                    // prepared.
                    if(BattleLogEnable)
                    {
                        mBattleRecorder.Begin(BattleRoomAgent.singleton.GetAllUsers(), BattleRoomAgent.singleton.Config.Mapid);
                    }
                    break;
                case GameLogicState.End:
                    // Battle-over handling ends the recorder or replayer before reset clears all
                    // state and returns to None.
                    handleBattleOver();
                    reset();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Enabling builds a new recorder on each call. Disabling only clears the flag, and a
        /// recorder created earlier stays until reset.
        /// </summary>
        public void RecordBattleLogEnabled(bool battleLogEnable)
        {
            BattleLogEnable = battleLogEnable;

            if(BattleLogEnable)
            {
                mBattleRecorder = new BattleLogRecorder(this);
            }
        }

        /// <summary>
        /// Playback turns recording off and succeeds only when the replayer's Begin returns a
        /// header. On failure the replayer is dropped and IsReplaying is false.
        /// </summary>
        public bool BeginToPlaybackBattle(string battleToken, DALRITRO.Sync.Data.BattleLog.StorageType type)
        {
            BattleToken = battleToken;
            BattleLogEnable = false;
            mBattleRecorder = null;
            mBattleReplayer = new BattleLogReplayer(type, this);

            var header = mBattleReplayer.Begin();

            if (null != header)
            {
                IsReplaying = true;
                return true;
            }


            mBattleReplayer = null;
            IsReplaying = false;

            return false;
        }




        /// <summary>
        /// 状态恢复 ----> 开始中
        /// 帧的开始时刻有两个先后
        /// 关键帧个数需要大于1 否则判断：不需要启动!
        /// </summary>
        public void CheckTickStart()
        {
            // With TURN_BUFFER_SIZE 1, two turns must be held before ticking starts; ForceStart
            // skips this buffer check.
            if (LogicState == GameLogicState.Prepared && mTurnDataHolder.Count > TURN_BUFFER_SIZE)
            {
                // 注意： 逻辑对象的生死管理交给render层面, 逻辑层面请使用preTickLogicFrame()
                LogicState = GameLogicState.Ticking;
            }
        }

        public void ForceStart()
        {
            if (LogicState == GameLogicState.Prepared)
            {
                // 注意： 逻辑对象的生死管理交给render层面, 逻辑层面请使用preTickLogicFrame()
                LogicState = GameLogicState.Ticking;
            }
        }


        /// <summary>
        /// Outside catch-up, at most one logic frame is produced per call and the remainder carries
        /// over. For example, a timer of 0.02 plus a delta of 0.02 gives 0.04, one logic frame, and
        /// about 0.0067 left. A catch-up call always produces a logic frame and zeroes the timer.
        /// </summary>
        public void PreTick(float delta, bool catchup = false)
        {
            mTickState = GameLogicTickState.Passed;
            mTypeOfFrame = FrameType.RenderFrame;
            int logicFrameId = mLogicFrameID;
            if (catchup)
            {
                mTypeOfFrame |= FrameType.LogicFrame;
                logicFrameId++;
                mLogicTimer = 0;
            }
            else
            {
                mLogicTimer += delta;
                if (mLogicTimer >= Spec.LOGIC_FRAME_DURATION)
                {
                    mTypeOfFrame |= FrameType.LogicFrame;
                    mLogicTimer -= Spec.LOGIC_FRAME_DURATION;
                    logicFrameId++;
                }
            }

            // 是否到翻页帧
            if (IsLogicFrame && logicFrameId == mLogicFrameID4NextTurn)
            {
                // Example: if the current turn's data set NextTurnLogicFrameID to 2, the logic
                // frame about to become 2 is the next turn frame.
                mTypeOfFrame |= FrameType.TurnFrame;
            }

            // 请求本次翻页帧的turn数据
            if (IsTurnFrame)
            {
                // The requested turn is always the one after the last turn run. Its seed reseeds
                // CurRandom, so random draws during this turn start from that turn's seed.
                int tempTurnFrameId = mTurnFrameID + 1;
                CurTurnData = mTurnDataHolder.GetDataByID(tempTurnFrameId);

                // 第一次进入游戏可能没有TurnData
                if (null != CurTurnData)
                {
                    CurRandom.BaseRandom = new System.Random(CurTurnData.RandomSeed);
                    mLogicFrameID4NextTurn = CurTurnData.NextTurnLogicFrameID;
                }
                else
                {
                    // 当缓冲队列大小为`1`的时候，需要有`暂停帧`来进行单机模拟
                    // 其次，考虑到之后渲染层面来处理恢复的逻辑，需要额外的时间处理故这样设计
                    mTypeOfFrame |= FrameType.PendingFrame;
                }
            }

            // 判断全局帧偏移量
            if (!IsPendingFrame)
            {
                // Reached only for non-pending frames. A pending frame advances no counter, so the
                // same turn and logic frame ID are tried again on a later tick.
                if (IsTurnFrame)
                {
                    mTurnFrameID += 1;
                }
                if (IsLogicFrame)
                {
                    mLogicFrameID += 1;
                }
                RenderFrameID += 1;
            }

            // Logic time follows the frame counter, not the float timer: LogicFrameID 45 gives
            // 45/30 = 1.5.
            mLogicTime = Fix.Ratio(LogicFrameID, Spec.LOGIC_FPS);
            if (DebugToggles.SyncContextLogEnabled)
            {
                Log("PreTick LogicTime:{0}({1}), TF:{2}(next={3}, LF:{4}, RF:{5} typeofFrame:{6}",
                    (float)mLogicTime,
                    LagTurnCount,
                    mTurnFrameID,
                    mLogicFrameID4NextTurn,
                    mLogicFrameID,
                    RenderFrameID,
                    mTypeOfFrame.ToString());
            }
        }

        /// <summary>
        /// processTurnFrame calls this when turn data is missing; PreTick sets the state back to
        /// Passed on the next tick.
        /// </summary>
        public void SetFailedWithReason()
        {
            mTickState = GameLogicTickState.Failed;
        }

        public bool PostTick()
        {
            // A failed tick returns false and keeps all caches, so nothing belonging to the failed
            // turn is thrown away.
            switch (mTickState)
            {
                case GameLogicTickState.Failed:
                    if (DebugToggles.SyncContextLogEnabled)
                    {
                        Log("PostTick RF failed:{0}, TF:{1}, LF:{2}", RenderFrameID, mTurnFrameID, mLogicFrameID);
                    }
                    break;
                default:
                    // 扔掉已经被使用的缓存
                    if (IsTurnFrame)
                    {
                        // mTurnFrameID was already incremented in PreTick, so this drops the data
                        // and verification entry of the turn before the one just run.
                        TurnDataMgr.RemoveTurnData(mTurnFrameID - 1);
                        TurnDataVarifer.RemoveDataByID(mTurnFrameID - 1);
                    }
                    if (DebugToggles.SyncContextLogEnabled)
                    {
                        Log("PostTick RF succedd:{0}, TF:{1}, LF:{2}", RenderFrameID, mTurnFrameID, mLogicFrameID);
                    }
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Ends the recorder only while logging is still enabled, and the replayer only while
        /// replaying, then nulls each one it ended.
        /// </summary>
        void handleBattleOver()
        {
            if(BattleLogEnable && null != mBattleRecorder)
            {
                mBattleRecorder.End();
                mBattleRecorder = null;
            }


            if(IsReplaying && null != mBattleReplayer)
            {
                mBattleReplayer.End();
                mBattleReplayer = null;
            }
        }

        /// <summary>
        /// IDs of objects created or destroyed this tick go to the adapter before the logic
        /// manager's post-frame step, and then the render manager syncs from the logic side.
        /// </summary>
        public void TickLogicRenderBindings()
        {
            foreach (var logic in LogicObjectMgr.ObjectsToAdd)
            {
                ObjectAdapter.LogicIDToAdd.Add(logic.ObjectID);
            }
            foreach (var logic in LogicObjectMgr.ObjectsToRemove)
            {
                ObjectAdapter.LogicIDToRemove.Add(logic.ObjectID);
            }
            LogicObjectMgr.PostTickFrame();

            RenderObjectMgr.TickSyncByLogic();
        }



        #endregion

        #region Private Methods

        /// <summary>
        /// All logic objects are removed and TickLogicRenderBindings runs before the managers are
        /// reset, so the removals reach the adapter and render side first. Setting LogicState to
        /// None fires the change handler, which does nothing for None.
        /// </summary>
        void reset()
        {
            mTurnDataHolder.Reset();
            mTurnDataVarifer.Reset();
            // 删除所有对象
            mLogicObjectMgr.RemoveAll();
            TickLogicRenderBindings();
            mLogicObjectMgr.Reset();
            mRenderObjectMgr.Reset();

            mDataCache.Clear();
            mInputQueue.Reset();
            mPlayerSessionMgr.Reset();

            if(null != mBattleRecorder)
            {
                mBattleRecorder.End();
            }
            if(null != mBattleReplayer)
            {
                mBattleReplayer.End();
            }


            mDataCache.Clear();
            mPlayerSessionMgr.Reset();
            mObjestAdapter.Reset();


            mTypeOfFrame = FrameType.None;

            LogicState = GameLogicState.None;

            mTickState = GameLogicTickState.Passed;

            mTurnFrameID = -1;
            mLogicFrameID = -1;

            mLogicTime = Fix.Zero;

            mLogicFrameID4NextTurn = 0;

            BattleLogEnable = false;
            mBattleRecorder = null;
            mBattleReplayer = null;
            IsReplaying = false;
        }

        #endregion
    }
}
