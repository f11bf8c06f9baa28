/*
 * Drives the battle-preparation screen. ShowAndWaiting registers the players and a completion
 * callback, SetPlayerPrepared marks players as loaded, and OnUpdate polls every frame. While
 * anyone is unprepared, each PROCESS_INTERVAL it sends at most one load request for a player whose
 * parent id is the local player's, resending after SEND_TIMEOUT. Once everyone is prepared, or
 * debug is set, it waits PREPARED_GO_BATTLE_DELAY seconds, clears its state and invokes the
 * callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.selritor.moba.entitys;
using DALRITRO.App;
using DALRITRO.Network;
using DALRITRO.Basic.Logging;
using Target.App.Game.Views;

namespace Assets.Target.App.Game.Modules
{
    /// <summary>
    /// 战斗准备(模块架构): 显示双方玩家头像, 等待全部玩家载入完成。
    /// 与系统架构的 BattlePrepareController 同一流程, 房间代理为 BattleRoomAgent.singleton。
    /// </summary>
    [Window(typeof(BattlePrepareView), true)]
    public class BatllePrepareModule : Module
    {
        /// <summary>
        /// 全部载入后进入战斗的延迟
        /// </summary>
        private static readonly float PREPARED_GO_BATTLE_DELAY = 1f;

        /// <summary>
        /// 载入请求的处理间隔
        /// </summary>
        private static readonly float PROCESS_INTERVAL = 0.05f;

        /// <summary>
        /// 载入请求的重发间隔
        /// </summary>
        private static readonly float SEND_TIMEOUT = 3f;

        /// <summary>
        /// Per-player progress. Sended and SendedTime record the last load request made for that
        /// player, and Prepared is set only by SetPlayerPrepared.
        /// </summary>
        protected class PlayerPrepareState
        {
            public MMO_User User { set; get; }
            public bool Prepared { set; get; }
            public bool Sended { set; get; }
            public float SendedTime { set; get; }
        }

        private BattlePrepareView mView;
        /// <summary>
        /// Non-null only from ShowAndWaiting until the callback fires or Reset runs; OnUpdate does
        /// nothing while it is null.
        /// </summary>
        private Action mAllPlayersPrepared;
        private Dictionary<int, PlayerPrepareState> mPlayerStateMap = new Dictionary<int, PlayerPrepareState>();
        protected int mPreparedPlayerCount;
        protected float mGoBattleDelay;
        protected float mTickTimeCounter;
        protected bool mDebug;

        protected void Log(string format, params object[] para)
        {
            SCLogger.Log("<color=#00FFFF>{0}:{1}</color>", GetType().Name, string.Format(format, para));
        }

        protected override void OnLoad()
        {
            // Null when the window is not a BattlePrepareView; every view call below checks for
            // that.
            mView = m_window as BattlePrepareView;
        }

        protected override void OnUnload()
        {
            // Dropping the callback here means it can never fire after the module unloads.
            Reset();
            mView = null;
        }

        public void Reset()
        {
            mGoBattleDelay = 0;
            mAllPlayersPrepared = null;
            mPlayerStateMap.Clear();
            mDebug = false;
            mPreparedPlayerCount = 0;
            mTickTimeCounter = 0;
        }

        /// <summary>
        /// 显示玩家并等待全部载入, 全部载入(或调试)后回调
        /// </summary>
        public void ShowAndWaiting(Action callbackAllPlayerPrepared, List<MMO_User> players, MMO_User myself, bool debug)
        {
            Log("ShowAndWaiting");
            // Clears any earlier session first, so a second call replaces the previous callback
            // and player list.
            Reset();
            mDebug = debug;
            mAllPlayersPrepared = callbackAllPlayerPrepared;
            foreach (var user in players)
            {
                if (!mPlayerStateMap.ContainsKey(user.getId()))
                {
                    PlayerPrepareState player = new PlayerPrepareState();
                    player.User = user;
                    mPlayerStateMap.Add(user.getId(), player);
                }
                else
                {
                    Log("Battle prepare found existing user:{0}", user.dump());
                }
            }

            if (mView != null)
            {
                mView.InitUsers(players, myself);
            }
        }

        /// <summary>
        /// 玩家载入完成
        /// </summary>
        public void SetPlayerPrepared(int playerId)
        {
            PlayerPrepareState player = null;
            if (mPlayerStateMap.TryGetValue(playerId, out player))
            {
                if (!player.Prepared)
                {
                    player.Prepared = true;
                    mPreparedPlayerCount += 1;
                }
                if (mView != null)
                {
                    mView.SetUserHeaderAsLoaded(playerId);
                }
                Log("User:{0}({1}) is prepared", player.User.DisplayName, player.User.getId());
            }
            else
            {
                Log("Battle prepare set prepared found not exist user id:{0}", playerId);
            }
        }

        protected bool isAllPlayersPrepared()
        {
            if (mPlayerStateMap.Count <= 0)
            {
                // An empty player list never counts as ready, so without debug the callback never
                // fires.
                return false;
            }
            return mPreparedPlayerCount == mPlayerStateMap.Count;
        }

        /// <summary>
        /// 由本机控制的玩家(自己与自己的机器人)逐个通知房间已载入, 超时未确认则重发
        /// </summary>
        protected void processRobotOnce()
        {
            MMO_User self = BattleRoomAgent.singleton.PlayerSelf;
            if (self == null)
            {
                return;
            }

            var curTime = Time.time;
            foreach (var player in mPlayerStateMap.Values)
            {
                // Skips players already prepared, and players whose parent id is not the local
                // player's id.
                if (player.Prepared || player.User.getParentid() != self.getId())
                {
                    continue;
                }

                // Example: a request sent at Time.time 10 is resent on the first tick after 13.
                if (player.Sended == false || curTime - player.SendedTime > SEND_TIMEOUT)
                {
                    RequestHelper.LoadedBattle(player.User.getId());
                    player.Sended = true;
                    player.SendedTime = curTime;
                    // Stops after one request, so at most one player is sent per tick.
                    break;
                }
            }
        }

        protected override void OnUpdate(float deltaTime)
        {
            if (mAllPlayersPrepared == null)
            {
                return;
            }

            if (mDebug || isAllPlayersPrepared())
            {
                // Accumulates only while debug is set or all players are ready; only Reset zeroes
                // it.
                mGoBattleDelay += deltaTime;
            }

            mTickTimeCounter += deltaTime;
            if (mTickTimeCounter >= PROCESS_INTERVAL)
            {
                // Subtracting the interval instead of zeroing keeps the 0.05 s cadence; a long
                // frame still runs only one step.
                mTickTimeCounter -= PROCESS_INTERVAL;
                if (!isAllPlayersPrepared())
                {
                    processRobotOnce();
                }
            }

            if (mGoBattleDelay >= PREPARED_GO_BATTLE_DELAY)
            {
                // The callback is taken and state is reset before the call, so the callback can
                // start a new ShowAndWaiting without its setup being wiped.
                Action done = mAllPlayersPrepared;
                Reset();
                done();
            }
        }
    }
}
