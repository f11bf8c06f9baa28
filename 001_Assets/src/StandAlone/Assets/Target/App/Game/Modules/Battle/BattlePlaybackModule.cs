/*
 * Plays back a recorded battle. PlaybackBattleByToken loads the log, creates players and moves
 * State to BattlePrepared. The State setter runs OnBattleStateChanged on each change, and that
 * handler drives the flow: preparing builds the HUD and loads the scene asynchronously; the scene
 * callback switches to BattleStarted; the countdown reaching zero switches to BattleOvered, which
 * stops logic, routes back to the lobby or loading flow, and unregisters this module. OnUpdate
 * runs BattleTick ReplaySpeed times per frame, and each tick advances the sync logic and then the
 * post-sync layer.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using DALRITRO.App;
using DALRITRO.Network;
using DALRITRO.Network.Http;
using DALRITRO.View;
using DALRITRO.Sync;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using DALRITRO.Basic;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Trackers;
using DALRITRO.Basic.Json;
using DALRITRO.Basic.BundleResource;
using Assets.Target.Common.Tools;
using Assets.Target.Common.Controllers.Joystick;
using Assets.Target.App.Game.Battle;
using Assets.Target.App.Game.Battle.Actors;
using Assets.Target.App.Game.Controllors;
using Target.App.Game.Views;
using Assets.Target.App.Game.Utils;
using UT_Modules;
using com.selritor.moba.entitys;
using Joystick = Assets.Target.Common.Controllers.Joystick.Joystick;

namespace Assets.Target.App.Game.Modules
{
	/**
	 * 战局回放
	 */
	public class BattlePlaybackModule : Module
	{
		/// <summary>
		/// Values are meant to follow one another in order; only the states handled in
		/// OnBattleStateChanged trigger work.
		/// </summary>
		protected enum BattlePlaybackState
		{
			None = 0,
			BattlePrepared = 1,
			BattleStarted = 2,
			BattleOvered = 3,
            BattleResult = 4
		}

		private BattleMapWindow m_BattleMapView;
        private string mSceneName;

		/// <summary>
		/// One playback-mode sync logic per module instance; it is ticked, prepared and stopped
		/// only through this module.
		/// </summary>
		private SyncLogicDebugable mSyncLogic = new SyncLogicDebugable(SyncLogic.GameMode.Playback);
		public SyncLogic SyncLogic { get { return mSyncLogic; } }
        public SyncLogicContext SyncLogicContext { get { return mSyncLogic.Context; } }

		/// <summary>
		/// In seconds; it is the countdown base for the wall-clock timer in OnBattleTicked.
		/// </summary>
		protected float BattleTimeLimit = 1000.0f;

		/// <summary>
		/// Recorded when BattleStarted is entered: real time since startup, or logic time when
		/// UserFrameSync is on.
		/// </summary>
		protected float mBattleStartTime = 0f;
		protected float mMatchBeginTime = 0f;

        private BattlePlaybackState mBattlePlaybackState = BattlePlaybackState.None;

        /// <summary>
        /// Number of BattleTick calls per frame, so 3 runs three ticks, each with the same
        /// deltaTime; zero or negative runs none. OnLoad sets it to 1.
        /// </summary>
        public int ReplaySpeed
        {
            get;
            set;
        }

		/// <summary>
		/// Set by OnUnload so QuitBattle does not unregister this module a second time.
		/// </summary>
		protected bool mIsUnloaded = false;
		protected int mLastGameTickLeft = 0;


        /// <summary>
        /// Wraps the formatted message in a cyan rich-text tag before logging it.
        /// </summary>
        protected void Log(string format, params object[] para)
        {
            SCLogger.Log("<color=#00FFFF>BattlePlaybackModule:{0}</color>", string.Format(format, para));
        }

        /// <summary>
        /// Only initializes the battle logic; nothing plays until PlaybackBattleByToken is called.
        /// </summary>
        protected override void OnLoad()
        {
            mIsUnloaded = false;
            BattleLogicHelper.BattleInit(mSyncLogic);
            ReplaySpeed = 1;
        }
        
        /// <summary>
        /// Static, lazily created comparer and predicate shared by every instance, so createPlayers
        /// does not build new delegates on each call.
        /// </summary>
        static Comparison<MMO_User> s_user_comp = null;
        static Predicate<MMO_User> s_user_pred = null;
        /// <summary>
        /// Returns false without changing state if a replay is already running or the log cannot be
        /// started. On success the State setter runs prepareBattleRoom synchronously before this
        /// method returns.
        /// </summary>
        public bool PlaybackBattleByToken(string token, DALRITRO.Sync.Data.BattleLog.StorageType type)
        {
            if(mSyncLogic.Context.IsReplaying)
            {
                return false;
            }

            if(!mSyncLogic.Context.BeginToPlaybackBattle(token, type))
            {
                return false;
            }
            
            // Players must exist before the context is marked prepared.
            createPlayers();
            mSyncLogic.Context.Prepared();
            
            this.State = BattlePlaybackState.BattlePrepared;
            return true;
        }

        protected override void OnUpdate(float deltaTime)
        {
            for (int i = ReplaySpeed; i > 0; --i) { 
                BattleTick(deltaTime);
            }
        }

        protected override void OnUnload()
        {
            mIsUnloaded = true;

            // Clear network handler
            BattleRoomAgent.singleton.clearAllEntityHandlers();
            BattleRoomAgent.singleton.clearAllMessageHandlers();
            BattleRoomAgent.singleton.leave();

            mSyncLogic.Stop();
            // Setting None still runs OnBattleStateChanged, which only sends tracking for this
            // state.
            this.State = BattlePlaybackState.None;

            Module.UnRegisterModule<RobotControllerModule>();
            Module.UnRegisterModule<InGameUIModule>();
            Module.UnRegisterModule<selritor.sync.module.SyncLogicHudModule>();

			// Null when playback never reached BattlePrepared.
			if (m_BattleMapView != null)
			{
				m_BattleMapView.Close();
			}
			
            Module.UnRegisterModule<PaintManagerModule>();

			Module.UnRegisterModule<BatllePrepareModule>();

            SceneHelper.SetMainCameraEnable(false);
            SceneHelper.SetMainLightEnable(false);

            Module.UnRegisterModule<InGameSyncModule>();

            Scene.Destroy(mSceneName);
        }

        public void BattleTick(float delta)
		{	
			OnBattleTicked(delta);

			// Exit prompt is only available when the debug toggle is on; Yes quits and routes back
			// to a menu.
			if (DebugToggles.InGameExitEnabled && Input.GetKeyDown (KeyCode.Escape)) {
				AlertWindow window = UIView.Create<AlertWindow> ();
				window.SetButtonText (AlertWindow.AlertButton.Positive, "Yes");
				window.SetButtonText (AlertWindow.AlertButton.Nagetive, "Cancel");
				window.ShowAlert ("Do you really want to leave?", delegate(AlertWindow.AlertButton button) {
					if(button == AlertWindow.AlertButton.Positive)
					{						
						QuitBattle(true);
					}
				});
			}
		}

		/// <summary>
		/// Unregisters this module unless it is already unloaded. If asked, it then goes to the
		/// lobby when the session has no user maps, otherwise to loading.
		/// </summary>
		public void QuitBattle(bool backToRoleSelect)
		{
			if (!mIsUnloaded) {
				Module.UnRegisterModule<BattlePlaybackModule> ();
			}

			if(backToRoleSelect)
			{
				if(HttpClient.singleton.Session.UserMaps == null){
					Module.RegisterModule<global::UT_Modules.GameLobbyModule>(true);
				}else{
					Module.RegisterModule<LoadingModule>(true);
				}
			}
		}
		
		private void battleStart(float time)
		{
			this.BattleTimeLimit = time;
		}

		protected void OnBattleTicked(float delta)
		{
            // Worked example: limit 1000, started at 10.0, now 250.4, gives 240.4 spent and 759.6
            // left, so sec is 759.
            float currenttime = UnityEngine.Time.realtimeSinceStartup;
            float timeSpent = (currenttime - mBattleStartTime);
            float timeleft = this.BattleTimeLimit - timeSpent;
            int sec = (int)Math.Floor(timeleft);

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "SyncLogic.Tick");
            mSyncLogic.TickUpdate(delta);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "SyncLogic.Tick");

            // PostGameSync最后驱动，使用的是最新的逻辑数据
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "PostGameSync.Tick");
            // Post-sync is told the battle is live only in the BattleStarted state.
            BattleLogicHelper.TickPostGameSync(SyncLogic, this.State == BattlePlaybackState.BattleStarted);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "PostGameSync.Tick");

			switch(this.State)
			{
			case BattlePlaybackState.BattleStarted:
				{
					if (DebugToggles.UserFrameSync) {
						currenttime = (float)mSyncLogic.Context.LogicTime;
						timeSpent = currenttime - mBattleStartTime;

						// Under frame sync the countdown comes from turns instead: with 100 turns,
						// frame ID 40 and a 0.05 frame duration, (60 - 1) * 2 * 0.05 = 5.9, which
						// rounds up to 6.
						int turnCount = mSyncLogic.Context.BattleReplayer.getTurnCount();
						int turnCountSpent = turnCount - mSyncLogic.Context.TurnFrameID;
						sec = (int)Math.Ceiling((turnCountSpent - 1) * 2 * (float)mSyncLogic.Context.LogicFrameDuration);
					}

					// The HUD is only pushed a new value when sec differs from the stored last
					// value.
					if (mLastGameTickLeft != sec) {

						InGameUIModule hudModule = Module.FindModule<InGameUIModule> ();
						if (hudModule != null) {
							hudModule.SetRemainTime (sec);
						}
					}

					if(sec <= 0)
					{
						// This transition unregisters the module from inside the tick.
						this.State = BattlePlaybackState.BattleOvered;
					}			

					break;
				}
			}
		}

		/// <summary>
		/// Registers the HUD modules, creates the map window hidden, and closes the joysticks until
		/// the battle starts. It resolves the scene from the replay's room ID and loads it
		/// asynchronously; everything inside the callback runs only after the scene exists.
		/// </summary>
		protected void prepareBattleRoom()
		{
			Module.RegisterModule<InGameUIModule> (true);
            Module.RegisterModule<selritor.sync.module.SyncLogicHudModule>(true);

            this.m_BattleMapView = UIView.Create<BattleMapWindow>();
            this.m_BattleMapView.Hide();

            PaintManagerModule paintMgrModule = Module.RegisterModule<PaintManagerModule>(false);
                        
            Joystick.CloseAll();  

            mSceneName = UT_Data.DRoom.GetRoom(mSyncLogic.Context.BattleReplayer.getRoomId()).sceneName; 
            // The live room agent is given the replay's map ID.
            BattleRoomAgent.singleton.Config.Mapid = mSyncLogic.Context.BattleReplayer.getRoomId();

			Scene.CreateAsync(mSceneName, delegate (Scene scene, object[] args) {
				scene.MoveTo(0, 0);

                var dataHost = scene.gameObject.GetComponentInChildren<PrefabLightmap.PrefabLightmapData>();
                if(dataHost != null)
                {
                    string error = dataHost.Load();
                    // An empty or null result from Load means the lightmap loaded; anything else
                    // is logged as an error.
                    if(!string.IsNullOrEmpty(error))
                    {
                        SCLogger.LogError(error);
                    }
                }
                else
                {
                    SCLogger.LogError("script PrefabLightmapData is lost");
                }

                Assets.Target.App.Game.Utils.LoadSkyBox sb = scene.gameObject.GetComponentInChildren<Assets.Target.App.Game.Utils.LoadSkyBox>();
                if (sb != null)
                {
                    sb.Load();
                }

                this.m_BattleMapView.Init(mSyncLogic);
                paintMgrModule.Init();

                // State is changed before ForceStart, so the BattleStarted handler records the
                // start time first.
                this.State = BattlePlaybackState.BattleStarted;
                mSyncLogic.Context.ForceStart();
                Log("Scene loaded");
			});
		}

        /// <summary>
        /// Sorts the log's users by ascending ID and takes the first one marked IsMine as self.
        /// Each user whose parent ID equals self's ID is created as the local player's role; if no
        /// user is marked IsMine, none are. The session is applied after all players exist.
        /// </summary>
        private void createPlayers()
        {
            List<MMO_User> battleLogUsers = mSyncLogic.Context.BattleReplayer.getBattleLogUsers();
            battleLogUsers.Sort(s_user_comp ?? (s_user_comp = (MMO_User left, MMO_User right) => {
                return left.getId() - right.getId();
            }));
            MMO_User self = battleLogUsers.Find(s_user_pred ?? (s_user_pred = (MMO_User user) => {
                return user.IsMine;
            }));

            foreach (MMO_User user in battleLogUsers)
            {
                bool isMyRole = false;
                if(self != null)
                {
                    isMyRole = user.getParentid() == self.getId();
                }
                ActorFactory.Instance.CreatePlayer(SyncLogic, user, isMyRole);
            }

            BattleLogicHelper.ApplySession(SyncLogic);
        }

        /// <summary>
        /// Every transition is tracked and wrapped in a begin/end critical event, with the
        /// state-specific work done between them.
        /// </summary>
        protected void OnBattleStateChanged(BattlePlaybackState oldState, BattlePlaybackState newState)
        {
            // Send GA
            GMTracker.Create(GMTracker.CategoryType.Battle).AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_REPLAY).AppendSegment(newState.ToString()).Send();

            CriticalEvent.Begin(CriticalEventType.BattleState, string.Format("StateChanged[{0} -> {1}]", oldState, newState));

            switch(newState)
            {
                case BattlePlaybackState.BattlePrepared:
                    // Runs before the camera, light and map view are enabled; because the scene
                    // loads asynchronously, the map is shown before the scene is ready.
                    prepareBattleRoom();
                    SceneHelper.SetMainCameraEnable(true);
                    SceneHelper.SetMainLightEnable(true);
                    this.m_BattleMapView.Show();
                    break;
                case BattlePlaybackState.BattleStarted:
                    mBattleStartTime = UnityEngine.Time.realtimeSinceStartup;
                    if (DebugToggles.UserFrameSync) {
                        mBattleStartTime = (float)mSyncLogic.LogicTimeAsFloat;
                    }
                    Joystick.OpenAll();
                    break;
                case BattlePlaybackState.BattleOvered:
                    // Logic is stopped before routing. The route is the reverse of QuitBattle's:
                    // loading when the session has no user maps, otherwise the lobby.
                    mSyncLogic.Stop();
                    if (HttpClient.singleton.Session.UserMaps == null)
                    {
                        Module.RegisterModule<LoadingModule>(true);
                    }
                    else
                    {
                        Module.RegisterModule<UT_Modules.GameLobbyModule>(true);
                    }
                    Module.UnRegisterModule<BattlePlaybackModule>();

                    Joystick.CloseAll();
                    break;
            }

            CriticalEvent.End(CriticalEventType.BattleState, string.Format("OnBattleStateChanged[{0} -> {1}]", oldState, newState));
        }

        protected BattlePlaybackState State
        {
            get { return this.mBattlePlaybackState; }
            set
            {
                // Only a real change triggers the handler. The field is updated first, so nested
                // transitions made inside the handler read the new state.
                if (this.mBattlePlaybackState != value)
                {
                    var prev = this.mBattlePlaybackState;
                    this.mBattlePlaybackState = value;
                    OnBattleStateChanged(prev, this.mBattlePlaybackState);
                }
            }
        }

        public bool IsInPlayback
        {
            get
            {
                // True only while in BattleStarted, not while the scene is still loading.
                return mBattlePlaybackState == BattlePlaybackState.BattleStarted;
            }
        }
    }
}
