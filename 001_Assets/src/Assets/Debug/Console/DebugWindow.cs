/*
 * Debug toolbox window. Its render pass draws buttons that flip shared DebugToggles flags, switch
 * the scene's blocker between view and data-only modes, and deliberately throw or stall for
 * testing. The device-info button sets a local flag, and while that flag is set showDeviceInfo
 * draws a device table on every later pass until its back button clears it.
 */
using System.Threading;

namespace PrinoVio
{
    using System.Collections.Generic;
    using Assets.Target.App.Game.Modules;
    using Assets.Target.Common.Tools;
    using DALRITRO.Basic.BundleResource;
    using DALRITRO.UnityExtention;
    using DALRITRO.View;
    using UnityEngine;

/// <summary>
/// 调试工具箱，提供调试功能开关。集中管理工具开关，提供可定制开发模式及RELEASE模式等
/// </summary>
public class DebugWindow : RenderWindow
{
    protected bool mShowDeviceInfo = false;

    protected override void OnRender()
    {
        base.OnRender();

        // 查看系统设备信息
        if (GUILayout.Button("显示设备信息"))
        {
            mShowDeviceInfo = true;
        }
        // Called on every pass, not only when the button is pressed, so the table stays visible
        // across frames while mShowDeviceInfo is true.
        showDeviceInfo();

        // 显示隐藏寻路地格
        if (GUILayout.Button(DebugToggles.ShowAStarGrid ? "隐藏寻路地格" : "显示寻路地格"))
        {
            DebugToggles.ShowAStarGrid = !DebugToggles.ShowAStarGrid;

            // The flag is flipped first, so this branch sees the new value: turning the grid on
            // puts the blocker into View mode, and turning it off puts it back into DataOnly. If
            // no object named blocker exists, only the flag changes.
            if (DebugToggles.ShowAStarGrid)
            {
                // 显示地图行走格
                GameObject go = Agent.scenes.GetGameObject("blocker");
                if (go != null)
                {
                    var blocker = go.GetComponent<BlockerBehavior>();
                    // 更改工作为显示地格模式
                    blocker.changeWorkingMode(BlockerBehavior.WorkingMode.View);
                }
            }
            else
            {
                GameObject go = Agent.scenes.GetGameObject("blocker");
                if (go != null)
                {
                    var blocker = go.GetComponent<BlockerBehavior>();
                    // 更改工作为渲染模式
                    blocker.changeWorkingMode(BlockerBehavior.WorkingMode.DataOnly);
                }
            }
        }

        // 显示/关闭绘制地图格数
        if (GUILayout.Button("显示/关闭喷涂地格显示"))
        {
            DebugToggles.ShowPaintingGrid = !DebugToggles.ShowPaintingGrid;
        }

        // 模拟崩溃
        if (GUILayout.Button("模拟空指针崩溃"))
        {
            string foo = null;
            // Calling a method on a null string throws NullReferenceException here on purpose.
            foo.Remove(-10);
        }

        // 模拟卡顿
        if (GUILayout.Button("模拟2秒卡顿"))
        {
            // Blocks the thread running this render pass for 2000 ms, so the whole frame stalls.
            Thread.Sleep(2000);
        }
    }

    protected void showDeviceInfo()
    {
        if (!mShowDeviceInfo)
            return;

        if (GUILayout.Button("返回"))
        {
            mShowDeviceInfo = false;
            return;
        }

        GUILayout.BeginVertical();

        Dictionary<string, string> device_info = DeviceExtension.GetDeviceInfo();
        foreach (var kvp in device_info)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(kvp.Key);
            GUILayout.Label(kvp.Value);
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();
    }
}
}
