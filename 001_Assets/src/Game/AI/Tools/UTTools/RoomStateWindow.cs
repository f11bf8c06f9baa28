/*
 * A debug window redrawn every frame with immediate-mode GUILayout. It shows battle-room
 * connection and user count, scene visibility toggles while in battle, frame-sync timing from
 * whichever sync logic is found, and latency and message statistics. Toggle values are kept in
 * fields because GUILayout returns the new value on each call and keeps no state of its own.
 * Modules and singletons are looked up on every render, so a section whose source is absent is
 * simply not drawn.
 */
using System.Collections.Generic;
using Assets.Target.App.Game.Modules;
using DALRITRO.Basic.Statistic;
using DALRITRO.Network;
using DALRITRO.View;
using UnityEngine;

namespace PrinoVio
{
	public class RoomStateWindow : RenderWindow
	{
		/// <summary>
		/// Zero selects the sent-message details and any other value selects received ones; it is
		/// set by the two-button selection grid.
		/// </summary>
		private int mSendRecieveToggleIndex;
		/// <summary>
		/// These flags start true, so static scene items, windows and the minimap stay enabled on
		/// the first in-battle frame.
		/// </summary>
		private bool mShowStaticSceneItems = true;
		private bool mShowWindow = true;
		private bool mShowMiniMap = true;

		public RoomStateWindow() { }

		protected override void OnRender()
		{
			base.OnRender();

			// This is null when no battle module is registered; the frame-sync section checks it
			// again to choose its source.
			var battle = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.BattleControllerModule>();
			if( null != battle )
			{
				GUILayout.Label( $"房间状态:{(BattleRoomAgent.singleton.IsConnected ? "已连接" : "未连接")}" );
				GUILayout.Label( $"用户个数:{BattleRoomAgent.singleton.UserCount}" );

				if( battle.IsInBattle )
				{
					mShowStaticSceneItems = GUILayout.Toggle( mShowStaticSceneItems, "显示场景静态元素" );
					// Each setting is applied on every frame, not only when it changes, so the
					// scene follows the toggle on every render.
					Assets.Target.App.Game.Utils.SceneHelper.SetSceneStaticItemsEnable( mShowStaticSceneItems );
					mShowWindow = GUILayout.Toggle( mShowWindow, "显示所有窗口" );
					Assets.Target.App.Game.Utils.SceneHelper.SetWindowEnable( mShowWindow );

					mShowMiniMap = GUILayout.Toggle( mShowMiniMap, "显示小地图" );
					Assets.Target.App.Game.Utils.SceneHelper.SetMiniMapCameraEnable( mShowMiniMap );
				}
			}

			if( Assets.Target.Common.Tools.DebugToggles.UserFrameSync )
			{
				// The battle's sync logic is preferred, and the test module is used only when
				// there is no battle module. If the battle's logic is not the debuggable type, the
				// cast gives null and the section is hidden without trying the test module.
				DALRITRO.Sync.SyncLogicDebugable syncLogic = null;
				var smtSyncLogic = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.SyncLogicTestModule>();
				if( null != battle )
				{
					syncLogic = battle.SyncLogic as DALRITRO.Sync.SyncLogicDebugable;
				}
				else if( null != smtSyncLogic )
				{
					syncLogic = smtSyncLogic.SyncLogic as DALRITRO.Sync.SyncLogicDebugable;
				}
				if( null != syncLogic )
				{
					var ctx = syncLogic.Context;
					if( GUILayout.Button( "请求结束游戏" ) )
					{
						ctx.Sender.RequestGameState( com.selritor.moba.entitys.GMCommand.Over, "手动请求结束" );
					}
					// Fixed-point timer values are cast to float and shown with three decimals;
					// for example, 0.03333 displays as 0.033.
					GUILayout.Label( $"逻辑帧计时器:{((float)ctx.LogicTimer).ToString("0.000")}/{((float)ctx.LogicFrameDuration).ToString("0.000")}" );
					GUILayout.Label( $"收到回合帧:{ctx.TurnDataMgr.LastTurnID}" );
					GUILayout.Label( $"处理回合帧:{ctx.TurnFrameID}" );
					GUILayout.Label( $"延迟回合数:{ctx.LagTurnCount}" );
					GUILayout.Label( $"当前逻辑帧:{ctx.LogicFrameID}" );
					GUILayout.Label( $"当前逻辑对象数:{ctx.LogicObjectMgr.Count}" );
					GUILayout.Label( $"当前渲染对象数:{ctx.RenderObjectMgr.Count}" );
				}
			}

			// When there are no statistics, every latency and message label and the detail list
			// are skipped.
			if( BattleRoomAgent.singleton.Statistic != null )
			{
				GUILayout.Label( $"乒乓次数：{BattleRoomAgent.singleton.Statistic.DelayStatistic.Count}" );
				GUILayout.Label( $"平均延迟：{BattleRoomAgent.singleton.Statistic.DelayStatistic.Avg}ms" );
				GUILayout.Label( $"延迟范围：[{BattleRoomAgent.singleton.Statistic.DelayStatistic.Min},{BattleRoomAgent.singleton.Statistic.DelayStatistic.Max}]ms" );
				GUILayout.Label( $"发送指令数:{BattleRoomAgent.singleton.Statistic.SendStatistic.Count}" );
				GUILayout.Label( $"接收指令数:{BattleRoomAgent.singleton.Statistic.RecieveStatistic.Count}" );

				if( GUILayout.Button( "清空指令统计" ) )
				{
					BattleRoomAgent.singleton.Statistic.ResetMessageDetail();
				}

				mSendRecieveToggleIndex = GUILayout.SelectionGrid( mSendRecieveToggleIndex, new string[] { "发送", "接收" }, 2 );

				// The list defaults to sent details and switches to received when the grid index
				// is 1.
				Dictionary<string, FloatCounter> msgs = BattleRoomAgent.singleton.Statistic.SendMessageDetails;
				if( 0 != mSendRecieveToggleIndex )
				{
					msgs = BattleRoomAgent.singleton.Statistic.RecieveMessageDetails;
				}

				GUILayout.BeginVertical();
				// One row per message name, showing its count.
				foreach( var pair in msgs )
				{
					GUILayout.BeginHorizontal();
					GUILayout.Label( pair.Key );
					GUILayout.Label( $"{pair.Value.Count.ToString()}" );
					GUILayout.EndHorizontal();
				}
				GUILayout.EndVertical();
			}
		}
	}
}
