/*
 * Sets up the game session by loading config tables and registering its first child modules, then
 * tears the whole in-game module set down again on unload. OnLoad loads the tables before anything
 * else, so every module registered afterwards can read them. The debug toggle picks the first
 * flow: the stand-alone sync-logic test or the loading flow. Each frame, OnUpdate drives the
 * shared HttpClient, which processes the commands sent by the lobby and match modules.
 */
using UnityEngine;
using DALRITRO.App;
using DALRITRO.Network;
using DALRITRO.Network.Http;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Config;
using Assets.Target.Common.Tools;
using UT_Data;
using Assets.Target.App.Game.Modules;
using selritor.sync.controllers.game;
using UT_Windows;

namespace UT_Modules
{
	[Window(typeof(GameWindow), false)]
	public class GameModule : Module
	{
		protected override void OnLoad ()
		{
			// Must run before the child modules are registered, because they may read the tables
			// as soon as they load.
			LoadTables();

            // Only one of the two entry modules is registered, so the stand-alone sync test never
            // goes through the loading flow.
            if (DebugToggles.StandAloneSyncLogicTest)
            {
                RegisterModule<Assets.Target.App.Game.Modules.SyncLogicTestModule> (true);
            }
            else
            {
                RegisterModule<Assets.Target.App.Game.Modules.LoadingModule> (true);
            }

			RegisterModule<LocalNotificationModule>(false);
        }

		// the tables: the systems architecture, which has no GameModule, loads them too (Game.OnLoad)
		public static void LoadTables ()
		{
			Data.Load<AssetConfig, XmlConfig> ();
			Data.Load<DColor, XmlConfig> ();
			Data.Load<DProfession, XmlConfig> ();
			Data.Load<DTitle, XmlConfig> ();
			Data.Load<DUIAnimation, XmlConfig> ();
			Data.Load<DRoom, XmlConfig> ();

			Data.Load<DMapInfo, XmlConfig> ();
			Data.Load<DRoleGrow, XmlConfig> ();
			Data.Load<DItem, XmlConfig> ();
            Data.Load<DRoleTxt, XmlConfig>();

            Data.Load<DDisplayColorSchema, XmlConfig>();
        }

        protected override void OnUpdate(float deltaTime)
        {
            // Pending HTTP commands are processed here once per frame while this module is loaded.
            HttpClient.singleton.ProcessCommands();
        }

        protected override void OnUnload()
        {
			// The list also includes modules registered elsewhere during play, such as lobby,
			// battle, playback and tutorial, so unloading the game unloads all of them.
			UnRegisterModule<OverModule> ();
			UnRegisterModule<GameLobbyModule> ();
			UnRegisterModule<RoleUpgradeModule> ();
			UnRegisterModule<UnpackBoxModule> ();
			UnRegisterModule<Assets.Target.App.Game.Modules.LoadingModule> ();
			UnRegisterModule<InGameUIModule> ();
			UnRegisterModule<InGameSyncModule> ();
			UnRegisterModule<Assets.Target.App.Game.Modules.BattleControllerModule> ();
			UnRegisterModule<Assets.Target.App.Game.Modules.BattlePlaybackModule> ();
			UnRegisterModule<TutorialInGameModule> ();
			UnRegisterModule<Assets.Target.App.Game.Modules.PaintManagerModule>();

			UnRegisterModule<TutorialModule> ();
			UnRegisterModule<LocalNotificationModule> ();

            // Runs after every child module is unregistered, so none of them still holds a cached
            // clip.
            AudioClipCache.Instance.Release();
        }
    }
}
