/*
 * Drives one battle as a state machine over BattleState, owning the SyncLogic instance, the
 * in-battle windows and the modules registered for the fight. Load must run first to build
 * SyncLogic. The first Tick then moves None to RoomReady, which prepares the room and starts
 * loading the scene asynchronously. With frame sync on, the scene callback spawns test users and
 * moves to ShowSceneAnim, after which ticks pass through Prepared and BattleStarted until the time
 * limit ends the battle in BattleOvered. Entry work for each state runs in OnBattleStateChanged,
 * fired by the State setter, and Unload stops sync logic and tears everything down.
 */
using System;
using UnityEngine;
using DALRITRO.App;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;
using UT_Modules;
using DALRITRO.Sync;
using DALRITRO.View;
using Target.App.Game.Views;
using selritor.sync.module;
using Assets.Target.App.Game.Modules;
using Assets.Target.App.Game.Utils;
using DALRITRO.Basic.BundleResource;

namespace selritor.sync.controllers.game
{
	public class BattleRoom
	{
		private Target.App.Game.Views.BattleEndCountdownWindow m_BattleEndCountdownView;

		private Target.App.Game.Views.BattleStartCountDownWindow m_BattleStartCountdownView;

		private Target.App.Game.Views.HurtStateWindow m_HurtStateView;

		private Target.App.Game.Views.DeathViewWindow m_DeathView;

		private Target.App.Game.Views.BattleMapWindow m_BattleMapView;

		/// <summary>
		/// Battle length in seconds, measured from m_battleStartTime on whichever clock
		/// OnBattleTicked uses.
		/// </summary>
		private float m_battleTimeLimit = 1000f;

		/// <summary>
		/// When true, ShowSceneAnim plays a camera animation and waits for it. When false,
		/// ShowSceneAnim moves straight to Prepared on the next tick.
		/// </summary>
		private readonly bool mShowBattleStartAnim;

		private string mBattleToken;

		/// <summary>
		/// Set on entering BattleStarted, from the same clock the countdown later reads, either
		/// real time or logic time.
		/// </summary>
		private float m_battleStartTime;

		private BattleState m_battleState = BattleState.None;

		public SyncLogic SyncLogic
		{
			get;
			private set;
		}

		protected BattleState State
		{
			get
			{
				return m_battleState;
			}
			// Acts only on a real change, so assigning the current state repeats no entry work.
			// Assigning State from inside OnBattleStateChanged, as Prepared does, runs the next
			// state's handler nested before the outer one finishes.
			set
			{
				if ((m_battleState == value ? true : false) != true)
				{
					BattleState stateOld = m_battleState;
					m_battleState = value;
					OnBattleStateChanged(stateOld, m_battleState);
				}
			}
		}

		public bool IsInBattle
		{
			get
			{
				return m_battleState == BattleState.BattleStarted;
			}
		}

		/// <summary>
		/// Set on entering BattleStarted and cleared on BattleOvered and Unload. Until it is set,
		/// the session handler leaves robot sessions' payloads unchanged.
		/// </summary>
		public RobotControllerModule mRobotControllerModule;

		public BattleRoom(string token)
		{
			mBattleToken = token;
		}

		protected void Log(string format, params object[] para)
		{
			// Wraps the formatted text in a colour rich-text tag with a BattleRoom prefix.
			SCLogger.Log("<color=#00FFFF>BattleRoom:{0}</color>", string.Format(format, para));
		}

		/// <summary>
		/// Must run before Tick, because ticking and the scene callback both use SyncLogic. The
		/// debug toggle only chooses the debuggable subclass; both are stand-alone mode.
		/// </summary>
		public void Load()
		{
			var gameMode = SyncLogic.GameMode.StandAlone;
			if (Assets.Target.Common.Tools.DebugToggles.SyncLogicDebugEnabled)
			{
				SyncLogic = new DALRITRO.Sync.SyncLogicDebugable(gameMode);
			}
			else
			{
				SyncLogic = new SyncLogic(gameMode);
			}
			SyncLogic.OnHandlePlayerSession += onSyncLogicnHandlePlayerSession;

			Assets.Target.App.Game.Battle.BattleLogicHelper.BattleInit(SyncLogic);
		}


		/// <summary>
		/// The two flags are checked separately, so a session carrying both ends with the robot's
		/// payload. A robot session keeps its current payload unless the robot module exists and
		/// the robot has a payload.
		/// </summary>
		private void onSyncLogicnHandlePlayerSession(DALRITRO.Sync.Data.PlayerSession session)
		{
			if (session.HasFlag(DALRITRO.Sync.Data.PlayerSession.Flag.Self))
			{
				session.Input.Payload = Assets.Target.Common.Controllers.GSGameJoystickInputPayload.Instance.Payload;
			}

			if(session.HasFlag(DALRITRO.Sync.Data.PlayerSession.Flag.LocalRobot))
			{
				if(mRobotControllerModule != null)
				{
					var robot = mRobotControllerModule.GetRobotByID(session.ID);
					if (robot != null && robot.InputPayload != null)
					{
						session.Input.Payload = robot.InputPayload;
					}
				}
			}
		}

		public void Unload()
		{
			// The handler is removed before stopping so no more sessions are routed during
			// teardown. Setting None then runs OnBattleStateChanged, where no case matches, so
			// only the critical-event markers fire.
			SyncLogic.OnHandlePlayerSession -= onSyncLogicnHandlePlayerSession;
			SyncLogic.Stop();

			State = BattleState.None;

			//remove script from scene
			{
				// Removes any Animator found on the scene object looked up under this name.
				GameObject mainCameraObj = Agent.scenes.GetGameObject("相机");
				if (mainCameraObj != null)
				{
					Animator mainCameraAimObj = mainCameraObj.GetComponent<Animator>();
					if(null != mainCameraAimObj)
					{
						UnityEngine.Object.Destroy(mainCameraAimObj);
					}
				}
			}

			Module.UnRegisterModule<RobotControllerModule>();
			mRobotControllerModule = null;

			Module.UnRegisterModule<OverModule>();

			Module.UnRegisterModule<InGameUIModule>();

			if(null == m_BattleMapView)
			{
			}
			else
			{
				m_BattleMapView.Close();
			}

			if(null == m_DeathView)
			{
			}
			else
			{
				m_DeathView.Close();
			}
			Module.UnRegisterModule<PaintManagerModule>();

			if(null == m_HurtStateView)
			{
			}
			else
			{
				m_HurtStateView.Close();
			}

			Module.UnRegisterModule<SyncLogicHudModule>();

			if(null == m_BattleStartCountdownView)
			{
			}
			else
			{
				m_BattleStartCountdownView.Close();
			}
			Module.UnRegisterModule<BatllePrepareModule>();
			Module.UnRegisterModule<TutorialModule>();

			SceneHelper.SetMainCameraEnable(false);
			SceneHelper.SetMainLightEnable(false);

			DALRITRO.Basic.BundleResource.Scene.Destroy("TestScene_1");
		}

		public void Tick(float delta)
		{
			var state = State;
			// Only None is handled here: the first tick moves to RoomReady, which starts room
			// preparation. battleTick then runs every frame whatever the state.
			switch (state)
			{
			case BattleState.None:
				State = BattleState.RoomReady;
				break;
			}

			battleTick(delta);
		}

		private void battleTick(float delta)
		{
			OnBattleTicked(delta);

			// Debug-only exit: Escape opens a confirm alert, and only the positive button quits.
			if (Assets.Target.Common.Tools.DebugToggles.InGameExitEnabled && Input.GetKeyDown(KeyCode.Escape))
			{
				var alert = UIView.Create<Target.App.Game.Views.AlertWindow>();
				alert.SetButtonText(Target.App.Game.Views.AlertWindow.AlertButton.Positive, "Yes");
				alert.SetButtonText(Target.App.Game.Views.AlertWindow.AlertButton.Nagetive, "Cancel");
				Action<Target.App.Game.Views.AlertWindow.AlertButton> onButtonClicked = delegate(Target.App.Game.Views.AlertWindow.AlertButton button)
				{
					if (button == Target.App.Game.Views.AlertWindow.AlertButton.Positive)
					{
						QuitBattle(true);
					}
				};
				alert.ShowAlert("Do you really want to leave?", onButtonClicked);
			}
		}
			
		/// <summary>
		/// Stops sync logic and removes the battle controller module. State and windows are left as
		/// they are.
		/// </summary>
		public void QuitBattle(bool backToRoleSelect)
		{
			//battle over with self quit
			SyncLogic.Stop();
			Module.UnRegisterModule<Assets.Target.App.Game.Modules.BattleControllerModule>();
		}

		protected void OnBattleTicked(float delta)
		{
			// Real-time countdown. With a limit of 1000 and 998.2 s elapsed, left is 1.8 and iLeft
			// is 1.
			float now = Time.realtimeSinceStartup;
			float diff = now - m_battleStartTime;
			float left = m_battleTimeLimit - diff;
			int iLeft = (int)Math.Floor(left);

			// With frame sync on, the logic is advanced first, then the countdown is recomputed
			// from logic time so it matches a start time taken from the same clock.
			if (Assets.Target.Common.Tools.DebugToggles.UserFrameSync)
			{
				SyncLogic.TickUpdate(delta);

				now = (float)SyncLogic.LogicTimeAsFloat;
				diff = now - m_battleStartTime;
				left = m_battleTimeLimit - diff;
				iLeft = (int)Math.Floor(left);
			}

			// Runs every tick, told whether the battle is currently running.
			Assets.Target.App.Game.Battle.BattleLogicHelper.TickPostGameSync(SyncLogic, State == BattleState.BattleStarted);

			switch (State)
			{
			case BattleState.ShowSceneAnim:
				// Waits until layer 0 of the camera Animator reaches the state named "done", then
				// removes that Animator and moves on.
				if (mShowBattleStartAnim)
				{
					var aim = Camera.main.gameObject.GetComponent(typeof(Animator)) as Animator;
					if (null != aim)
					{
						var info = aim.GetCurrentAnimatorStateInfo(0);
						if (info.IsName("done"))
						{
							aim = Camera.main.gameObject.GetComponent(typeof(Animator)) as Animator;
							UnityEngine.Object.Destroy(aim);

							State = BattleState.Prepared;
						}
					}
				}
				else
				{
					State = BattleState.Prepared;
				}
				break;
			case BattleState.BattleStarted:
				// The battle ends once floor(left) reaches 0. With 999.5 s elapsed, left is 0.5
				// and iLeft is 0, so the effective length is just over 999 s.
				if (iLeft <= 0)
				{
					State = BattleState.BattleOvered;
				}
				break;
			}
		}

		private void SetBattleWindowsVisible(bool visible)
		{
			if (visible)
			{
				Module.FindModule<InGameUIModule>().mainWindow.Show();
				m_BattleMapView.Show();
			}
			else
			{
				Module.FindModule<InGameUIModule>().mainWindow.Hide();
				m_BattleMapView.Hide();
			}
		}

		/// <summary>
		/// Leaves the lobby modules, registers the HUD and in-game UI, and creates the battle
		/// windows hidden, except the hurt state window. The scene itself loads asynchronously.
		/// </summary>
		protected void PrepareBattleRoom()
		{
			Module.UnRegisterModule<GameLobbyModule>();
			Module.UnRegisterModule<FirstBattleModule>();
			Module.RegisterModule<SyncLogicHudModule>(true);
			Module.RegisterModule<InGameUIModule>();
						
			m_BattleEndCountdownView = UIView.Create<BattleEndCountdownWindow>();
			m_BattleEndCountdownView.Hide();
			m_DeathView = UIView.Create<DeathViewWindow>();
			m_DeathView.Hide();
			m_HurtStateView = UIView.Create<HurtStateWindow>();
			m_BattleStartCountdownView = UIView.Create<BattleStartCountDownWindow>();
			m_BattleStartCountdownView.Hide();
			m_BattleMapView = UIView.Create<BattleMapWindow>();
			m_BattleMapView.Hide();

			var paintManager = Module.RegisterModule<PaintManagerModule>();

			// Runs once the scene is ready, so the paint manager and map view are initialised only
			// after it exists. The state advances only when frame sync is on; otherwise the room
			// stays in RoomReady.
			DALRITRO.Basic.BundleResource.Scene.CreateAsync("TestScene_1", delegate(Scene scene, object[] args)
				{
					scene.MoveTo(0f,0f);//left bottom

					var lightmapData = scene.gameObject.GetComponentInChildren<PrefabLightmap.PrefabLightmapData>();
					if(null != lightmapData)
					{
						// A non-empty returned message is treated as a load error and logged.
						var message = lightmapData.Load();
						if(!string.IsNullOrEmpty(message))
						{
							SCLogger.LogError(message);
						}
					}
					else
					{
						SCLogger.LogError("script PrefabLightmapData is lost");
					}

					var loadSkybox = scene.gameObject.GetComponentInChildren<Assets.Target.App.Game.Utils.LoadSkyBox>();
					if(null != loadSkybox)
					{
						loadSkybox.Load();
					}

					paintManager.Init();

					m_BattleMapView.Init(SyncLogic);

					if (Assets.Target.Common.Tools.DebugToggles.UserFrameSync)
					{
						// Spawns an AI enemy for Red at (10,10) and the local player for Blue at
						// (10,11), painting a 3x3 rectangle in each faction at its spawn point.
						// ApplySession runs after both users exist.
						var maxVector = new Vector2(-1f, -1f).ToFix();
						//ai
						Assets.Target.App.Game.Battle.Actors.ActorFactory.Instance.CreateDummyUser(SyncLogic, "Enemy", false, true, com.selritor.moba.entitys.PlayerDisplay.Woman, com.selritor.moba.entitys.Faction.Red, new Vector2(10, 10), new Vector2(1, 1).normalized);
						paintManager.PaintRect(DALRITRO.Basic.FixNum.Fix.Zero, new Vector2(10, 10).ToFix(), new Vector2(3f, 3f).ToFix(), maxVector, com.selritor.moba.entitys.Faction.Red, 7);
						//player
						Assets.Target.App.Game.Battle.Actors.ActorFactory.Instance.CreateDummyUser(SyncLogic, "Self", true, false, com.selritor.moba.entitys.PlayerDisplay.Woman, com.selritor.moba.entitys.Faction.Blue, new Vector2(10, 11), new Vector2(1, 1).normalized);
						paintManager.PaintRect(DALRITRO.Basic.FixNum.Fix.Zero, new Vector2(10, 11).ToFix(), new Vector2(3f, 3f).ToFix(), maxVector, com.selritor.moba.entitys.Faction.Blue, 7);

						Assets.Target.App.Game.Battle.BattleLogicHelper.ApplySession(SyncLogic);

						State = BattleState.ShowSceneAnim;
					}


					Log("Scene loaded");
				});
		}

		protected void OnBattleStateChanged(BattleState oldState, BattleState newState)
		{
			// Every transition is bracketed by begin and end critical-event markers, including
			// nested transitions.
			CriticalEvent.Begin(CriticalEventType.BattleState, string.Format("StateChanged[{0} -> {1}]", oldState, newState));

			switch (newState)
			{
			case BattleState.RoomReady:
				{
					DALRITRO.Basic.Trackers.AnalyticsTracker.Create(DALRITRO.Basic.Trackers.AnalyticsTracker.TrackerCategory.BattleStatet)
						.AddMeta("state", "(3)matchdone")
						.Send();

					SceneHelper.SetMainCameraEnable(true);
					SceneHelper.SetMainLightEnable(true);
					PrepareBattleRoom();
				}
				break;
			case BattleState.ShowSceneAnim:
				{
					DALRITRO.Basic.Trackers.AnalyticsTracker.Create(DALRITRO.Basic.Trackers.AnalyticsTracker.TrackerCategory.BattleStatet)
						.AddMeta("state", "(4)battlebegin")
						.Send();
					
					//close battle prepare view
					var battlePrepareModule = Module.FindModule<BatllePrepareModule>();
					if (battlePrepareModule != null)
					{
						battlePrepareModule.Hide();
					}

					//start camera anim
					if (mShowBattleStartAnim && Camera.main.gameObject != null)
					{
						var aim = Camera.main.gameObject.GetComponent(typeof(Animator)) as Animator;
						if (null == aim)
						{
							aim = Camera.main.gameObject.AddComponent(typeof(Animator)) as Animator;
						}
						{
							String animName = "TravelCamerNorthAC";

							aim.runtimeAnimatorController = AssetLoader.LoadAsset<RuntimeAnimatorController>(ManifestType.scene, "camera.assetbundle", animName);
						}
					}
				}
				break;
			case BattleState.Prepared:
				{
					DALRITRO.Basic.Trackers.AnalyticsTracker.Create(DALRITRO.Basic.Trackers.AnalyticsTracker.TrackerCategory.BattleStatet)
						.AddMeta("state", "(5)battleprepared")
						.Send();

					// Passes the token and enables battle logging before sealing the sync logic.
					// The battle windows are shown, and the immediate switch to BattleStarted
					// means Prepared lasts only within this call.
					SyncLogic.SetBattleToken(mBattleToken);
					SyncLogic.RecordBattleLogEnabled(true);
					SyncLogic.SealToPrepare();
						
					SetBattleWindowsVisible(true);
						
					State = BattleState.BattleStarted;
				}
				break;
			case BattleState.BattleStarted:
				DALRITRO.Basic.Trackers.AnalyticsTracker.Create(DALRITRO.Basic.Trackers.AnalyticsTracker.TrackerCategory.BattleStatet)
						.AddMeta("state", "(6)battlestart")
						.Send();

				// Defaults to real time but is replaced by logic time under frame sync, matching
				// the countdown in OnBattleTicked.
				m_battleStartTime = Time.realtimeSinceStartup;
				if (Assets.Target.Common.Tools.DebugToggles.UserFrameSync)
				{
					m_battleStartTime = (float)SyncLogic.LogicTimeAsFloat;
				}

				// From here on the session handler can route robot input payloads.
				mRobotControllerModule = Module.RegisterModule<RobotControllerModule>();
				mRobotControllerModule.InitWithPlayers(SyncLogic);
					
				{
					var overModule = Module.RegisterModule<OverModule>();
					if(null == overModule)
					{
					}
					else
					{
						overModule.Init(SyncLogic);
					}

					if(null == overModule)
					{
					}
					else
					{
						overModule.RecordRoleData();
					}
				}
					
				break;
			case BattleState.BattleOvered:
				{
					DALRITRO.Basic.Trackers.AnalyticsTracker.Create(DALRITRO.Basic.Trackers.AnalyticsTracker.TrackerCategory.BattleStatet)
						.AddMeta("state", "(7)battleover")
						.Send();

					// Shows the result window and computes the result, then stops sync logic and
					// removes the battle UI and robots. The over module stays registered until
					// Unload.
					var overModule = Module.FindModule<OverModule>();
					overModule.ShowWindow();
					overModule.CalculateBattleResult(null);
					SyncLogic.Stop();

					Module.UnRegisterModule<InGameUIModule>();
					if(null == m_BattleEndCountdownView)
					{
					}
					else
					{
						m_BattleEndCountdownView.Close();
					}

					if(null == m_BattleMapView)
					{
					}
					else
					{
						m_BattleMapView.Close();
					}

					Module.UnRegisterModule<SyncLogicHudModule>();
					Module.UnRegisterModule<RobotControllerModule>();
					mRobotControllerModule = null;
				}
				break;
			case BattleState.BattleResult:
				break;
			}

			CriticalEvent.End(CriticalEventType.BattleState, string.Format("OnBattleStateChanged[{0} -> {1}]", oldState, newState));
		}

        /// <summary>
        /// Values are listed in the order a battle passes through them.
        /// </summary>
        protected enum BattleState
        {
            None,
            RoomReady,
            ShowSceneAnim,
            Prepared,
            BattleStarted,
            BattleOvered,
            BattleResult,
        }
    }
}
