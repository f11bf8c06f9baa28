/*
 * Runs the game's app lifecycle on top of AppBase. Startup sends a session tracker event,
 * registers a hidden engine window with id 1 and launches the boot system. OnLoad then picks one
 * of two architectures: the systems path or the module path. Module and resource ticking runs from
 * OnUpdate when frame sync is on and from OnFixedUpdate otherwise, so only one of the two drives
 * it. Pause and resume are tracked, and a long enough pause outside loading or battle triggers a
 * new login. Debug grids and robot paths are drawn in OnRenderObject.
 */
using UnityEngine;
using DALRITRO.App;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Trackers;
using Assets.Target.Common.Tools;
using Assets.Target.Common.Controllers.Joystick;
using UT_Modules;
using DALRITRO.Basic.Collections;
using DALRITRO.Basic;
using Assets.Target.App.Game.Controllors;
using Assets.Target.App.Game.Systems;
using Assets.Target.App.Game.Systems.BootStarp;
using DALRITRO.View;

using DALRITRO.Network;
using PrinoVio;
using Assets.Target.App.Game.Modules;
using selritor.sync.controllers.game.actors;
using selritor.sync.controllers.game;

public class Game : AppBase
{
	/// <summary>
	/// Real time stamped when the app pauses; processPause subtracts it on resume to get the pause
	/// length.
	/// </summary>
	protected float mLastPauseTime;
	/// <summary>
	/// Static so that OnRenderObject can set its pass before debug drawing; it stays null if the
	/// "EditorLine" resource is not found.
	/// </summary>
	public static Material LineMaterial;

	protected override void OnInitInstance()
	{
		GMTracker.Create(GMTracker.CategoryType.Session).AppendSegment(GMTracker.SEGMENT_SESSION_GAME).AppendSegment("initInstance").Send();

		base.OnInitInstance();

		LineMaterial = Resources.Load<Material>("EditorLine");

        // Window id 1 is the same id ShowEngineWindow passes to Show, so F7 or the debug button
        // reveals this window, which starts hidden.
        RenderWindowMgr.Instance.RegisterWindow<EngineWindow>(1, "引擎窗体", 200, 400).Hide();
		Systems.Acquire<BootStarpSystem>().Launch();

		// Caps rendering at 40 frames per second, which also bounds how often OnUpdate runs.
		Application.targetFrameRate = 40;

		// Keeps the device screen from dimming or locking while the game runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	protected override void OnLoad()
	{
		DALRITRO.Basic.Config.Data.Register();
		// Config data is registered first, then the toggle chooses a path: the systems
		// architecture loads tables and shows the login loading screen; otherwise GameModule is
		// registered with the module framework.
		if (DebugToggles.UseApp_System_Module_Arch)
		{
			GameModule.LoadTables();
			Systems.Acquire<Assets.Target.App.Game.Systems.Login.LoginSystem>().ShowLoading();
		}
		else
		{
			Module.RegisterModule<GameModule>(true);
		}
	}
	protected override void OnUpdate(float deltaTime)
	{
		base.OnUpdate(deltaTime);

		// With frame sync, modules tick once per rendered frame, and the joystick is refreshed
		// first so they read this frame's input; OnFixedUpdate returns early in this mode.
		if (DebugToggles.UserFrameSync)
		{
			Joystick.Refresh(deltaTime, false);
			UpdateModules(deltaTime);
		}

		if (Input.GetKeyDown(KeyCode.F7))
		{
			ShowEngineWindow();
		}
		if (Input.GetKeyDown(KeyCode.F8))
		{
		}
		if (Input.GetKeyDown(KeyCode.F9))
		{
			// Flips the flag that OnRenderObject reads to decide whether to draw the painting
			// grid.
			DebugToggles.ShowPaintingGrid = !DebugToggles.ShowPaintingGrid;
		}
	}

	protected override void OnLateUpdate(float deltaTime)
	{
		base.OnLateUpdate(deltaTime);
		if (RenderWindowMgr.Instance.HitTest() == null)
		{
		}
	}

	protected override void OnFixedUpdate(float deltaTime)
	{
		// Skips the fixed-step tick when OnUpdate already drives the modules, so they are never
		// ticked twice in one cycle.
		if (DebugToggles.UserFrameSync)
		{
			return;
		}

		UpdateModules(deltaTime);
	}

	void UpdateModules(float deltaTime)
	{
		// the systems architecture's BattleSystem ticks the modules it registers (BattleSystem.OnUpdate)
		if (!DebugToggles.UseApp_System_Module_Arch)
		{
			Module.Update(deltaTime);
		}

		// Runs after the module tick in this order: bundle resource manager update, cache
		// recovery, asset loader resolve, then the battle room agent update.
		DALRITRO.Basic.BundleResource.Manager<DALRITRO.Basic.BundleResource.Agent>.singleton.Update(deltaTime);
		DALRITRO.Basic.BundleResource.TCache.Recovery();
		DALRITRO.Basic.BundleResource.AssetLoader.Resolve();

		BattleRoomAgent.singleton.update();
	}

	protected override void OnExitInstance()
	{
		// Begin and End bracket the whole teardown under the user session event.
		CriticalEvent.Begin(CriticalEventType.UserSession, "Game.OnExitInstance;");

		GMTracker.Create(GMTracker.CategoryType.Session).AppendSegment(GMTracker.SEGMENT_SESSION_GAME).AppendSegment("exitInstance").Send();

		// GameModule is unregistered before Module.Clean clears the rest of the module framework.
		Module.UnRegisterModule<GameModule>();
		Module.Clean();

		Assets.Target.App.Game.Utils.HelpShiftHelper.Instance.Teardown();

		CriticalEvent.End(CriticalEventType.UserSession, "Game.OnExitInstance;");
	}

	void OnRenderObject()
	{
		// Makes pass 0 of the line material active before any of the debug drawing below.
		if (LineMaterial != null)
		{
			LineMaterial.SetPass(0);
		}

		if (DebugToggles.ShowPaintingGrid)
		{
			PaintManagerModule paintingManager = Module.FindModule<PaintManagerModule>();
			if (paintingManager != null)
			{
				paintingManager.DrawDebugState();
			}
		}

		if (DebugToggles.ShowRobotPath)
		{
			BattleControllerModule battle = Module.FindModule<BattleControllerModule>();
			if (battle != null)
			{
				// For each logic role, the robot is looked up by the role's session ID. Only roles
				// that have an AI player and a running action draw anything.
				battle.SyncLogic.LogicObjMgr.Foreach<selritor.sync.controllers.game.actors.role.LogicRole>((lRole) =>
				{
					RobotControllerModule controller = Module.FindModule<RobotControllerModule>();
					if (controller != null)
					{
						AIPlayer ai = controller.GetRobotByID(lRole.Session.ID);
						if (ai != null)
						{
							Assets.Target.App.Game.AI.Actions.IAIAction act = ai.mActionManager.getRunningAction();
							if (act != null)
							{
								act.renderDebugObject();
							}
						}
					}
				});
			}
		}
	}

	protected override void OnGUI()
	{
		// The on-screen button is drawn only in debug builds and opens the same window as F7.
		if (DebugToggles.IsDebug)
		{
			if (GUILayout.Button("打开窗口", GUILayout.Width(128), GUILayout.Height(64)))
			{
				ShowEngineWindow();
			}
		}
		base.OnGUI();
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			GMTracker.Create(GMTracker.CategoryType.Session).AppendSegment(GMTracker.SEGMENT_SESSION_GAME).AppendSegment("pause").Send();
		}
		else
		{
			GMTracker.Create(GMTracker.CategoryType.Session).AppendSegment(GMTracker.SEGMENT_SESSION_GAME).AppendSegment("resume").Send();
		}
		
		// The pause-length check runs before the local notification is set or cleared.
		processPause(pause); 
		SetNotification(pause);
	}

	void OnApplicationFocus(bool hasFocus)
	{
	}

	/// <summary>
	/// Uses a default limit of 180 seconds. Example: pause at 100s and resume at 300s gives a
	/// duration of 200, which is over 180, so a new login starts if no LoadingModule or
	/// BattleControllerModule is registered.
	/// </summary>
	protected void processPause(bool pause, float durationLimit = 180f)
	{
		if (pause)
		{
			mLastPauseTime = Time.realtimeSinceStartup;
		}
		else
		{
			float duration = Time.realtimeSinceStartup - mLastPauseTime;
			// Relogin is skipped while a loading screen or a battle module is active, so those
			// flows are not cut off.
			if (duration > durationLimit && Module.FindModule<LoadingModule>() == null && Module.FindModule<BattleControllerModule>() == null)
			{
				LoginController.singleton.Login(null);
				GMTracker.Create(GMTracker.CategoryType.Session).AppendSegment(GMTracker.SEGMENT_SESSION_GAME).AppendSegment("timeLimit").Send();
				CriticalEvent.Trace(CriticalEventType.UserSession, string.Format("Pause to long[{0}], relogin", duration));
			}
		}
	}

	/// <summary>
	/// Schedules local notifications when the app pauses and clears them on resume; does nothing if
	/// LocalNotificationModule is not registered.
	/// </summary>
	void SetNotification(bool pause)
	{
		var notificationModule = Module.FindModule<LocalNotificationModule>();
		if (notificationModule == null)
		{
			return;
		}

		if (pause)
		{
			notificationModule.SetNotification();
		}
		else
		{
			notificationModule.ClearNotification();
		}
	}

	void ShowEngineWindow()
	{
		RenderWindowMgr.Instance.Show(1);
	}
}
