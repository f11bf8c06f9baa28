/*
 * Drives a lockstep battle simulation on each render frame, on top of a SyncLogicContext that owns
 * all the state. Setup calls can be chained because they return this, and SealToPrepare then moves
 * the context to Prepared. After that, TickUpdate starts ticking according to GameMode, runs one
 * normal tick plus extra catch-up ticks when it lags behind buffered turns, and always finishes
 * with a render frame. Each tick asks the context through PreTick whether it is a turn frame or a
 * logic frame. It then runs the turn step (session callbacks, input sending or replay checks,
 * applying turn data), then the logic objects, and closes with PostTick.
 */
using System;
using Assets.Target.Common.Tools;
using DALRITRO.Sync.Data;
using DALRITRO.Basic.Logging;
using UnityEngine;
using DALRITRO.Sync.Data.BattleLog;
using DALRITRO.Network;
using selritor.sync.controllers.game.actors.role;


namespace DALRITRO.Sync.Controllers {
    public class SyncLogic
    {
        #region Events

        public delegate void PlayerSessionHandler(PlayerSession session);

        /// <summary>
        /// Raised once per player session at the start of every turn frame that has turn data,
        /// before input is handled and turn data is applied.
        /// </summary>
        public event PlayerSessionHandler OnHandlePlayerSession;


        #endregion

        #region Constructor

        public SyncLogic( GameMode mode = GameMode.Default)
        {
            Mode = mode;
            // The context receives this instance and builds every manager, sender and receiver
            // that the public properties below expose.
            mContext = new SyncLogicContext(this);
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Default sends input and verification data over the network and starts only once turns
        /// are buffered. StandAlone starts at once and simulates input locally. Playback replays a
        /// recorded battle and checks it against recorded hashes.
        /// </summary>
        public enum GameMode
        {
            Default,

            StandAlone,

            Playback
        }

        #endregion

        #region Properties

        public GameMode Mode { get; set; }

        protected SyncLogicContext Context { get { return mContext; } }

        public SyncReceiver Receiver { get { return mContext.Receiver; } }

        public PlayerSessionManager SessionMgr { get { return mContext.PlayerSessionMgr; } }

        public LogicObjectManager LogicObjMgr { get { return mContext.LogicObjectMgr; } }

        public RenderObjectManager RenderObjMgr { get { return mContext.RenderObjectMgr; } }

        /// <summary>
        /// Number of buffered turns ahead of the one last run; a value above 1 makes TickUpdate add
        /// catch-up ticks.
        /// </summary>
        public int LagTurnCount { get { return mContext.LagTurnCount; } }

        public float LogicTimeAsFloat { get { return (float)mContext.LogicTime; } }
        #endregion

        #region Public APIs

        public SyncLogic SetBattleToken(string battleToken)
        {
            mContext.BattleToken = battleToken;
            return this;
        }

        public SyncLogic AddPlayerSession(PlayerSession session)
        {
            mContext.PlayerSessionMgr.AddSession(session);
            return this;
        }


        public SyncLogic BindLogicObject2RenderObject<L, R>()
            where L : LogicObject
            where R : RenderObject
        {
            mContext.ObjectAdapter.BindLogicObject2RenderObject<L, R>();
            return this;
        }

        public SyncLogic RecordBattleLogEnabled(bool enabled)
        {
            mContext.RecordBattleLogEnabled(enabled);
            return this;
        }

        public T CreateLogicObjectByType<T>() where T : LogicObject, new()
        {
            T retObj = Context.LogicObjectMgr.CreateLogicObjectByType<T>();
            return retObj;
        }

        /// <summary>
        /// Returns false if the PostTick of any tick in this call failed, for example on a turn
        /// frame with no turn data. Because &amp;= does not short-circuit, every catch-up tick
        /// still runs after a failure. Example: with LagTurnCount 3 and CatchupSpeed 2, one call
        /// runs one normal tick, two catch-up ticks, then one render frame.
        /// </summary>
        public bool TickUpdate(float deltaTime)
        {
            switch (Mode)
            {
                case GameMode.Default:
                    // 检查: 未开始 && 需要启动
                    mContext.CheckTickStart();
                    break;
                case GameMode.Playback:
                    // Do nothing here
                    break;
                case GameMode.StandAlone:
                    // 强制开始:
                    mContext.ForceStart();
                    // StandAlone simulates input on every render tick here, and again inside
                    // handlePlayerInput on turn frames.
                    mContext.PlayerSessionMgr.SimulatorInputAsStandAlone();
                    break;
                default:
                    break;
            }
            // 判断是否进行逻辑帧跳转
            bool bReturn = true;
            if (mContext.IsSycning)
            {
                bReturn &= processTick(deltaTime);

                if (mContext.IsNeedCatchup)
                {
                    for (int i = 0; i < mContext.CatchupSpeed; i++)
                    {
                        bReturn &= processCatchupTick();
                    }
                }
            }
            // Render Tick
            processRenderFrame(deltaTime);
            return bReturn;
        }

        /// <summary>
        /// Moves the context to Prepared only if its checks pass (bindings, sessions, a self
        /// session); otherwise it logs an error and the state is unchanged.
        /// </summary>
        public void SealToPrepare()
        {
            mContext.Prepared();
        }

        /// <summary>
        /// Ending runs the context's battle-over handling and then resets all of its state back to
        /// None.
        /// </summary>
        public void Stop()
        {
            mContext.End();
        }
        #endregion


        #region Private Methods

        private void processLogicFrame()
        {

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "processLogicFrame");
            // 逻辑刷新之前的准备
            mContext.LogicObjectMgr.preTickLogicFrame();
            // 刷新Logic层逻辑对象
            mContext.LogicObjectMgr.TickLogicFrame();

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "processLogicFrame");
        }

        /// <summary>
        /// processTick calls this on every tick, including ticks with no logic frame; catch-up
        /// ticks do not call it.
        /// </summary>
        public void TickLogicRenderBindings()
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "TickLogicRenderBindings");

            Context.TickLogicRenderBindings();

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "TickLogicRenderBindings");
        }

        private void processRenderFrame(float delta)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "processRenderFrame");

            mContext.RenderObjectMgr.TickFrame(delta);

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "processRenderFrame");
        }

        private bool processTick(float deltaTime)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "processTick");

            mContext.PreTick(deltaTime);

            if (mContext.IsTickStatePassed)
            {
                // 刷新Turn相关的所有逻辑
                // Note: 针对翻页帧(FTF:Flip Turn Frame)要对本逻辑进行判断：如果翻页帧上没有数据，则使用缓存数据
                if (mContext.IsTurnFrame)
                {
                    processTurnFrame();
                }
            }

            // The tick state is checked again because processTurnFrame can mark it failed. A turn
            // frame with no turn data therefore runs no logic frame, and PostTick returns false.
            if (mContext.IsTickStatePassed)
            {
                // 逻辑刷新
                if (mContext.IsLogicFrame)
                {
                    processLogicFrame();
                }
            }

            TickLogicRenderBindings();

            bool bSuccess = mContext.PostTick();

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "processTick");
            return bSuccess;
        }

        /// <summary>
        /// Same steps as processTick, except that PreTick is told to force a logic frame regardless
        /// of elapsed time, and no logic-render binding sync or profiling runs.
        /// </summary>
        private bool processCatchupTick()
        {
            mContext.PreTick(0, true);

            if (mContext.IsTickStatePassed)
            {
                // 刷新Turn相关的所有逻辑
                // Note: 针对翻页帧(FTF:Flip Turn Frame)要对本逻辑进行判断：如果翻页帧上没有数据，则使用缓存数据
                if (mContext.IsTurnFrame)
                {
                    processTurnFrame();
                }
            }

            if (mContext.IsTickStatePassed)
            {
                // 逻辑刷新
                if (mContext.IsLogicFrame)
                {
                    processLogicFrame();
                }
            }

            return mContext.PostTick();
        }


        /// <summary>
        /// Hashes are taken before processTurnFrame calls ApplyTurnData, so the object hash
        /// describes the state before this turn's data is applied. The returned object comes from
        /// the data cache's CreateOrReuse.
        /// </summary>
        private TurnVarifyData calculateCurrentVarifyData()
        {

            TurnVarifyData varifyData = mContext.DataCache.CreateOrReuse<TurnVarifyData>();

            varifyData.TurnID = mContext.CurTurnData.TurnID;
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "GetContentHashCode");
            varifyData.TurnDataHash = mContext.CurTurnData.GetContentHashCode();
            varifyData.SyncObjctHash = mContext.LogicObjectMgr.GetContentHash();

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "GetContentHashCode");
            return varifyData;
        }



        /// <summary>
        /// 处理玩家输入
        /// </summary>
        private void handlePlayerInput()
        {
            // Runs inside processTurnFrame, so it happens once per turn frame that has turn data.
            switch (Mode)
            {
                case GameMode.Default:
                    // 检查是否有操作帧，发送
                    {
                        SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "SendUserInput");

                        mContext.PlayerSessionMgr.SendUserInput();

                        SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "SendUserInput");
                    }

                    // 发送帧同步校验消息
                    {


                        SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "SendSyncVarifyData");
                        // Debug only: when both toggles are on, logs each role's properties for
                        // this turn.
                        if (DebugToggles.CheckSyncFail && DebugToggles.SyncVarifyLocalDebug)
                        {
                            Action<LogicRole> roleInfo = delegate (LogicRole role) {
                                SCLogger.Log("turn:{0},Role[{1}]:{2}", mContext.TurnFrameID, role.Session.ID, role.AbilitySystem.Properties.Dump());
                            };
                            Context.LogicObjectMgr.Foreach(roleInfo);
                        }
                        SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "SendSyncVarifyData");


                        TurnVarifyData varifyData = null;
                        
                        // When verification is off, varifyData stays null and the battle log
                        // records the turn without it.
                        if (Context.SendSyncVarifyData)
                        {
                            varifyData = calculateCurrentVarifyData();
                            // Stored locally as well as sent. PostTick later removes the entry of
                            // the turn before the current one.
                            mContext.TurnDataVarifer.AddData(varifyData);

                            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "QueryHashDetails");
                            if (DebugToggles.SendSyncVarifyDetails)
                            {
                                mContext.Sender.SendSyncVarifyData(varifyData, mContext, mContext.LogicObjectMgr.QueryHashDetails());
                            }
                            else
                            {
                                mContext.Sender.SendSyncVarifyData(varifyData, mContext, null);
                            }


                            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "QueryHashDetails");
                        }

                        if (mContext.BattleLogEnable)
                        {
                            mContext.BattleRecorder.Record(mContext.CurTurnData, varifyData);
                        }
                    }
                    break;
                case GameMode.StandAlone:
                    {
                        // No network traffic here: input is simulated, and verification data is
                        // only computed for the battle log, never stored or sent.
                        mContext.PlayerSessionMgr.SimulatorInputAsStandAlone();

                        TurnVarifyData varifyData = null;

                        if (Context.SendSyncVarifyData)
                        {
                            varifyData = calculateCurrentVarifyData();
                        }

                        if (mContext.BattleLogEnable)
                        {
                            mContext.BattleRecorder.Record(mContext.CurTurnData, varifyData);
                        }

                    }
                    break;
                case GameMode.Playback:
                    // Each turn frame pulls one recorded turn from the replayer, then compares
                    // freshly computed hashes with the entry held under the current TurnFrameID.
                    if (mContext.IsReplaying && null != mContext.BattleReplayer)
                    {
                        mContext.BattleReplayer.FetchOneTurn();

                        TurnVarifyData curDataOfPlaying = calculateCurrentVarifyData();

                        TurnVarifyData curDataRecorded = Context.TurnDataVarifer.GetDataByID(Context.TurnFrameID);

                        Context.BattleReplayer.varifyCurrentScene(curDataOfPlaying, curDataRecorded);
                    }
                    break;
                default:
                    break;
            }
        }



        private void processTurnFrame()
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "processTurnFrame");

            // 单机状态切换为多人状态 || 多人游戏中网络同步失败导致的状态切换 => 逻辑中断
            if (null == mContext.CurTurnData)
            {
                // With no turn data for this turn frame, the tick is marked failed and everything
                // below is skipped. processTick's second state check then keeps the logic frame
                // from running.
                mContext.SetFailedWithReason();
                return;
            }
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "OnHandlePlayerSession");
            if (OnHandlePlayerSession != null)
            {
                foreach (var mapping in mContext.PlayerSessionMgr)
                {
                    OnHandlePlayerSession(mapping.Value);
                }
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "OnHandlePlayerSession");

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "handlePlayerInput");
           

            handlePlayerInput();
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "handlePlayerInput");
            // 同步SyncTurnData 本回合的数据内容

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Sync, "ApplyTurnData");
            // Applied last, after sessions and input have been handled and the verification hashes
            // taken.
            mContext.LogicObjectMgr.ApplyTurnData(mContext.CurTurnData);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "ApplyTurnData");


            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Sync, "processTurnFrame");
        }

        #endregion

        #region Private Fields

        private SyncLogicContext mContext;

        #endregion
    }
}
