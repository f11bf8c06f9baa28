/*
 * Runs one client battle: it connects to a battle room, moves a state machine from joining through
 * loading, the camera intro, the countdown, play, the end and the result, and tears everything
 * down on unload. Room messages and per-frame ticks assign the State property, and each change
 * runs OnBattleStateChanged, which creates views, registers modules and starts timers for the new
 * stage. OnLoaded must run before BeginMatch, because BeginMatch uses the room agent that OnLoaded
 * creates. PrepareBattleRoom loads the scene asynchronously and creates players only in its
 * callback. Robots take over input for players whose controlling user lost connection.
 */
using selritor.sync.controllers.game;
using com.selritor.moba.entitys;
using DG.Tweening;
using System;
using System.Collections.Generic;
using Assets.Target.App.Game.Systems.Net;
using Target.App.Game.Views;
using Assets.Target.Common.Tools;
using UnityEngine;
using UT_Data;
using UT_Modules;
using Assets.Target.App.Game.Battle;
using Assets.Target.App.Game.Battle.Actors;
using Assets.Target.App.Game.Modules;
using Assets.Target.App.Game.Systems.Battle.Controllers;
using Assets.Target.App.Game.Systems.GameLobby;
using Assets.Target.App.Game.Systems.Session;
using Assets.Target.App.Game.Utils;
using Assets.Target.Common.Controllers.Joystick;
using Assets.Target.Common.Controllers;

using SC;
using DALRITRO.App;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Trackers;
using DALRITRO.Sync;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using DALRITRO.View;
using PrefabLightmap;

using com.selritor.moba.data;
using selritor.sync.controllers.game.actors.role;
using System.Xml.Serialization;

public class BattleSystem : BaseSystem
{
    /// <summary>
    /// Compared with the model argument in BeginMatch: a model of 10 or more turns on the
    /// direct-join path, for example model 10 does and model 5 does not.
    /// </summary>
    private const int C_DEBUG_NUMBER_OF_PLAYER = 10;
    /// <summary>
    /// When true, the loading and start stages are advanced locally instead of by s2c_startLoading
    /// and s2c_BattleStart. Joined moves to StartLoadRoom after more than one second with at least
    /// one user, and the prepare controller's done callback moves to ShowSceneAnim.
    /// </summary>
    private bool m_DebugDirectryJoin = false;
    /// <summary>
    /// Set by OnLoaded and OnUnloaded. QuitBattle reads it so that Dismiss is called only while the
    /// system is still loaded.
    /// </summary>
    private bool m_isUnloaded = false;

    /// <summary>
    /// The usual forward path is None, Joined, StartLoadRoom, RoomReady, ShowSceneAnim, Prepared,
    /// BattleStarted, BattleOvered, BattleResult. Init only opens the lobby when it is entered.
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
        BattleResult
    }

    private BattleEndCountdownWindow m_BattleEndCountdownView;
    private BattleStartCountDownWindow m_BattleStartCountdownView;
    private HurtStateWindow m_HurtStateView;
    private DeathViewWindow m_DeathView;
    private BattleMapWindow m_BattleMapView;
    private SyncLogicHudView m_SyncLogicHudView;
    private BattlePrepareController m_BattlePrepareController;
    private string mSceneName;
    /// <summary>
    /// Battle length in seconds. The placeholder 1000 is replaced by the s2c_BattleStart duration,
    /// which arrives in milliseconds: 180000 becomes 180.
    /// </summary>
    private float m_battleTimeLimit = 1000f;
    /// <summary>
    /// Set on entering BattleStarted from the same clock that OnBattleTicked later reads:
    /// realtimeSinceStartup, or SyncLogic logic time when UserFrameSync is on. Mixing the two
    /// clocks would give a meaningless remaining time.
    /// </summary>
    private float m_battleStartTime = 0f;
    /// <summary>
    /// Recorded on entering Joined. The Joined tick measures matching time from it for the
    /// one-second wait on the direct-join path.
    /// </summary>
    private float m_matchBeginTime = 0f;

    /// <summary>
    /// Battle time of the last analytics send. It is reset to 0 when s2c_BattleStart arrives.
    /// </summary>
    private float mLastTrackTime = 0f;
    /// <summary>
    /// Minimum seconds of battle time between two sends in trackBattleTick.
    /// </summary>
    private readonly int TRACK_DURATION = 10;

    private int m_delayMinLimit = 250;

    /// <summary>
    /// Set on entering BattleStarted or when another user loses connection, and cleared on
    /// BattleOvered and unload. The session handler reads it to feed robot input into sessions.
    /// </summary>
    private RobotControllerModule mRobotControllerModule = null;

    /// <summary>
    /// Called on every Joined tick with the current user count and the expected count, Model * 2.
    /// It is cleared on unload.
    /// </summary>
    public Action<int, int> onMatchUserCountChange { get; set; }

    private BattleState m_battleState = BattleState.None;

    public BattleRoomAgent m_BattleRoomAgent { get; private set; }

    /// <summary>
    /// Formats the message first, then wraps it in a cyan color tag through SCLogger.
    /// </summary>
    protected void Log(string format, params object[] para)
    {
        SCLogger.Log("<color=#00FFFF>BattleControllerModule:{0}</color>", string.Format(format, para));
    }

    public BattleSystem(SystemManager systemMgr)
        : base(systemMgr)
    {
    }

    public DALRITRO.Sync.Controllers.SyncLogic SyncLogic { get; private set; }

    /// <summary>
    /// Builds the sync logic, using the debug variant when SyncLogicDebugEnabled is set, and the
    /// room agent, then hooks every handler. The mode is fixed to Default, so the frame-sync check
    /// below depends only on UserFrameSync.
    /// </summary>
    protected override void OnLoaded()
    {
        m_isUnloaded = false;

        DALRITRO.Sync.Controllers.SyncLogic.GameMode mode = DALRITRO.Sync.Controllers.SyncLogic.GameMode.Default;
        if (DebugToggles.SyncLogicDebugEnabled)
        {
            SyncLogic = new SyncLogicDebugable(mode);
        }
        else
        {
            SyncLogic = new DALRITRO.Sync.Controllers.SyncLogic(mode);
        }
        // Lets this class choose each player session's input source, see
        // onSyncLogicnHandlePlayerSession.
        SyncLogic.OnHandlePlayerSession += onSyncLogicnHandlePlayerSession;

        BattleLogicHelper.BattleInit(SyncLogic);
        m_BattleRoomAgent = new BattleRoomAgent();
        m_BattleRoomAgent.OnConnected += OnAgentConnected;
        m_BattleRoomAgent.OnDisconnected += OnAgentDisconnected;

        m_BattleRoomAgent.OnMMOUserLostConnection += OnMMOUserLostConnection;

        m_BattleRoomAgent.addMessageHandler<c2c_BattleLoaded>(onReceive_c2c_BattleLoaded);
        m_BattleRoomAgent.addMessageHandler<s2c_BattleStart>(onReceive_s2c_BattleStart);
        m_BattleRoomAgent.addMessageHandler<s2c_startLoading>(onReceive_s2c_startLoading);
        m_BattleRoomAgent.addMessageHandler<s2c_BattleOver>(onReceive_s2c_BattleOver);
        m_BattleRoomAgent.addMessageHandler<Resp_BattleReport>(onReceive_Resp_BattleReport);
        m_BattleRoomAgent.addMessageHandler<s2c_BattleResult>(onReceive_s2c_BattleResult);
        m_BattleRoomAgent.addMessageHandler<s2c_error>(onReceive_s2c_error);

        // Turn and hash-error messages are routed into SyncLogic.Receiver only when frame sync is
        // on. Otherwise this class registers no handler for them.
        if (DebugToggles.UserFrameSync && mode == DALRITRO.Sync.Controllers.SyncLogic.GameMode.Default)
        {
            m_BattleRoomAgent.addMessageHandler<s2c_turn>(onReceieve_s2c_turn);
            m_BattleRoomAgent.addMessageHandler<s2c_hashError>(onReceieve_s2c_hashError);
        }
    }

    /// <summary>
    /// Chooses the input source for a session. The local player's session reads the shared joystick
    /// payload. A LocalRobot session reads its robot's payload when the robot module exists and
    /// that robot has a payload. A session with both flags ends up with the robot payload, because
    /// that check runs second.
    /// </summary>
    private void onSyncLogicnHandlePlayerSession(PlayerSession session)
    {
        if (session.HasFlag(PlayerSession.Flag.Self))
        {
            session.Input.Payload = GSGameJoystickInputPayload.Instance.Payload;
        }
        if (session.HasFlag(PlayerSession.Flag.LocalRobot) && mRobotControllerModule != null)
        {
            var robot = mRobotControllerModule.GetRobotByID(session.ID);
            if (robot != null && robot.InputPayload != null)
            {
                session.Input.Payload = robot.InputPayload;
            }
        }
    }

    /// <summary>
    /// Undoes OnLoaded and tears down the battle views, modules and scene. State is set to None
    /// while the agent still exists, because OnBattleStateChanged reads
    /// m_BattleRoomAgent.BattleToken for its tracker. The agent is nulled last.
    /// </summary>
    protected override void OnUnloaded()
    {
        m_isUnloaded = true;
        SyncLogic.OnHandlePlayerSession -= onSyncLogicnHandlePlayerSession;
        SyncLogic.Stop();
        State = BattleState.None;

        m_BattleRoomAgent.OnConnected -= OnAgentConnected;
        m_BattleRoomAgent.OnDisconnected -= OnAgentDisconnected;
        m_BattleRoomAgent.clearAllEntityHandlers();
        m_BattleRoomAgent.clearAllMessageHandlers();

        m_BattleRoomAgent.leave();

        // Removes any Animator left on the scene object with this name, so that a camera intro
        // controller does not remain after the battle.
        GameObject callback = DALRITRO.Basic.BundleResource.Agent.scenes.GetGameObject("相机");
        if (callback != null)
        {
            Animator animator = callback.GetComponent<Animator>();
            if (null != animator)
            {
                UnityEngine.Object.Destroy(animator);
            }
        }
        DALRITRO.App.Module.UnRegisterModule<RobotControllerModule>();
        mRobotControllerModule = null;

        DALRITRO.App.Module.UnRegisterModule<InGameUIModule>();
        DALRITRO.App.Module.UnRegisterModule<OverModule>();

        if (m_BattleMapView != null)
        {
            m_BattleMapView.Close();
        }
        if (m_DeathView != null)
        {
            m_DeathView.Close();
        }
        DALRITRO.App.Module.UnRegisterModule<PaintManagerModule>();
        if (m_HurtStateView != null)
        {
            m_HurtStateView.Close();
        }
        if(m_BattleStartCountdownView != null)
        {
            m_BattleStartCountdownView.Close();
        }
        if(m_BattlePrepareController != null)
        {
            m_BattlePrepareController.Release();
        }
        if(m_SyncLogicHudView != null)
        {
            m_SyncLogicHudView.Close();
        }
        SceneHelper.SetMainCameraEnable(false);
        SceneHelper.SetMainLightEnable(false);

        DALRITRO.App.Module.UnRegisterModule<InGameSyncModule>();

        // Destroys the scene whose name BeginMatch resolved from the map id.
        DALRITRO.Basic.BundleResource.Scene.Destroy(mSceneName);

        onMatchUserCountChange = null;

        // From here on, OnUpdate skips updating the agent.
        m_BattleRoomAgent = null;
    }

    /// <summary>
    /// Order per frame: the battle tick, which covers sync logic and the state machine, then
    /// network processing by the agent, then the prepare controller, then all registered modules.
    /// </summary>
    protected override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
        BattleTick(deltaTime);

        if (m_BattleRoomAgent != null)
        {
            m_BattleRoomAgent.update(deltaTime);
        }
        if(m_BattlePrepareController != null)
        {
            m_BattlePrepareController.Update(deltaTime);
        }
        DALRITRO.App.Module.Update(deltaTime);
    }

    /// <summary>
    /// Copies the match parameters into the battle session. It joins the room only when the agent
    /// is not already connected, and the later connection moves State to Joined through
    /// OnAgentConnected. The scene name is resolved from mapid in both cases.
    /// </summary>
    public void BeginMatch(long uid, string playerName, int profession,int roleDbId, int model, bool isTutorial, int pos, int mapid)
    {
        SessionSystem sessionSystem = Manager.Acquire<SessionSystem>();
        BattleSession session = sessionSystem.Battle;
        session.PlayerId = uid;
        session.PlayerName = playerName;
        session.Profession = profession;
        session.RoleDbId = roleDbId;
        session.Model = model;
        session.IsTutorial = isTutorial;
        session.Pos = pos;
        session.Mapid = mapid;

        if(!m_BattleRoomAgent.IsConnected)
        {
            NetSystem net = Manager.Acquire<NetSystem>();
            m_BattleRoomAgent.IninNetClient(net.SFS);

            m_BattleRoomAgent.join(session.Connection.Zone, session.Connection.Host, session.Connection.Port);

            // The setter fires only on a real change, so resetting to None lets the later Joined
            // assignment reach OnBattleStateChanged even if a previous match ended in Joined.
            State = BattleState.None;

            if (model >= C_DEBUG_NUMBER_OF_PLAYER)
            {
                m_DebugDirectryJoin = true;
            }   
        }

        DRoom room = DRoom.GetRoom(mapid);
        mSceneName = room.sceneName;
    }

    /// <summary>
    /// Runs the battle and state tick. With InGameExitEnabled, Escape opens a confirmation window,
    /// and only the Positive button quits back to the lobby.
    /// </summary>
    public void BattleTick(float delta)
    {
        OnBattleTicked(delta);

        if (DebugToggles.InGameExitEnabled)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                AlertWindow win = this.CreateView<AlertWindow>();
                win.SetButtonText(AlertWindow.AlertButton.Positive, "Yes");
                win.SetButtonText(AlertWindow.AlertButton.Nagetive, "Cancel");
                Action<AlertWindow.AlertButton> callback = (AlertWindow.AlertButton button) =>
                {
                    if (button == AlertWindow.AlertButton.Positive)
                    {
                        QuitBattle(true);
                    }
                };
                win.ShowAlert("Do you really want to leave?", callback);
            }
        }
    }

    /// <summary>
    /// Leaves the room and stops the sync logic before dismissing. Dismiss is skipped once the
    /// system has been unloaded, and the lobby is shown when backToRoleSelect is true.
    /// </summary>
    public void QuitBattle(bool backToRoleSelect)
    {
        m_BattleRoomAgent.leave();
        SyncLogic.Stop();
        if (!m_isUnloaded)
        {
            Dismiss();
        }
        if (backToRoleSelect)
        {
            Manager.Acquire<GameLobbySystem>().ShowLobby();
        }
    }

    void OnAgentConnected()
    {
        State = BattleState.Joined;
    }

    /// <summary>
    /// True only in BattleResult. A disconnect during BattleOvered, while the result is still
    /// awaited, still shows the alert.
    /// </summary>
    bool IsBattleOver()
    {
        if (State == BattleState.BattleResult)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tracks the disconnect. It returns silently once the result has arrived. Otherwise it shows
    /// an alert whose Positive button quits to the lobby.
    /// </summary>
    void OnAgentDisconnected()
    {
        CriticalEvent.Begin(CriticalEventType.BattleState, "OnAgentDisconnected");
        GMTracker.Create(GMTracker.CategoryType.Session).AppendSegment("network.disconnect").Send();
        if (IsBattleOver())
        {
            CriticalEvent.Trace(CriticalEventType.BattleState, "OnAgentDisconnected.battleover");
            return;
        }
        AlertWindow win = this.CreateView<AlertWindow>();
        win.SetButtonText(AlertWindow.AlertButton.Positive, "Quit Now");
        Action<AlertWindow.AlertButton> callback = (AlertWindow.AlertButton button) =>
        {
            if (button == AlertWindow.AlertButton.Positive)
            {
                QuitBattle(true);
            }
        };
        win.ShowAlert("Network Disconnected. The battle has ended.", callback);
        CriticalEvent.End(CriticalEventType.BattleState, "OnAgentDisconnected");
    }

    /// <summary>
    /// Sorts users by id and takes the first user with parent id 0, which is the lowest-id
    /// top-level user. It continues only when that user is this client, so only that client takes
    /// over. Every user whose parent was the lost user is then reparented to that id, flagged
    /// LocalRobot and handed to the robot module. Example: users 1 (parent 0, mine), 2 (parent 0)
    /// and 3 (parent 2); when user 2 is lost, user 3 gets parent 1 and session 3 becomes a local
    /// robot.
    /// </summary>
    public void OnMMOUserLostConnection(int userId)
    {
        int myId = 0;

        List<MMO_User> users = m_BattleRoomAgent.GetAllUsers();
        // Ascending order by id: a negative difference puts the left user first.
        Comparison<MMO_User> comparison = (MMO_User left, MMO_User right) =>
        {
            return left.getId() - right.getId();
        };
        users.Sort(comparison);

        foreach (MMO_User user in users)
        {
            if (user.getParentid() == 0)
            {
                myId = user.getId();
                if (!user.IsMine)
                {
                    return;
                }
                break;
            }
        }

        mRobotControllerModule = DALRITRO.App.Module.RegisterModule<RobotControllerModule>();
        foreach (MMO_User user in users)
        {
            if (user.getParentid() == userId)
            {
                user.setParentid(myId);
                // Sessions are looked up by the user id cast to a byte.
                PlayerSession session = SyncLogic.SessionMgr.GetSessionByID((byte)user.getId());
                if (session != null)
                {
                    session.AddFlag(PlayerSession.Flag.LocalRobot);
                    mRobotControllerModule.addPlayer(session);
                }
            }
        }
    }

    /// <summary>
    /// Marks the sender as prepared on the prepare screen. It does nothing once the controller is
    /// released on entering ShowSceneAnim.
    /// </summary>
    void onReceive_c2c_BattleLoaded(SFSMessage msg)
    {
        c2c_BattleLoaded resp = msg as c2c_BattleLoaded;
        if(m_BattlePrepareController != null)
        {
            m_BattlePrepareController.SetPlayerPrepared(resp.getPlayerid());
        }
    }

    /// <summary>
    /// Converts the duration from milliseconds to seconds and restarts tick tracking. On the
    /// direct-join path the state is left alone, because that path advances itself.
    /// </summary>
    void onReceive_s2c_BattleStart(SFSMessage msg)
    {
        s2c_BattleStart resp = msg as s2c_BattleStart;
        m_battleTimeLimit = resp.getDuration() * 0.001f;
        mLastTrackTime = 0.0f;

        if (!m_DebugDirectryJoin)
        {
            State = BattleState.ShowSceneAnim;
        }
    }

    /// <summary>
    /// Starts loading the room unless the direct-join path already drives that transition from the
    /// Joined tick.
    /// </summary>
    void onReceive_s2c_startLoading(SFSMessage msg)
    {
        s2c_startLoading resp = msg as s2c_startLoading;
        if (!m_DebugDirectryJoin)
        {
            State = BattleState.StartLoadRoom;
        }
        Log("onReceive_s2c_startLoading");
    }

    /// <summary>
    /// Ends play. The BattleOvered handler builds the over screen and releases input.
    /// </summary>
    void onReceive_s2c_BattleOver(SFSMessage msg)
    {
        State = BattleState.BattleOvered;
    }

    void onReceive_Resp_BattleReport(SFSMessage msg)
    {

    }

    /// <summary>
    /// Moves to the final stage. Entering BattleResult stops the sync logic and makes later
    /// disconnects silent.
    /// </summary>
    void onReceive_s2c_BattleResult(SFSMessage msg)
    {
        AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(8)battleresult").Send();

        s2c_BattleResult res = msg as s2c_BattleResult;
        State = BattleState.BattleResult;
    }
    /// <summary>
    /// Any button on this alert quits to the lobby, because the callback ignores which button was
    /// pressed. Setting BattleResult stops the sync logic and suppresses the disconnect alert.
    /// </summary>
    void onReceive_s2c_error(SFSMessage msg)
    {
        s2c_error data = msg as s2c_error;
        AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet)
                .AddMeta("state", "(-8)battlefailed")
                .AddMeta("error", "data.getErrorCode()")
                .Send();
        AlertWindow win = this.CreateView<AlertWindow>();
        Action<AlertWindow.AlertButton> callback = (AlertWindow.AlertButton button) =>
        {
            QuitBattle(true);
        };
        win.SetButtonText(AlertWindow.AlertButton.Positive, "OK");
        win.ShowAlert("Unexpected server error occurred.", callback);
        State = BattleState.BattleResult;
    }

    /// <summary>
    /// The as cast yields null for a message of another type, and such a message is dropped instead
    /// of reaching the receiver.
    /// </summary>
    void onReceieve_s2c_turn(SFSMessage msg)
    {
        s2c_turn resp = msg as s2c_turn;
        if(resp == null)
        {
            return;
        }
        SyncLogic.Receiver.Receive_s2c_turn(resp);
    }

    void onReceieve_s2c_hashError(SFSMessage msg)
    {
        s2c_hashError resp = msg as s2c_hashError;
        if(resp == null)
        {
            return;
        }
        SyncLogic.Receiver.Receive_s2c_hashError(resp);
    }

    /// <summary>
    /// Ticks the sync logic and post-game sync, then computes the remaining time from the clock
    /// that matches m_battleStartTime and advances the per-state logic. Example: limit 180 and
    /// start time 50 with the current time at 229.4 give a battle time of 179.4, a remaining time
    /// of 0.6, and a floor of 0, which ends the battle.
    /// </summary>
    protected void OnBattleTicked(float delta)
    {
        float clientTimeInSecond = Time.realtimeSinceStartup;
        float battleTime = clientTimeInSecond - m_battleStartTime;
        float remainTime = m_battleTimeLimit - battleTime;
        int remainSecond = (int)Math.Floor(remainTime);

        SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "SyncLogic.Tick");
        SyncLogic.TickUpdate(delta);
        SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "SyncLogic.Tick");

        SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "PostGameSync.Tick");
        // Post-game sync is told whether play is running. The HUD view exists only after
        // PrepareBattleRoom and is refreshed only during BattleStarted.
        BattleLogicHelper.TickPostGameSync(SyncLogic, State == BattleState.BattleStarted);
        if (State == BattleState.BattleStarted)
        {
            m_SyncLogicHudView.Refresh(SyncLogic);
        }
        SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "PostGameSync.Tick");

        // Frame sync measures battle time in logic time, the same clock m_battleStartTime was
        // taken from when UserFrameSync is on.
        clientTimeInSecond = DebugToggles.UserFrameSync ? (float)SyncLogic.LogicTimeAsFloat : Time.realtimeSinceStartup;
        battleTime = clientTimeInSecond - m_battleStartTime;
        remainTime = m_battleTimeLimit - battleTime;
        remainSecond = (int)Math.Floor(remainTime);

        switch (State)
        {
            // Reports matching progress each tick. On the direct-join path it starts loading once
            // at least one user is present and more than one second has passed since Joined.
            case BattleState.Joined:
                float matchingTime = clientTimeInSecond - m_matchBeginTime;
                int userCount = m_BattleRoomAgent.UserCount;
                if (onMatchUserCountChange != null)
                {
                    SessionSystem sessionSystem = Manager.Acquire<SessionSystem>();
                    onMatchUserCountChange(userCount, sessionSystem.Battle.Model * 2);
                }
                if (m_DebugDirectryJoin)
                {
                    if (userCount >= 1 && matchingTime > 1)
                    {
                        State = BattleState.StartLoadRoom;
                    }
                }
                break;
            // Waits until the agent knows this client's own user, which PrepareBattleRoom and
            // later stages read.
            case BattleState.StartLoadRoom:
                if (m_BattleRoomAgent.PlayerSelf != null)
                {
                    State = BattleState.RoomReady;
                }
                break;
            // Waits for the camera Animator to reach the state named done on layer 0, then removes
            // it and moves to Prepared. Without an Animator the state stays here.
            case BattleState.ShowSceneAnim:
                {
                    Animator sceenAnitator = Camera.main.gameObject.GetComponent<Animator>();
                    if (null != sceenAnitator)
                    {
                        if (sceenAnitator.GetCurrentAnimatorStateInfo(0).IsName("done"))
                        {
                            UnityEngine.Object.Destroy(sceenAnitator);
                            State = BattleState.Prepared;
                        }
                    }
                }
                break;
            // Pushes the whole remaining seconds to the UI and countdown, and sends periodic
            // analytics. Once the floored value reaches 0 or below, for example 0.6 becomes 0 and
            // -0.2 becomes -1, the battle ends.
            case BattleState.BattleStarted:
                {
                    InGameUIModule uiModule = DALRITRO.App.Module.FindModule<InGameUIModule>();
                    if (uiModule != null)
                    {
                        uiModule.SetRemainTime(remainSecond);
                    }
                    if (m_BattleEndCountdownView != null)
                    {
                        m_BattleEndCountdownView.SetRemainTime(remainSecond);
                    }

                    trackBattleTick(battleTime);
                    if (remainSecond <= 0)
                    {
                        State = BattleState.BattleOvered;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Sends at most once per TRACK_DURATION seconds of battle time, and each send sits in its own
    /// try so that one failing does not stop the other or the timestamp update. Example: with the
    /// last send at 0, a battle time of 10.3 sends time 11, rounded up, and the next send waits
    /// until 20.3.
    /// </summary>
    void trackBattleTick(float battleTime)
    {
        float duration = battleTime - mLastTrackTime;
        if (duration >= TRACK_DURATION)
        {
            try
            {
                AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleTick)
                    .AddMeta("time", Mathf.CeilToInt(battleTime).ToString())
                    .AddMeta("lag", m_BattleRoomAgent.Statistic.DelayStatistic.Current.ToString())
                    .Send();
            }
            catch (Exception) { }

            try
            {
                // Without a local role, the three data segments are sent as empty strings. The
                // property segment joins integer Score, Health, Mana and Power with dots, for
                // example 120.80.40.3.
                LogicRole self = LogicRole.Self;
                string kdData = string.Empty;
                string opData = string.Empty;
                string propertyData = string.Empty;
                if (self != null)
                {
                    kdData = self.Statistician.KDShortDump();
                    opData = self.Statistician.OperationShortDump();
                    propertyData = string.Format("{0}.{1}.{2}.{3}",
                        (int)self.AbilitySystem.Properties[PropertyKey.Score].Value,
                        (int)self.AbilitySystem.Properties[PropertyKey.Health].Value,
                        (int)self.AbilitySystem.Properties[PropertyKey.Mana].Value,
                        (int)self.AbilitySystem.Properties[PropertyKey.Power].Value);
                }

                GMTracker.Create(GMTracker.CategoryType.Battle)
                    .AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_GAMEPLAY_TICK)
                    .AppendSegment(Mathf.CeilToInt(battleTime).ToString())
                    .AppendSegment(AppBase.FPS.ToString())
                    .AppendSegment(m_BattleRoomAgent.Statistic.DelayStatistic.Current.ToString())
                    .AppendSegment(SyncLogic.LagTurnCount.ToString())
                    .AppendSegment(kdData)
                    .AppendSegment(opData)
                    .AppendSegment(propertyData)
                    .Send();
            }
            catch (Exception) { }

            mLastTrackTime = battleTime;
        }
    }

    /// <summary>
    /// Needs InGameUIModule registered and the map view created, which PrepareBattleRoom does
    /// before Prepared calls this. Showing also re-enables the score and state strings, while
    /// hiding only hides the main window and the map.
    /// </summary>
    void SetBattleWindowsVisible(bool visible)
    {
        if (visible)
        {
            InGameUIModule inGameUI = DALRITRO.App.Module.FindModule<InGameUIModule>();
            inGameUI.mainWindow.Show();
            inGameUI.SetScoreStringVisible(true);
            inGameUI.SetStateStringVisible(true);

            m_BattleMapView.Show();
        }
        else
        {
            InGameUIModule inGameUI = DALRITRO.App.Module.FindModule<InGameUIModule>();  
            inGameUI.mainWindow.Hide(); 
                           
            m_BattleMapView.Hide();
        }
    }

    /// <summary>
    /// Runs on entering RoomReady. It closes the lobby, creates the in-game views, hidden until
    /// Prepared, registers modules and opens the prepare screen, then loads the scene
    /// asynchronously. The callback uses m_BattleMapView and paintMode, so both are created before
    /// the load starts.
    /// </summary>
    protected void PrepareBattleRoom()
    {
        GameLobbySystem gameLobbySys = Manager.Acquire<GameLobbySystem>();
        gameLobbySys.Dismiss();
        DALRITRO.App.Module.UnRegisterModule<FirstBattleModule>();
        
        m_SyncLogicHudView = this.CreateView<SyncLogicHudView>();

        DALRITRO.App.Module.RegisterModule<InGameUIModule>();

        m_BattleEndCountdownView = UIView.Create<BattleEndCountdownWindow>();

        // Controls stay disabled until BattleStarted enables them.
        InGameSyncModule syncModule = DALRITRO.App.Module.RegisterModule<InGameSyncModule>(true);
        if(syncModule != null)
        {
            syncModule.SetControlPanelEnable(false);
        }
        m_DeathView = this.CreateView<DeathViewWindow>();
        m_DeathView.Hide();
        m_HurtStateView = this.CreateView<HurtStateWindow>();
      
        m_BattleStartCountdownView = this.CreateView<BattleStartCountDownWindow>();
        m_BattleStartCountdownView.Hide();    
    

        m_BattleMapView = this.CreateView<BattleMapWindow>();
        m_BattleMapView.Hide();

        PaintManagerModule paintMode = DALRITRO.App.Module.RegisterModule<PaintManagerModule>();
        BattlePrepareView view = this.CreateView<BattlePrepareView>();
        // The done callback changes state only on the direct-join path. Otherwise ShowSceneAnim
        // comes from s2c_BattleStart.
        m_BattlePrepareController = new BattlePrepareController(view, m_BattleRoomAgent);
        if(m_BattlePrepareController != null)
        {
            Action done = () =>
            {
                if (m_DebugDirectryJoin)
                {
                    State = BattleState.ShowSceneAnim;
                }
            };
            m_BattlePrepareController.ShowAndWaiting(done, m_BattleRoomAgent.GetAllUsers(), m_BattleRoomAgent.PlayerSelf, m_DebugDirectryJoin);
        }

        // Joysticks stay closed until BattleStarted attaches controllers and reopens them.
        Assets.Target.Common.Controllers.Joystick.Joystick.CloseAll();

        DALRITRO.Basic.BundleResource.Scene.CreateAsync(mSceneName, (scene, args) => 
        {
            // In the callback, the scene is placed at the origin, its lightmaps and skybox are
            // loaded, and paint and map are initialised against the sync logic before players
            // exist.
            scene.MoveTo(0, 0);

            PrefabLightmapData prefabLightmap = scene.gameObject.GetComponentInChildren<PrefabLightmapData>();
            if (prefabLightmap != null)
            {
                string error = prefabLightmap.Load();
                if (!string.IsNullOrEmpty(error))
                {
                    SCLogger.LogError(error);
                }
            }
            else
            {
                SCLogger.LogError("script PrefabLightmapData is lost");
            }

            LoadSkyBox skybox = scene.gameObject.GetComponentInChildren<LoadSkyBox>();
            if (skybox != null)
            {
                skybox.Load();
            }

            paintMode.Init();
            m_BattleMapView.Init(SyncLogic);

            if (m_BattleRoomAgent.PlayerSelf != null)
            {
                // Reports this client's load to the server with its own user id.
                NetworkHelper.SFS_RequestBattleLoaded(m_BattleRoomAgent.PlayerSelf.getId());
            }
            else
            {
                SCLogger.LogError("my MMO_User is lost");
            }
            Log("Scene loaded");

            // Players are created last, once the scene and map are ready.
            createPlayers();


        });
    }

    /// <summary>
    /// Gives the sync logic the battle token, sorts users by ascending id so that players are
    /// created in the same order, and creates one player per user. A user is marked as a selection
    /// when its parent id equals this client's user id. Sessions are applied and the logic is
    /// sealed only after every player exists. Example: own id 1 with users 1 (parent 0), 2 (parent
    /// 0) and 3 (parent 1) gives false, false and true.
    /// </summary>
    private void createPlayers()
    {
        string token = m_BattleRoomAgent.BattleToken;
        SyncLogic.SetBattleToken(token);
        List<MMO_User> userList = m_BattleRoomAgent.GetAllUsers();
        Comparison<MMO_User> comparison = (MMO_User left, MMO_User right) =>
        {
            return left.getId() - right.getId();
        };
        userList.Sort(comparison);

        MMO_User user = userList.Find((MMO_User currentUser) =>
        {
            return currentUser.IsMine;
        });

        foreach (MMO_User selectser in userList)
        {
            bool isSelection = false;
            if (user != null)
            {
                isSelection = selectser.getParentid() == user.getId();
            }
            ActorFactory.Instance.CreatePlayer(SyncLogic, selectser, isSelection);
        }

        BattleLogicHelper.ApplySession(SyncLogic);

        if (DebugToggles.sendBattleLogFile)
        {
            SyncLogic.RecordBattleLogEnabled(true);
        }

        SyncLogic.SealToPrepare();
    }

    /// <summary>
    /// Called by the State setter only when the value changes, after the field already holds
    /// newState. It logs and tracks the change, then runs the entry actions for the new stage.
    /// </summary>
    protected void OnBattleStateChanged(BattleState oldState, BattleState newState)
    {
        Log("state change=> old state:{0}   new state:{1}", oldState.ToString(), newState.ToString());
        GMTracker.Create(GMTracker.CategoryType.Battle)
        .AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_STATE)
        .AppendSegment(m_BattleRoomAgent.BattleToken)
        .AppendSegment(newState.ToString())
        .Send();

        CriticalEvent.Begin(CriticalEventType.BattleState, string.Format("StateChanged[{0} -> {1}]", oldState, newState));
        switch (newState)
        {
            case BattleState.Init:
                Manager.Acquire<GameLobbySystem>().ShowLobby();      
                break;
            case BattleState.Joined:
                // Starts the matching clock and lets room messages through to their handlers.
                m_matchBeginTime = Time.realtimeSinceStartup;
                m_BattleRoomAgent.BlockMessageEvent = false;
                break;
            // Match complete: the camera and light are enabled before the battle room and scene
            // are built.
            case BattleState.RoomReady:
                AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(3)matchdone").Send();
                SceneHelper.SetMainCameraEnable(true);
                SceneHelper.SetMainLightEnable(true);
                PrepareBattleRoom();

                BgmPlayer.Instance.Stop();           
                BgmPlayer.Instance.Play("battle_bgm");
                break;
            // Releases the prepare screen, lets entity events through, and gives the main camera
            // an Animator with the faction's intro controller. The ShowSceneAnim tick waits for
            // that animation's done state.
            case BattleState.ShowSceneAnim:
                AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(4)battlebegin").Send();
                if (m_BattlePrepareController != null)
                {
                    m_BattlePrepareController.Release();
                    m_BattlePrepareController = null;
                }
                m_BattleRoomAgent.BlockEntityEvent = false;
                if (null != Camera.main.gameObject)
                {
                    Animator anicom = Camera.main.gameObject.GetComponent<Animator>();
                    if (null == anicom)
                    {
                        anicom = Camera.main.gameObject.AddComponent<Animator>();
                    }
                    // Blue uses TravelCamerNorthAC, and every other faction uses
                    // TravelCamerSouthAC.
                    string aniName = m_BattleRoomAgent.PlayerSelf.getFaction() != Faction.Blue ? "TravelCamerSouthAC" : "TravelCamerNorthAC";

                    anicom.runtimeAnimatorController = AssetLoader.LoadAsset<RuntimeAnimatorController>(ManifestType.scene, "scenecommon/res.assetbundle", aniName);

                }
                break;
            // Resets the camera field of view after the intro, shows the battle windows and runs a
            // 2.9 second countdown whose callback starts the battle.
            case BattleState.Prepared:
                
                AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(5)battleprepared").Send();
                Camera.main.fieldOfView = 60f;

                m_BattleStartCountdownView.CountdownStart(2.9f, ()=>
                 {
                     State = BattleState.BattleStarted;
                 });

                SetBattleWindowsVisible(true);              
                break;
            // Takes the start time from the clock that OnBattleTicked reads. It enables controls,
            // attaches move and fire controllers to the joysticks named JMove and JFire when they
            // exist, opens the joysticks, and hands all players to a fresh robot module.
            case BattleState.BattleStarted:
                {
                    AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(6)battlestart").Send();
                    m_battleStartTime = Time.realtimeSinceStartup;

                    if (DebugToggles.UserFrameSync)
                    {
                        m_battleStartTime = (float)SyncLogic.LogicTimeAsFloat;
                    }

                    InGameSyncModule syncModule = DALRITRO.App.Module.FindModule<InGameSyncModule>();
                    if(syncModule != null)
                    {
                        syncModule.SetControlPanelEnable(true);
                    }
                    Assets.Target.Common.Controllers.Joystick.Joystick moveCtrl = Assets.Target.Common.Controllers.Joystick.Joystick.Find("JMove");
                    if(moveCtrl != null)
                    {
                        moveCtrl.Attach<MoveController>();
                    }

                    Assets.Target.Common.Controllers.Joystick.Joystick fireCtrl = Assets.Target.Common.Controllers.Joystick.Joystick.Find("JFire");
                    if (fireCtrl != null)
                    {
                        fireCtrl.Attach<FireController>();
                    }
                    Assets.Target.Common.Controllers.Joystick.Joystick.OpenAll();

                    mRobotControllerModule = DALRITRO.App.Module.RegisterModule<RobotControllerModule>();
                    mRobotControllerModule.InitWithPlayers(SyncLogic);
                    break;
                }
            // Shows the over screen, closes the in-game views, computes the result, then releases
            // robots, controls and joysticks so that no further input reaches the sync logic.
            case BattleState.BattleOvered:
                {
                    AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(7)battleover").Send();
                    BattleOverView battleOverBoardView = this.CreateView<BattleOverView>();

                    if(m_SyncLogicHudView != null)
                    {
                        m_SyncLogicHudView.Close();
                    }
                    DALRITRO.App.Module.UnRegisterModule<InGameUIModule>();
                    if (m_BattleEndCountdownView != null)
                    {
                        m_BattleEndCountdownView.Close();
                    }
                    if (m_BattleMapView != null)
                    {
                        m_BattleMapView.Close();
                    }
                    // the paint result goes to the room as OverModule reports it (RequestHelper sends through this agent here)
                    DALRITRO.App.Module.RegisterModule<OverModule>().CalculateBattleResult(null);
                    m_BattleRoomAgent.IgnoreRequest = true;

                    DALRITRO.App.Module.UnRegisterModule<RobotControllerModule>();
                    mRobotControllerModule = null;

                    InGameSyncModule syncModule = DALRITRO.App.Module.FindModule<InGameSyncModule>();
                    if (syncModule != null)
                    {
                        syncModule.SetControlPanelEnable(false);
                    }                 
                    Assets.Target.Common.Controllers.Joystick.Joystick.CloseAll();
                    DALRITRO.App.Module.UnRegisterModule<InGameSyncModule>();
                }
                break;
            // Stops the sync logic. The agent is left for QuitBattle or unload.
            case BattleState.BattleResult:
                SyncLogic.Stop();
                break;
        }
        CriticalEvent.End(CriticalEventType.BattleState, string.Format("OnBattleStateChanged[{0} -> {1}]", oldState, newState));
    }

    /// <summary>
    /// The setter ignores a value that equals the current state and stores the new value before
    /// calling the handler, so the handler and anything it calls read the new state.
    /// </summary>
    protected BattleState State
    {
        get { return m_battleState; }
        set
        {
            if(m_battleState != value)
            {
                BattleState old = m_battleState;
                m_battleState = value;
                OnBattleStateChanged(old, m_battleState);
            }
        }
    }

    /// <summary>
    /// True only during BattleStarted. It turns false as soon as the battle ends or a result or
    /// error arrives.
    /// </summary>
    public bool IsInBattle
    {
        get
        {
            return m_battleState == BattleState.BattleStarted;
        }
    }
}
