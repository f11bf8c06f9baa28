/*
 * Shows pooled-object counts for two caches: the sync logic's DataCache and
 * BattleRoomAgent.singleton's DataObjectCache. Each cache section becomes an indented row with its
 * object type name and a recycled-running pair. Each heading is drawn even when its source is
 * absent.
 */
namespace PrinoVio
{
    using System;
    using Assets.Target.App.Game.Modules;
    using DALRITRO.Basic.Cache;
    using DALRITRO.Network;
    using DALRITRO.Sync;
    using DALRITRO.View;

    using UnityEngine;
/// <summary>
/// 业务对象视图
/// </summary>
public class ObjectCacheStateWindow : RenderWindow
{
    /// <summary>
    /// 显示缓存状态
    /// </summary>
    protected override void OnRender()
    {
        base.OnRender();

        GUILayout.BeginVertical();

        GUILayout.Label("Sync data:");

        var battleCtrModule = DALRITRO.App.Module.FindModule<BattleControllerModule>();

        SyncLogicDebugable syncLogicDebugable = null;

        var testModule = DALRITRO.App.Module.FindModule<SyncLogicTestModule>();

        // The battle module takes priority: when it exists, the test module is not consulted, even
        // if the battle module's SyncLogic is not a SyncLogicDebugable.
        if (battleCtrModule != null)
        {
            syncLogicDebugable = battleCtrModule.SyncLogic as SyncLogicDebugable;
        }
        else if (testModule != null)
        {
            syncLogicDebugable = testModule.SyncLogic as SyncLogicDebugable;
        }

        // This stays null when neither module is found or the as cast fails on another SyncLogic
        // type, and then only the heading is shown.
        if (syncLogicDebugable != null)
        {

            GUILayout.BeginVertical();
            var action = new Action<ObjectCacheSection>((ObjectCacheSection cache) =>
            {
                GUILayout.BeginHorizontal();

                GUILayout.Space(20);
                GUILayout.Label(cache.CachedObjectType.Name);
                // For example, 3-5 means 3 recycled and 5 running.
                GUILayout.Label(string.Format("{0}-{1}",cache.RecycledCount, cache.RunningCount));

                GUILayout.EndHorizontal();
            });
            syncLogicDebugable.DataCache.Foreach(action);
            GUILayout.EndVertical();
        }


        GUILayout.Space(30);
        GUILayout.Label("Net data:");

        if (BattleRoomAgent.singleton != null)
        {

            GUILayout.BeginVertical();
            var action = new Action<ObjectCacheSection>((ObjectCacheSection cache) =>
            {
                GUILayout.BeginHorizontal();

                GUILayout.Space(20);
                GUILayout.Label(cache.CachedObjectType.Name);
                GUILayout.Label(string.Format("{0}-{1}", cache.RecycledCount, cache.RunningCount));

                GUILayout.EndHorizontal();
            });
            BattleRoomAgent.singleton.DataObjectCache.Foreach(action);
            GUILayout.EndVertical();
        }


        GUILayout.EndVertical();
    }
}
}
