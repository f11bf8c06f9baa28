/*
 * Draws robot debug controls only while a RobotControllerModule exists: a path-display toggle
 * mirrored into DebugToggles.ShowRobotPath, and a table with one row per robot from GetRobots.
 * Each row shows the name in green for Ally sessions and red otherwise, and an enable toggle for
 * LocalRobot sessions only. When a BattleControllerModule exists, each row also gets a
 * camera-follow toggle that moves the CameraFollow flag onto that robot.
 */
namespace PrinoVio
{
    using System;
    using System.Collections.Generic;
    using Assets.Target.App.Game.Battle;
    using Assets.Target.App.Game.Modules;
    using Assets.Target.Common.Tools;
    using selritor.sync.controllers.game.actors.role;
    using DALRITRO.Sync.Data;
    using DALRITRO.View;
    using UnityEngine;

/// <summary>
/// 机器人视图
/// </summary>
public class RobotStateWindow : RenderWindow
{
    private bool showPath = false;

    protected override void OnRender()
    {
        base.OnRender();

        var module = DALRITRO.App.Module.FindModule<RobotControllerModule>();

        if (module != null)
        {
            showPath = GUILayout.Toggle(showPath, "是否显示行走路径", GUILayout.Width(120));
            // The flag is written on every pass, so while this window renders, its toggle
            // overrides any other change to ShowRobotPath.
            if (showPath)
            {
                DebugToggles.ShowRobotPath = true;
            }
            else
            {
                DebugToggles.ShowRobotPath = false;
            }

            List<AIPlayer> robots = module.GetRobots();

            GUILayout.BeginHorizontal();
            GUILayout.Label("名字", GUILayout.Width(120));
            GUILayout.Label("是否处于激活状态", GUILayout.Width(120));
            GUILayout.Label("是否相机跟随", GUILayout.Width(120));
            GUILayout.EndHorizontal();

            foreach (AIPlayer robot in robots)
            {
                GUILayout.BeginHorizontal();

                String strname;
                if (robot.GetRole().Session.HasFlag(PlayerSession.Flag.Ally))
                {
                    strname = String.Format("<color=#00ff00>{0}:</color>", robot.GetName());
                }
                else
                {
                    strname = String.Format("<color=#ff0000>{0}:</color>", robot.GetName());
                }
                GUILayout.Label(strname, GUILayout.Width(120));

                if (robot.GetRole().Session.HasFlag(PlayerSession.Flag.LocalRobot))
                {
                    // The toggle result is assigned back on every pass, so unticking it sets
                    // robot.Enabled to false directly.
                    robot.Enabled = GUILayout.Toggle(robot.Enabled, "", GUILayout.Width(120));
                }
                else
                {
                    GUILayout.Label("不可停止", GUILayout.Width(120));
                }

                // 是否是相机跟随
                BattleControllerModule battleControllerModule = DALRITRO.App.Module.FindModule<BattleControllerModule>();
                if (battleControllerModule != null)
                {
                    bool isCameraFollow = robot.GetRole().Session.HasFlag(PlayerSession.Flag.CameraFollow);
                    isCameraFollow = GUILayout.Toggle(isCameraFollow, "", GUILayout.Width(120));
                    // The toggle starts from the robot's own flag, so for the robot already
                    // followed, this clears and re-adds the same flag on every pass. Ticking
                    // another robot removes the flag from the current follow role and adds it to
                    // this one. Unticking changes nothing, so following can be moved to another
                    // robot but not switched off.
                    if (isCameraFollow)
                    {
                        RenderRole renderRole = BattleLogicHelper.QueryCameraFollowRole(battleControllerModule.SyncLogic);
                        LogicRole logicRole = renderRole.LogicObjectBinding as LogicRole;
                        logicRole.Session.ClearFlag(PlayerSession.Flag.CameraFollow);
                        robot.GetRole().Session.AddFlag(PlayerSession.Flag.CameraFollow);
                    }
                }

                GUILayout.EndHorizontal();
            }
        }
    }
}
}
