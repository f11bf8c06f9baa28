/*
 * Shows ink painting statistics during a battle. These are the paint and batch totals for each
 * InkCanvas, taken from PaintController.Singleton.PaintStatistic, and the tile split between the
 * local side and the enemy, taken from PaintManagerModule. The buttons reset those counters, reset
 * paint on every loaded InkCanvas, raise a quit-battle alert or hide the window.
 */
namespace PrinoVio
{
    using System;
    using System.Collections.Generic;
    using Assets.Target.App.Game.Modules;
    using Target.App.Game.Views;
    using Assets.Target.Common.Tools;
    using selritor.sync.controllers.game.actors.role;
    using Es.InkPainter;
    using DALRITRO.View;
    using UnityEngine;
    using CyneTra;

public class PaintWindow : RenderWindow
{
    protected override void OnRender()
    {
        base.OnRender();

        Dictionary<InkCanvas, PaintController.PaintCounter> dic = PaintController.Singleton.PaintStatistic;

        GUILayout.BeginHorizontal();
        GUILayout.Label("InkCanvas");
        GUILayout.Label(string.Format(":{0}/{1}", "喷涂", "合批"));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        PaintManagerModule module = DALRITRO.App.Module.FindModule<PaintManagerModule>();

        GUILayout.Label("地块数");
        float ratio = module.GetBattleTileRatio(LogicRole.Self);
        // The ratio is truncated to an int and shown as the enemy share, with 100 minus it as the
        // local share; e.g. 37.8 gives 我：敌=63%：37%.
        int percentage = (int)ratio;
        GUILayout.Label(string.Format(":我：敌={0}%：{1}%", 100-percentage, percentage));

        GUILayout.EndHorizontal();
        
        foreach (KeyValuePair<InkCanvas, PaintController.PaintCounter> item in dic) {
            GUILayout.BeginHorizontal();
            GUILayout.Label(item.Key.name);
            GUILayout.Label(string.Format(":{0}/{1}", item.Value.Paint.Sum, item.Value.Batch.Sum ));
            GUILayout.EndHorizontal();
        }

        if (GUILayout.Button("清空日志")) {
            Dictionary<InkCanvas, PaintController.PaintCounter> statistic = PaintController.Singleton.PaintStatistic;
            // Only the counters are reset; the canvases stay in the dictionary.
            foreach (KeyValuePair<InkCanvas, PaintController.PaintCounter> item in statistic) {
                item.Value.Paint.Reset();
                item.Value.Batch.Reset();
            }
        }

        if (GUILayout.Button("清理画布")) {
            // FindObjectsOfType returns only active loaded objects, so inactive canvases keep
            // their paint.
            InkCanvas[] cans = UnityEngine.Object.FindObjectsOfType<InkCanvas>();
            foreach (InkCanvas item in cans) {
                item.ResetPaint();
            }
        }

        if (GUILayout.Button("退出绘制场景"))
        {
            AlertWindow alert = AlertWindow.Create<AlertWindow>(null);
            alert.SetButtonText(AlertWindow.AlertButton.Positive, "Quit Now");
            // Only the positive button quits, by calling QuitBattle(true) on the battle module;
            // any other button does nothing here.
            alert.ShowAlert("Network Disconnected. The battle has ended.", delegate (AlertWindow.AlertButton button) {
                if (button == AlertWindow.AlertButton.Positive) {
                    DALRITRO.App.Module.FindModule<BattleControllerModule>().QuitBattle(true);
                }
            });
        }

        if (GUILayout.Button("<color=white>关闭</color>"))
        {
            Hide();
        }
    }
}
}
