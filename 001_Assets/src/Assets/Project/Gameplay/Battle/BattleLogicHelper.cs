/*
 * Sets up a battle and applies each player's session to the synced roles, then drives the camera
 * and in-game UI after each game sync. BattleInit registers the logic-to-render role binding,
 * preloads battle configs and clears joystick input. ApplySession marks every role as ally or
 * enemy relative to the local player and turns all roles toward their shared starting centroid.
 * TickPostGameSync runs each frame: it moves the camera to the role flagged for camera follow,
 * then pushes the local player's LogicRole to the UI modules.
 */
using DALRITRO.Sync.Controllers;
using DALRITRO.Basic.Logging;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Sync.Data;
using Assets.Target.Common.Controllers;
using DALRITRO.Basic.FixNum;
using DALRITRO.App;
using UT_Windows;
using Assets.Target.App.Game.Battle.Configs;
using UT_Modules;
using Assets.Target.App.Game.Modules;
using selritor.sync.module;

namespace Assets.Target.App.Game.Battle
{
    public static class BattleLogicHelper
    {
        /// <summary>
        /// Registers RenderRole as the render counterpart of LogicRole, preloads battle configs and
        /// resets the joystick input payload so no stale input carries into the new battle.
        /// </summary>
        public static void BattleInit(SyncLogic syncLogic)
        {
            syncLogic.BindLogicObject2RenderObject<LogicRole, RenderRole>();

            BattleConfigLoader.Instance.Preload();

            GSGameJoystickInputPayload.Instance.Payload.Reset();
        }

        /// <summary>
        /// Scans every LogicRole and keeps the last one carrying the Self flag, so the result is
        /// null when no role is the local player.
        /// </summary>
        public static LogicRole QuerySelfLogicRole(SyncLogic syncLogic)
        {
            LogicRole selfRole = null;
            syncLogic.LogicObjMgr.Foreach<LogicRole>(target =>
            {
                if (target.Session.HasFlag(PlayerSession.Flag.Self))
                {
                    selfRole = target;
                }
            });
            return selfRole;
        }

        /// <summary>
        /// Scans render roles whose bound logic object is a LogicRole with the CameraFollow flag;
        /// the last match wins and null means none qualified.
        /// </summary>
        public static RenderRole QueryCameraFollowRole(SyncLogic syncLogic)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "QuerySelfRenderRole");
            RenderRole selfRole = null;
            syncLogic.RenderObjMgr.Foreach<RenderRole>(target =>
            {
                LogicRole logicRole = target.LogicObjectBinding as LogicRole;
                if (logicRole != null &&
                    logicRole.Session.HasFlag(PlayerSession.Flag.CameraFollow))
                {
                    selfRole = target;
                }
            });
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "QuerySelfRenderRole");
            return selfRole;
        }

        /// <summary>
        /// Loads battle configs, refreshes logic-render bindings, and then works in three passes
        /// over all LogicRoles: faction flags, centroid, and initial facing.
        /// </summary>
        public static void ApplySession(SyncLogic syncLogic)
        {
            BattleConfigLoader.Instance.Load();
            syncLogic.TickLogicRenderBindings();
            LogicRole selfRole = QuerySelfLogicRole(syncLogic);
            if (selfRole != null)
            {
                // set faction
                syncLogic.LogicObjMgr.Foreach<LogicRole>(target =>
                {
                    // The self role shares its own faction, so it is flagged Ally too.
                    if (selfRole.Session.Faction == target.Session.Faction)
                    {
                        target.Session.AddFlag(PlayerSession.Flag.Ally);
                    }
                    else
                    {
                        target.Session.AddFlag(PlayerSession.Flag.Enemy);
                    }
                    // SessionInited is called only in this branch, so with no self role no role
                    // gets Ally/Enemy flags or SessionInited.
                    target.SessionInited();
                });
                // The control panel is always put in dual-stick mode, and only if the sync module
                // is loaded.
                InGameSyncWindow.ControlPanelMode mode = InGameSyncWindow.ControlPanelMode.DualStick;
                InGameSyncModule InSync = Module.FindModule<InGameSyncModule>();
                if (InSync != null) { InSync.InitUIMode(mode); }
            }

            // calc center position
            FixVec2 centerPos = new FixVec2();
            int roleCount = 0;
            // Averages initial positions: roles at (0,0), (4,0) and (2,6) sum to (6,6), and
            // dividing by 3 gives a center of (2,2).
            syncLogic.LogicObjMgr.Foreach<LogicRole>(target =>
            {
                centerPos += target.AbilitySystem.InitPosition;
                roleCount++;
            });
            // Guards against dividing by zero when no roles exist; the center then stays at the
            // zero vector.
            if (roleCount != 0)
            {
                // Fix.Ratio(roleCount, 1) turns the integer count into a fixed-point divisor.
                centerPos /= Fix.Ratio(roleCount, 1);
            }

            // set forward
            int selfRobotCount = 0;
            syncLogic.LogicObjMgr.Foreach<LogicRole>(target =>
            {
                // Every role starts aimed from its own spawn toward the centroid, and both move
                // and face directions take that value.
                target.AbilitySystem.InitForward = FixHelper.CalcForward(
                    target.AbilitySystem.InitPosition, centerPos);
                target.MoveForward = target.AbilitySystem.InitForward;
                target.FaceForward = target.AbilitySystem.InitForward;
                if (target.Session.HasFlag(PlayerSession.Flag.LocalRobot))
                {
                    selfRobotCount++;
                }
            });
        }


        /// <summary>
        /// Camera follow runs before the UI update; passing battleStarted as false skips only the
        /// HUD refresh.
        /// </summary>
        public static void TickPostGameSync(SyncLogic syncLogic, bool battleStarted = true)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, nameof(tickCameraFollow));
            tickCameraFollow(syncLogic);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, nameof(tickCameraFollow));
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, nameof(tickUIUpdate));
            tickUIUpdate(syncLogic, battleStarted);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, nameof(tickUIUpdate));
        }

        /// <summary>
        /// Does nothing when no render role has the CameraFollow flag.
        /// </summary>
        private static void tickCameraFollow(SyncLogic syncLogic)
        {
            RenderRole selfRole = QueryCameraFollowRole(syncLogic);
            if (selfRole == null) { return; }
            float azimuth = -35;
            if (selfRole.LogicBinding.Session.Faction == 1)
            {
                azimuth += 180;
            }
            float zenith = 130;
            float distance = 9;
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "CalcCamearFactors");
            float azimuthRad = azimuth * 0.01745329251F;
            float zenithRad = zenith * 0.01745329251F;
            var cameraRelativePosition = new UnityEngine.Vector3(UnityEngine.Mathf.Cos(zenithRad) * UnityEngine.Mathf.Sin(azimuthRad), UnityEngine.Mathf.Sin(zenithRad), UnityEngine.Mathf.Cos(zenithRad) * UnityEngine.Mathf.Cos(azimuthRad));
            var cameraPosition = selfRole.Position + cameraRelativePosition * distance;
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "CalcCamearFactors");

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "SetCamearFactors");
            // The camera is placed over the followed role's x/z at a fixed lift height of 14, with
            // a fixed 70-degree pitch and no yaw.
            cameraPosition = selfRole.Position;
            var y = UnityEngine.Camera.main.transform.position.y;
            const float camLiftHeight = 14f;
            cameraPosition.y = camLiftHeight;
            UnityEngine.Camera.main.transform.eulerAngles = new UnityEngine.Vector3(70f, 0f, 0f);
            UnityEngine.Camera.main.transform.position = cameraPosition;
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "SetCamearFactors");
        }

        /// <summary>
        /// Returns before touching any module when there is no self role; each module is looked up
        /// on every call and skipped if it is not loaded.
        /// </summary>
        public static void tickUIUpdate(SyncLogic syncLogic, bool battleStarted)
        {
            LogicRole selfRole = QuerySelfLogicRole(syncLogic);
            if (selfRole == null) { return; }
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "InGameSyncModule.UpdateUI");
            {
                InGameSyncModule InSync = Module.FindModule<InGameSyncModule>();
                if (InSync == null) { }
                else InSync.UpdateUI(selfRole);
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "InGameSyncModule.UpdateUI");
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "InGameUIModule.UpdateUI");
            {
                InGameUIModule InUI = Module.FindModule<InGameUIModule>();
                if (InUI == null) { }
                else InUI.UpdateUI(selfRole);
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "InGameUIModule.UpdateUI");
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Battle, "SyncLogicHudModule.Refresh");
            // The HUD module is refreshed only once the battle has started.
            if (battleStarted)
            {
                SyncLogicHudModule module = Module.FindModule<SyncLogicHudModule>();
                if (module == null) { }
                else module.Refresh(syncLogic);
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Battle, "SyncLogicHudModule.Refresh");
        }
    }
}
