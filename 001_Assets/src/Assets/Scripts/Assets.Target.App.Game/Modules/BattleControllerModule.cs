/*
 * Runs one battle session on the client as a state machine. Loading the module creates the
 * SyncLogic and subscribes to room-agent connection events and server messages. BeginMatch fills
 * in the session and joins the room, and every change to State goes through OnBattleStateChanged.
 * Network handlers and the per-frame BattleTick move State from Joined through room loading, the
 * camera fly-in, the start countdown and the timed battle, and on to the over and result states.
 * Each state entry registers or unregisters the modules it needs and creates or closes windows
 * kept in fields; OnUnload tears all of it down and destroys the battle scene, while SyncLogic is
 * ticked every frame whatever the state.
 */
using Target.App.Game.Views;
using System;
using System.Collections.Generic;
using UnityEngine;
using DALRITRO.App;
using DALRITRO.Basic;
using UT_Data;
using DALRITRO.Network;
using DALRITRO.View;
using DALRITRO.Sync;
using DALRITRO.Sync.Controllers;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Data;
using com.selritor.moba.data;
using com.selritor.moba.entitys;
using UT_Modules;
using Assets.Target.App.Game.Battle;
using Assets.Target.Common.Controllers.Joystick;
using Assets.Target.App.Game.Battle.Actors;
using Assets.Target.App.Game.Utils;
using DALRITRO.Basic.BundleResource;
using Assets.Target.Common.Controllers;
using Assets.Target.Common.Tools;
using DALRITRO.Basic.Trackers;
using DG.Tweening;
using selritor.sync.controllers;
using DALRITRO.AbilitySystem;
using selritor.sync.module;
using selritor.sync.controllers.game.actors.role;
using selritor.sync.controllers.game;
using Joystick = Assets.Target.Common.Controllers.Joystick.Joystick;

namespace Assets.Target.App.Game.Modules
{
    public class BattleControllerModule : Module
    {
        #region Define

        /// <summary>
        /// In a normal battle the states are entered in declaration order, except Init, which no
        /// code in this class assigns. A server error jumps straight to BattleResult.
        /// </summary>
        protected enum BattleState
        {
            None,
            Init,
            Joined,
            StartLoadRoom,
            RoomReady,
            ShowSceneAnim,
            Prepared,
            BattleStarted,
            BattleOvered,
            BattleResult,
        }

        #endregion Define

       #region Field
        /// <summary>
        /// The end-countdown window is closed only on BattleOvered. The map window is closed on
        /// BattleOvered and again in OnUnload, and the death, hurt and start-countdown windows only
        /// in OnUnload.
        /// </summary>
        private BattleEndCountdownWindow m_BattleEndCountdownView;
        private BattleStartCountDownWindow m_BattleStartCountdownView;
        private HurtStateWindow m_HurtStateView;
        private DeathViewWindow m_DeathView;
        private BattleMapWindow m_BattleMapView;

        /// <summary>
        /// Start of the timed battle, in real seconds, or in SyncLogic logic time when
        /// UserFrameSync is on. It stays 0 until BattleStarted is entered.
        /// </summary>
        private float m_battleStartTime = 0f;
        /// <summary>
        /// Battle length in seconds. The 1000 default is replaced when s2c_BattleStart arrives, by
        /// the server duration in milliseconds times 0.001.
        /// </summary>
        private float m_battleTimeLimit = 1000f;
        /// <summary>
        /// Time at which Joined was entered; the debug direct-join wait in OnBattleTicked measures
        /// from it.
        /// </summary>
        private float m_matchBeginTime = 0f;
        private BattleState m_battleState = BattleState.None;

        /// <summary>
        /// A Config.Model value at or above this switches BeginMatch into debug direct join.
        /// </summary>
        private const int C_DEBUG_NUMBER_OF_PLAYER = 10;
        /// <summary>
        /// When set, s2c_startLoading and s2c_BattleStart no longer move State. Instead the Joined
        /// tick and the prepare window's callback advance it.
        /// </summary>
        private bool m_DebugDirectryJoin = false;

        private int m_delayMinLimit = 250;
        private bool m_isUnloaded;
        private string mSceneName = null;
        /// <summary>
        /// Seconds of battle time between tracking reports in trackBattleTick.
        /// </summary>
        private readonly int TRACK_DURATION = 10;
        /// <summary>
        /// Battle time of the last tracking report; reset to 0 on each s2c_BattleStart.
        /// </summary>
        private float mLastTrackTime = 0;
        /// <summary>
        /// Set when robots are registered, at BattleStarted or on a lost connection, and cleared
        /// when the robot module is unregistered. onSyncLogicnHandlePlayerSession reads it to feed
        /// robot input.
        /// </summary>
        private RobotControllerModule mRobotControllerModule = null;
        #endregion Field

        #region ctor&dtor
        public BattleControllerModule()
        {
        }
        #endregion

        #region method

        /// <summary>
        /// Formats the message first, then wraps it in a colored tag carrying the module name.
        /// </summary>
        protected void Log(string format, params object[] para)
        {
            SCLogger.Log("<color=#00FFFF>BattleControllerModule:{0}</color>", string.Format(format, para));
        }

        /// <summary>
        /// Must run before BeginMatch and any tick, because SyncLogic is created here and every
        /// later method dereferences it. Both SyncLogic variants run in Default mode; the
        /// debuggable one is used only when its toggle is on.
        /// </summary>
        protected override void OnLoad()
        {
            this.m_isUnloaded = false;
            SyncLogic.GameMode syncLogicMode = SyncLogic.GameMode.Default;
            if(DebugToggles.SyncLogicDebugEnabled)
                this.SyncLogic = new SyncLogicDebugable(syncLogicMode);
            else
                this.SyncLogic = new SyncLogic(syncLogicMode);
            // This hook is detached again in OnUnload, together with the connection events below.
            this.SyncLogic.OnHandlePlayerSession += onSyncLogicnHandlePlayerSession;
            BattleLogicHelper.BattleInit(SyncLogic);

            // OnUnload removes these three subscriptions and clears every message handler, so each
            // load and unload pair leaves the singleton agent without this module's callbacks.
            BattleRoomAgent.singleton.OnConnected += OnAgentConnected;
            BattleRoomAgent.singleton.OnDisconnected += OnAgentDisconnected;
            BattleRoomAgent.singleton.OnMMOUserLostConnection += OnMMOUserLostConnection;

            BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.c2c_BattleLoaded>(onReceive_c2c_BattleLoaded);
            BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.s2c_BattleStart>(onReceive_s2c_BattleStart);
            BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.s2c_startLoading>(onReceive_s2c_startLoading);
            BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.s2c_BattleOver>(onReceive_s2c_BattleOver);
            BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.Resp_BattleReport>(onReceive_Resp_BattleReport);
            BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.s2c_BattleResult>(onReceive_s2c_BattleResult);
            BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.s2c_error>(onReceive_s2c_error);

            // Turn and hash-error messages reach SyncLogic only when frame sync is on. Because the
            // mode here is always Default, the second check holds whenever the toggle does.
            if(DebugToggles.UserFrameSync && syncLogicMode == SyncLogic.GameMode.Default)
            {
                BattleRoomAgent.singleton.addMessageHandler<com.selritor.moba.entitys.s2c_turn>(onReceieve_s2c_turn);
                BattleRoomAgent.singleton.addMessageHandler<s2c_hashError>(onReceieve_s2c_hashError);
            }
        }

        /// <summary>
        /// Chooses a session's input source. The local player's session reads the joystick payload.
        /// A session flagged LocalRobot switches to its robot's payload only while the robot module
        /// exists and has a robot with a payload for that ID; otherwise its payload stays as it
        /// was.
        /// </summary>
        void onSyncLogicnHandlePlayerSession(PlayerSession session)
        {
            if (session.HasFlag(PlayerSession.Flag.Self))
            {
                session.Input.Payload = GSGameJoystickInputPayload.Instance.Payload;
            }
            if(session.HasFlag(PlayerSession.Flag.LocalRobot) && mRobotControllerModule != null)
            {
                var robot = mRobotControllerModule.GetRobotByID(session.ID);
                if(robot != null && robot.InputPayload != null)
                {
                    session.Input.Payload = robot.InputPayload;
                }
            }
        }

        /// <summary>
        /// Runs when the module is unregistered, including from QuitBattle. Setting the flag first
        /// lets QuitBattle skip a second unregistration. The State reset to None still calls
        /// OnBattleStateChanged, which only sends a tracking record, because None has no case
        /// there.
        /// </summary>
        protected override void OnUnload()
        {
            this.m_isUnloaded = true;
            this.SyncLogic.OnHandlePlayerSession -= onSyncLogicnHandlePlayerSession;
            this.SyncLogic.Stop();
            State = BattleState.None;
            
            BattleRoomAgent.singleton.OnConnected -= OnAgentConnected;
            BattleRoomAgent.singleton.OnDisconnected -= OnAgentDisconnected;
            BattleRoomAgent.singleton.OnMMOUserLostConnection -= OnMMOUserLostConnection;
            BattleRoomAgent.singleton.clearAllEntityHandlers();
            BattleRoomAgent.singleton.clearAllMessageHandlers();
            BattleRoomAgent.singleton.leave();
            // Destroys any Animator still on the object found under this name. The ShowSceneAnim
            // tick otherwise destroys the fly-in animator itself once it reaches its done state.
            var camera = Agent.scenes.GetGameObject ("相机");
            if (camera != null) {
                var animator = camera.GetComponent<Animator> ();
                if (null != animator) {
                    UnityEngine.GameObject.Destroy (animator);
                }
            }
            // The robot module reference is dropped as well, so the session hook stops routing
            // robot input.
            Module.UnRegisterModule<RobotControllerModule>();
            mRobotControllerModule = null;

            // Modules and windows are released whatever state the battle reached. The
            // null-conditional closes cover windows PrepareBattleRoom never created when the
            // battle ended before RoomReady.
            Module.UnRegisterModule<OverModule>();
            Module.UnRegisterModule<InGameUIModule>();
            var view = MatchWindow.Instance;
            if (view != null) {
                view.Close ();
            }
            m_BattleMapView?.Close ();
            m_DeathView?.Close ();
            Module.UnRegisterModule<PaintManagerModule>();
            m_HurtStateView?.Close ();
            m_BattleStartCountdownView?.Close ();
            Module.UnRegisterModule<BatllePrepareModule>();
            Module.UnRegisterModule<TutorialModule>();
            Module.UnRegisterModule<SyncLogicHudModule>();

            // The main camera and light, enabled on RoomReady, are turned off before the scene
            // named in BeginMatch is destroyed.
            SceneHelper.SetMainCameraEnable(false);
            SceneHelper.SetMainLightEnable(false);
            Module.UnRegisterModule<InGameSyncModule>();

            Scene.Destroy (mSceneName);
        }

        protected override void OnUpdate(float deltaTime)
        {
            this.BattleTick(deltaTime);
        }

        /// <summary>
        /// Stores player identity and room configuration on the singleton agent, then joins only if
        /// the agent is not connected yet. An already connected agent keeps its current State and
        /// debug flag. Model sets the capacity shown while matching (Model * 2 users) and, at 10 or
        /// more, turns on debug direct join. The scene name is read from the room entry for mapid
        /// on every call.
        /// </summary>
        public void BeginMatch(long uid, string playerName, int profession, int roleDbId, int model ,bool isTutorial, int pos, int mapid)
        {
            BattleRoomAgent.singleton.Session.PlayerId = uid;
            BattleRoomAgent.singleton.Session.PlayerName = playerName;
            BattleRoomAgent.singleton.Session.Profession = profession;
            BattleRoomAgent.singleton.Session.RoleDbId = roleDbId;
            BattleRoomAgent.singleton.Config.Model = model;
            BattleRoomAgent.singleton.Config.IsTutorial = isTutorial;
            BattleRoomAgent.singleton.Config.Pos = pos;
            BattleRoomAgent.singleton.Config.Mapid = mapid;

            if (!BattleRoomAgent.singleton.IsConnected)
            {
                BattleRoomAgent.singleton.join ();

                // State goes back to None here; OnAgentConnected sets Joined.
                this.State = BattleState.None;
                if (model >= C_DEBUG_NUMBER_OF_PLAYER)
                {
                    m_DebugDirectryJoin = true;
                }
            }

            var roomInfo = DRoom.GetRoom (BattleRoomAgent.singleton.Config.Mapid);
            mSceneName = roomInfo.sceneName;
        }

        /// <summary>
        /// Per-frame entry from OnUpdate. It first advances sync and the state machine. When the
        /// in-game exit toggle is on, Escape opens a confirm dialog whose Yes button quits to the
        /// lobby.
        /// </summary>
        public void BattleTick(float delta)
        {
            this.OnBattleTicked (delta);
            if (DebugToggles.InGameExitEnabled && Input.GetKeyDown(KeyCode.Escape))
            {
                var alert = UIView.Create<AlertWindow>();
                alert.SetButtonText(AlertWindow.AlertButton.Positive, "Yes");
                alert.SetButtonText(AlertWindow.AlertButton.Nagetive, "Cancel");
                System.Action<AlertWindow.AlertButton> callback = (AlertWindow.AlertButton button) => {
                    if (button == AlertWindow.AlertButton.Positive)
                    {
                        this.QuitBattle(true);
                    }
                };
                alert.ShowAlert("Do you really want to leave?", callback);
            }
        }

        /// <summary>
        /// Leaves the room and stops SyncLogic at once, then unregisters this module (which runs
        /// OnUnload) unless it has already unloaded. OnUnload also leaves and stops, so on a loaded
        /// module these calls run twice. With backToRoleSelect, the lobby module is registered
        /// afterwards.
        /// </summary>
        public void QuitBattle(bool backToRoleSelect = false)
        {
            BattleRoomAgent.singleton.leave();
            this.SyncLogic.Stop();
            if (!this.m_isUnloaded)
            {
                Module.UnRegisterModule<BattleControllerModule>();//this line triggered Module.OnUnload after this function returned
            }

            if (backToRoleSelect)
            {
                Module.RegisterModule<GameLobbyModule>(true);
            }
        }

        private void OnAgentConnected()
        {
            State = BattleState.Joined;
        }

        /// <summary>
        /// True only once BattleResult is reached; BattleOvered alone does not count.
        /// </summary>
        bool IsBattleOver()
        {
            return State == BattleState.BattleResult;
        }

        /// <summary>
        /// Records the disconnect. Unless the battle has reached BattleResult, it then shows an
        /// alert whose Quit Now button quits to the lobby.
        /// </summary>
        private void OnAgentDisconnected()
        {
            CriticalEvent.Begin(CriticalEventType.BattleState, "OnAgentDisconnected");
            GMTracker.Create(GMTracker.CategoryType.Session).AppendSegment("network.disconnect").Send();
            if (IsBattleOver())
            {
                CriticalEvent.Trace(CriticalEventType.BattleState,"OnAgentDisconnected.battleover");
                return;  //战斗结束时退出会触发这里
            }
            var alert = UIView.Create<AlertWindow>();
            alert.SetButtonText(AlertWindow.AlertButton.Positive, "Quit Now");
            System.Action<AlertWindow.AlertButton> callback = (AlertWindow.AlertButton button) => {
                if (button == AlertWindow.AlertButton.Positive)
                {
                    this.QuitBattle(true);
                }
            };
            alert.ShowAlert("Network Disconnected. The battle has ended.", callback);
            CriticalEvent.End(CriticalEventType.BattleState, "OnAgentDisconnected");
        }

        /// <summary>
        /// Takes over the players of a user who lost connection. Users are sorted by ascending id,
        /// and the first with parent id 0 becomes the new parent. If that user is not this
        /// client's, the method returns. Otherwise the robot module is registered, and each user
        /// whose parent id equals userId is reparented to that user. Its session, if SyncLogic has
        /// one, is flagged LocalRobot and handed to the robot module.
        /// </summary>
        public void OnMMOUserLostConnection(int userId)
        {
            int myRobotParentId = 0;
            var allUsers = BattleRoomAgent.singleton.GetAllUsers();
            System.Comparison<com.selritor.moba.entitys.MMO_User> comparsion = (left, right) => { return left.getId() - right.getId(); };
            allUsers.Sort(comparsion);
            // 第一个皇后
            foreach (var user in allUsers)
            {
                if (user.getParentid() == 0)
                {
                    myRobotParentId = user.getId();
                    if (!user.IsMine)
                        return;
                    break;
                }
            }
            mRobotControllerModule = Module.RegisterModule<RobotControllerModule>();  //需转成机器人操作
            foreach (var user in allUsers)
            {
                if (user.getParentid() == userId)
                {
                    user.setParentid(myRobotParentId);
                    // The id is cast to byte, so ids above 255 wrap; for example, 257 looks up
                    // session 1.
                    var session = SyncLogic.SessionMgr.GetSessionByID((byte)user.getId());
                    if (session != null)
                    {
                        session.AddFlag(PlayerSession.Flag.LocalRobot);
                        mRobotControllerModule.addPlayer(session);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the sending player as loaded in the prepare window, if that module is registered.
        /// </summary>
        private void onReceive_c2c_BattleLoaded(SFSMessage msg)
        {
            var data = msg as c2c_BattleLoaded;
            var prepModule = Module.FindModule<BatllePrepareModule>();
            if(prepModule != null)
                prepModule.SetPlayerPrepared(data.getPlayerid());

        }

        /// <summary>
        /// Sets the battle length, for example 180000 ms gives 180 s, and resets the tracking
        /// clock. Outside debug direct join, it starts the camera fly-in by entering ShowSceneAnim.
        /// </summary>
        private void onReceive_s2c_BattleStart(SFSMessage msg)
        {
            var data = msg as com.selritor.moba.entitys.s2c_BattleStart;
            m_battleTimeLimit = data.getDuration()*0.001f;
            mLastTrackTime = 0;
            if (!m_DebugDirectryJoin)
            {
                State = BattleState.ShowSceneAnim;
            }
        }

        /// <summary>
        /// Outside debug direct join this starts room loading. The StartLoadRoom tick then waits
        /// for PlayerSelf before entering RoomReady.
        /// </summary>
        private void onReceive_s2c_startLoading(SFSMessage msg)
        {
            var data = msg as com.selritor.moba.entitys.s2c_startLoading;
            //数据准备好，可以开始战斗了
            if (!m_DebugDirectryJoin)
            {
                State = BattleState.StartLoadRoom;
            }
            Log ("onReceive_s2c_startLoading");
        }

        /// <summary>
        /// The local timer in the BattleStarted tick can reach BattleOvered first; in that case the
        /// setter makes this assignment a no-op.
        /// </summary>
        private void onReceive_s2c_BattleOver(SFSMessage msg)
        {
            State = BattleState.BattleOvered;
        }

        private void onReceive_Resp_BattleReport(SFSMessage msg)
        {
        }

        /// <summary>
        /// Passes the red and blue scores and the result to OverModule if it is present, then
        /// enters BattleResult. That stops SyncLogic and makes later disconnects silent.
        /// </summary>
        private void onReceive_s2c_BattleResult(SFSMessage msg)
        {
            AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                .AddMeta("state", "(8)battleresult")
                .Send();
            var data = msg as s2c_BattleResult;

            var overModule = Module.FindModule<OverModule> ();
            if (overModule != null) {
                overModule.SetBattleResult (data.getRed (), data.getBlue (), data.getResult ());
            }
            State = BattleState.BattleResult;
        }

        /// <summary>
        /// Whatever the error, it shows an alert whose callback quits to the lobby on any button.
        /// It also jumps straight to BattleResult, skipping the BattleOvered teardown, which is
        /// left to OnUnload.
        /// </summary>
        private void onReceive_s2c_error(SFSMessage msg)
        {
            var data = msg as s2c_error;
            AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                .AddMeta("state", "(-8)battlefailed")
                .AddMeta("error","data.getErrorCode()")
                .Send();
            var alert = UIView.Create<AlertWindow>();
            System.Action<AlertWindow.AlertButton> callback = (AlertWindow.AlertButton button) => {
                this.QuitBattle(true);
            };
            alert.SetButtonText(AlertWindow.AlertButton.Positive, "OK")
                .ShowAlert("Unexpected server error occurred.", callback);
            State = BattleState.BattleResult;
        }

        /// <summary>
        /// Forwards the server turn to SyncLogic's receiver; a message of another type is dropped.
        /// </summary>
        private void onReceieve_s2c_turn(SFSMessage msg)
        {
            s2c_turn data = msg as s2c_turn;
            if (data == null)
                return;
            this.SyncLogic.Receiver.Receive_s2c_turn(data);
        }

        private void onReceieve_s2c_hashError(SFSMessage msg)
        {
            s2c_hashError data = msg as s2c_hashError;
            if (data == null)
                return;
            this.SyncLogic.Receiver.Receive_s2c_hashError(data);
        }

        /// <summary>
        /// Runs every frame in every state. The times are computed before SyncLogic.TickUpdate and
        /// again after it, because under frame sync the battle clock is SyncLogic's logic time,
        /// which the tick advances. Only the second values are used. Example: a 180 s limit with
        /// 30.4 s passed leaves 149.6, floored to 149.
        /// </summary>
        protected void OnBattleTicked(float delta)
        {
            float battleTime = Time.realtimeSinceStartup;
            float battleTimePassed = battleTime - this.m_battleStartTime;
            float battleRemainTime = this.m_battleTimeLimit - battleTimePassed;
            int battleRemainTimeInt = (int)System.Math.Floor(battleRemainTime);
            SmartProfiler.Instance.BeginSample (SmartProfiler.Category.Battle, "SyncLogic.Tick");
            this.SyncLogic.TickUpdate(delta);
            SmartProfiler.Instance.EndSample (SmartProfiler.Category.Battle, "SyncLogic.Tick");
            SmartProfiler.Instance.BeginSample (SmartProfiler.Category.Battle, "PostGameSync.Tick");
            BattleLogicHelper.TickPostGameSync (this.SyncLogic, this.State == BattleState.BattleStarted);
            SmartProfiler.Instance.EndSample (SmartProfiler.Category.Battle, "PostGameSync.Tick");
            battleTime = DebugToggles.UserFrameSync ? (float)SyncLogic.LogicTimeAsFloat : Time.realtimeSinceStartup;
            battleTimePassed = battleTime - this.m_battleStartTime;
            battleRemainTime = this.m_battleTimeLimit - battleTimePassed;
            battleRemainTimeInt = (int)System.Math.Floor(battleRemainTime);
            switch (State)
            {
                case BattleState.Joined:
                    // Only debug direct join uses this wait. It advances once at least one user
                    // has joined and more than 1 s has passed since Joined.
                    float timePassed = battleTime - this.m_matchBeginTime;
                    int joinedUserCount = BattleRoomAgent.singleton.UserCount;
                    if (MatchWindow.Instance != null)
                    {
                        // The capacity shown is two sides of Model players each; for example,
                        // Model 5 shows a count out of 10.
                        MatchWindow.Instance.SetUserCount (joinedUserCount, BattleRoomAgent.singleton.Config.Model * 2);
                    }
                    if (m_DebugDirectryJoin && joinedUserCount>=1 && timePassed>1.0f)
                    {
                        State = BattleState.StartLoadRoom;
                    }
                    break;
                case BattleState.StartLoadRoom:
                    // Polled each frame until the agent knows the local user, because
                    // PrepareBattleRoom passes PlayerSelf to the prepare window and to the loaded
                    // report.
                    if (BattleRoomAgent.singleton.PlayerSelf != null)
                    {
                        this.State = BattleState.RoomReady;
                    }
                    break;
                case BattleState.ShowSceneAnim:
                    // Waits until the fly-in animator on the main camera plays its state named
                    // done. It then removes the animator and moves to Prepared. If the camera has
                    // no animator, this state never advances.
                    var animator = Camera.main.gameObject.GetComponent<Animator> ();
                    if (null != animator) {
                        if (animator.GetCurrentAnimatorStateInfo (0).IsName ("done")) {
                            UnityEngine.Object.Destroy (animator);
                            State = BattleState.Prepared;
                        }
                    }
                    break;
                // Pushes the floored remaining seconds to the HUD and the end countdown and
                // reports tracking and tutorial progress. The battle ends locally once the floor
                // reaches 0, that is, when less than one second remains.
                case BattleState.BattleStarted:
                    InGameUIModule InGameUI = Module.FindModule<InGameUIModule>();
                    if (InGameUI != null)
                    {
                        InGameUI.SetRemainTime(battleRemainTimeInt);
                    }
                    if (m_BattleEndCountdownView != null)
                    {
                        m_BattleEndCountdownView.SetRemainTime(battleRemainTimeInt);
                    }
            
                    trackBattleTick(battleTimePassed);

                    TutorialModule Tutorial = Module.FindModule<TutorialModule>();
                    if (Tutorial != null)
                    {
                        Tutorial.TutorialBattleTickTrack(battleTimePassed);
                    }

                    if (battleRemainTimeInt <= 0)
                    {
                        this.State = BattleState.BattleOvered;
                    }
                break;
            }
        }

        /// <summary>
        /// Sends at most one pair of reports per TRACK_DURATION seconds of battle time. Example:
        /// last report at 0 and now 10.2, so both reports are sent with time 11 (the ceiling), and
        /// the next needs 20.2 or more, since the stored time is the tick time rather than a
        /// multiple of 10. Each report has its own try, so one failing does not stop the other or
        /// the timestamp update.
        /// </summary>
        private void trackBattleTick(float battleTime)
        {
            float diff = battleTime - mLastTrackTime;
            if (diff >= TRACK_DURATION)
            {
                try
                {
                    // track battle log
                    AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleTick)
                        .AddMeta("time", Mathf.CeilToInt(battleTime).ToString())
                        .AddMeta("lag", BattleRoomAgent.singleton.Statistic.DelayStatistic.Current.ToString())
                        .Send();
                } catch (Exception e)
                {
                    // do nothing !!!
                }

                try
                {
                    // Without a local role, the three statistic segments are sent as empty
                    // strings.
                    LogicRole role = LogicRole.Self;

                    string kdStatistic = string.Empty;
                    string operationStatistic = string.Empty;
                    string propertyStatistic = string.Empty;
                    if (role != null)
                    {
                        kdStatistic = role.Statistician.KDShortDump();
                        operationStatistic = role.Statistician.OperationShortDump();

                        // Score, health, mana and power, each truncated to int and joined with
                        // dots, for example 12.340.80.5.
                        propertyStatistic = string.Format("{0}.{1}.{2}.{3}"
                            , (int)role.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Score].Value
                            , (int)role.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Health].Value
                            , (int)role.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Mana].Value
                            , (int)role.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Power].Value);
                    }

                    GMTracker.Create(GMTracker.CategoryType.Battle)
                        .AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_GAMEPLAY_TICK)
                        .AppendSegment(Mathf.CeilToInt(battleTime).ToString())
                        .AppendSegment(AppBase.FPS.ToString())
                        .AppendSegment(BattleRoomAgent.singleton.Statistic.DelayStatistic.Current.ToString())
                        .AppendSegment(SyncLogic.LagTurnCount.ToString())
                        .AppendSegment(kdStatistic)
                        .AppendSegment(operationStatistic)
                        .AppendSegment(propertyStatistic)
                        .Send();
                }
                catch (Exception e)
                {
                    // do nothing !!!
                }

                mLastTrackTime = battleTime;
            }
        }

        /// <summary>
        /// Needs InGameUIModule registered and the map window created, both done in
        /// PrepareBattleRoom. Showing also turns on the score and state strings; hiding leaves them
        /// as they are.
        /// </summary>
        private void SetBattleWindowsVisible(bool visible)
        {
            if (visible)
            {
                InGameUIModule inGameUI = Module.FindModule<InGameUIModule>();
                inGameUI.mainWindow.Show();
                inGameUI.SetScoreStringVisible(true);
                inGameUI.SetStateStringVisible(true);
                m_BattleMapView.Show();
            }
            else
            {
                Module.FindModule<InGameUIModule>().mainWindow.Hide();
                m_BattleMapView.Hide();
            }
        }

        /// <summary>
        /// Runs on entering RoomReady. It releases the lobby and matching UI, registers the HUD and
        /// sync modules, creates the battle windows (hiding those not yet needed), shows the
        /// prepare window and loads the scene asynchronously. The prepare callback matters only for
        /// debug direct join, where it takes the place of s2c_BattleStart in moving to
        /// ShowSceneAnim.
        /// </summary>
        protected void PrepareBattleRoom()
        {
            Module.UnRegisterModule<GameLobbyModule>();
            var view = MatchWindow.Instance;
            if (view != null) {
                view.Close ();
            }
            Module.UnRegisterModule<FirstBattleModule> ();
            Module.RegisterModule<SyncLogicHudModule> (true);
            Module.RegisterModule<InGameUIModule>(false);
            m_BattleEndCountdownView = UIView.Create<BattleEndCountdownWindow>();

            var SyncModule = Module.RegisterModule<InGameSyncModule>(true);
            // The control panel stays off until BattleStarted turns it back on.
            SyncModule?.SetControlPanelEnable(false);

            m_DeathView = UIView.Create<DeathViewWindow>();
            m_DeathView.Hide();
            m_HurtStateView = UIView.Create<HurtStateWindow>();
            m_BattleStartCountdownView = UIView.Create<BattleStartCountDownWindow>();
            m_BattleStartCountdownView.Hide();
            m_BattleMapView = UIView.Create<BattleMapWindow>();
            m_BattleMapView.Hide();
            PaintManagerModule paintManagerModule = Module.RegisterModule<PaintManagerModule>();
            BatllePrepareModule prepModule = Module.RegisterModule<BatllePrepareModule>(true);
            prepModule?.ShowAndWaiting(() => {
                if (m_DebugDirectryJoin)
                {
                    State = BattleState.ShowSceneAnim;
                }
            }, BattleRoomAgent.singleton.GetAllUsers(), BattleRoomAgent.singleton.PlayerSelf, m_DebugDirectryJoin);

            // Joysticks stay closed through loading and the fly-in; BattleStarted opens them.
            Joystick.CloseAll();
            // On load, places the scene at the origin, restores lightmaps and the skybox,
            // initializes painting and the map with SyncLogic, reports this player as loaded, then
            // creates the players. A missing lightmap component or local user is logged, and the
            // remaining steps still run.
            Scene.CreateAsync(mSceneName, (scene, args) =>
            {
                scene.MoveTo(0, 0);
                var lightmap = scene.gameObject.GetComponentInChildren<PrefabLightmap.PrefabLightmapData>();
                if (lightmap != null)
                {
                    var errorText = lightmap.Load();
                    if (!string.IsNullOrEmpty(errorText))
                    {
                        SCLogger.LogError(errorText);
                    }
                }
                else
                {
                    SCLogger.LogError("script PrefabLightmapData is lost");
                }

                var loadSkyBox = scene.gameObject.GetComponentInChildren<LoadSkyBox>();
                loadSkyBox?.Load();

                paintManagerModule.Init();

                m_BattleMapView.Init(SyncLogic);

                if (BattleRoomAgent.singleton.PlayerSelf != null)
                {
                    RequestHelper.LoadedBattle(BattleRoomAgent.singleton.PlayerSelf.getId());
                }
                else
                {
                    SCLogger.LogError("my MMO_User is lost");
                }

                Log ("Scene loaded");
                this.createPlayers ();
            });
        }

        /// <summary>
        /// Creates one actor per room user in ascending id order. A user counts as self when its
        /// parent id equals the local user's id; with no local user, none does. The battle token
        /// and all players are set before the sessions are applied and SyncLogic is sealed for
        /// preparation.
        /// </summary>
        private void createPlayers()
        {
            string battleTorken = BattleRoomAgent.singleton.BattleToken;
            SyncLogic.SetBattleToken(battleTorken);
            List<com.selritor.moba.entitys.MMO_User> users = BattleRoomAgent.singleton.GetAllUsers();
            Comparison<com.selritor.moba.entitys.MMO_User> comparsion = (left, right) => { return left.getId() - right.getId(); };
            users.Sort(comparsion);
            var self = users.Find(user => user.IsMine);
            foreach (var user in users)
            {
                bool isSelf = false;
                if (self != null)
                {
                    isSelf = user.getParentid() == self.getId();
                }
                ActorFactory.Instance.CreatePlayer(this.SyncLogic, user, isSelf);
            }
            BattleLogicHelper.ApplySession(this.SyncLogic);
            if(DebugToggles.sendBattleLogFile)
                this.SyncLogic.RecordBattleLogEnabled(true);
            this.SyncLogic.SealToPrepare();
        }

        /// <summary>
        /// Called by the State setter only on a real change. Each transition is sent to the tracker
        /// with the battle token and wrapped in a critical event. The switch then runs setup or
        /// teardown for the state just entered; None and StartLoadRoom have no case and only get
        /// the tracking.
        /// </summary>
        protected void OnBattleStateChanged(BattleState oldState, BattleState newState)
        {
            GMTracker.Create(GMTracker.CategoryType.Battle)
                .AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_STATE)
                .AppendSegment(BattleRoomAgent.singleton.BattleToken)
                .AppendSegment(newState.ToString())
                .Send();
            CriticalEvent.Begin(CriticalEventType.BattleState, string.Format("StateChanged[{0} -> {1}]", oldState, newState));
            switch (newState)
            {
                //大厅状态（默认状态）
                case BattleState.Init:
                    Module.UnRegisterModule<OverModule> ();
                    Module.RegisterModule<GameLobbyModule>(true);
                    break;
                //进入匹配队列状态
                case BattleState.Joined:
                    m_matchBeginTime = Time.realtimeSinceStartup;
                    BattleRoomAgent.singleton.BlockMessageEvent = false;
                    break;
                //已经匹配到对手，开始战斗界面初始化
                case BattleState.RoomReady:
                    AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                        .AddMeta("state", "(3)matchdone")
                        .Send();
                    SceneHelper.SetMainCameraEnable(true);
                    SceneHelper.SetMainLightEnable(true);
                    PrepareBattleRoom();
                    BgmPlayer.Instance.Stop();
                    BgmPlayer.Instance.Play("battle_bgm");
                    break;
                //战斗界面加载完毕
                case BattleState.ShowSceneAnim:
                     AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                        .AddMeta("state", "(4)battlebegin")
                        .Send();
                    var prepModule = Module.FindModule<BatllePrepareModule>();
                    prepModule?.Hide();
                    // Entity events are unblocked only here, after the prepare window is hidden,
                    // as the fly-in begins.
                    BattleRoomAgent.singleton.BlockEntityEvent = false;

                    if(null != Camera.main.gameObject){
                        var animator = Camera.main.gameObject.GetComponent<Animator> ();
                        if (null == animator) {
                            animator = Camera.main.gameObject.AddComponent<Animator> ();
                        }
                        // Any faction other than Blue gets the south fly-in controller, and Blue
                        // gets the north one. PlayerSelf is known by now because StartLoadRoom
                        // waited for it.
                        string scenecamera = BattleRoomAgent.singleton.PlayerSelf.getFaction() != Faction.Blue ? "TravelCamerSouthAC" : "TravelCamerNorthAC";
                        animator.runtimeAnimatorController = AssetLoader.LoadAsset<RuntimeAnimatorController> (ManifestType.scene, "scenecommon/res.assetbundle", scenecamera);
                    }
                    break;
                //已经显示场景，将摄像机控制交给玩家
                case BattleState.Prepared:
                    AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                        .AddMeta("state", "(5)battleprepared")
                        .Send();
                    // Resets the field of view after the fly-in. A 2.9 s countdown then enters
                    // BattleStarted, and the battle windows are shown while it runs.
                    Camera.main.fieldOfView = 60f;

                    m_BattleStartCountdownView.CountdownStart(2.9f, () => { 
                        State = BattleState.BattleStarted; 
                    });
                    SetBattleWindowsVisible(true);
                break;
                //开始战斗
                case BattleState.BattleStarted:
                    AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                        .AddMeta("state", "(6)battlestart")
                        .Send();
                    // The start time uses the same clock as the second reading in OnBattleTicked:
                    // logic time under frame sync, real time otherwise.
                    m_battleStartTime = Time.realtimeSinceStartup;
                    if (DebugToggles.UserFrameSync)
                    {
                        m_battleStartTime = (float)SyncLogic.LogicTimeAsFloat;
                    }

                    InGameSyncModule InGameSync = Module.FindModule<InGameSyncModule>();
                    InGameSync?.SetControlPanelEnable(true);

                    Joystick MoveJoyStick = Joystick.Find("JMove");
                    MoveJoyStick?.Attach<MoveController>();
                    Joystick FireJoystick = Joystick.Find("JFire");
                    FireJoystick?.Attach<FireController>();

                    Joystick.OpenAll();

                    mRobotControllerModule = Module.RegisterModule<RobotControllerModule>();
                    mRobotControllerModule.InitWithPlayers(this.SyncLogic);
                    var Over = Module.RegisterModule<OverModule>();
                    Over?.Init(this.SyncLogic);
                    Over?.RecordRoleData();
                    break;
                //战斗结束
                case BattleState.BattleOvered:
                    {
                        // Tears down the live battle. It shows the result window and lets
                        // OverModule compute both sides' scores, removes the HUD, robots and sync
                        // input, closes the end countdown and map, makes the agent ignore requests
                        // and finishes the tutorial. FinishTutorial gets the scores only if the
                        // callback ran before CalculateBattleResult returned; otherwise both stay
                        // 0.
                        AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                            .AddMeta("state", "(7)battleover")
                            .Send();
                        OverModule over = Module.FindModule<OverModule>();
                        over?.ShowWindow();
                        float mySideResult = 0;
                        float otherSideResult = 0;
                        over?.CalculateBattleResult ((mySideScore, otherSideScore) =>
                        {
                            mySideResult = mySideScore;
                            otherSideResult = otherSideScore;
                        });
                        Module.UnRegisterModule<SyncLogicHudModule>();
                        Module.UnRegisterModule<InGameUIModule>();
                        
                        m_BattleEndCountdownView?.Close();
                        m_BattleMapView?.Close ();
                        BattleRoomAgent.singleton.IgnoreRequest = true;
                        
                        Module.UnRegisterModule<RobotControllerModule>();
                        mRobotControllerModule = null;

                        InGameSyncModule SyncModule = Module.FindModule<InGameSyncModule>();
                        SyncModule?.SetControlPanelEnable(false);
                        Joystick.CloseAll();
                        Module.UnRegisterModule<InGameSyncModule>();

                        TutorialModule module = Module.FindModule<TutorialModule>();
                        module?.FinishTutorial(mySideResult, otherSideResult);
                        Module.UnRegisterModule<TutorialModule>();
                    }
                    break;
                //战斗结算界面
                case BattleState.BattleResult:
                    // Only sync is stopped here; windows, modules and the scene remain until the
                    // module unloads.
                    this.SyncLogic.Stop();
                    break;
            }
            CriticalEvent.End(CriticalEventType.BattleState, string.Format("OnBattleStateChanged[{0} -> {1}]",oldState,newState));
        }
        #endregion method

        #region property
        /// <summary>
        /// Assigning the current value does nothing, so duplicate server messages and repeated
        /// ticks cause no repeated setup.
        /// </summary>
        protected BattleState State
        {
            get
            {
                return this.m_battleState;
            }
            set
            {
                if (this.m_battleState != value)
                {
                    var oldState = this.m_battleState;
                    this.m_battleState = value;
                    this.OnBattleStateChanged(oldState, this.m_battleState );
                }
            }
        }
        /// <summary>
        /// True only while State is BattleStarted, not during the countdown or after the battle
        /// ends.
        /// </summary>
        public bool IsInBattle
        {
            get
            {
                return this.m_battleState == BattleState.BattleStarted;
            }
        }
        /// <summary>
        /// Created anew in each OnLoad; stopped on BattleResult, in QuitBattle and in OnUnload.
        /// </summary>
        public SyncLogic SyncLogic { get; private set; }
        #endregion property
    }
}
