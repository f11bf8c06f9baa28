using System.Collections.Generic;
using com.selritor.moba.entitys;
using Target.App.Game.Views;
using UnityEngine;
using DALRITRO.Basic.Logging;
using Assets.Target.App.Game.Systems.Net;

namespace Assets.Target.App.Game.Systems.Battle.Controllers
{
    /// <summary>
    /// 战斗准备。
    /// </summary>
    public class BattlePrepareController
    {
        /// <summary>
        /// The prepared go battle delay.
        /// </summary>
        private static readonly float PREPARED_GO_BATTLE_DELAY = 1f;

        /// <summary>
        /// 加载完成。
        /// </summary>
        private System.Action mAllPlayersPrepared;

        /// <summary>
        /// The go battle delay.
        /// </summary>
        protected float mGoBattleDelay;

        /// <summary>
        /// The tick time counter.
        /// </summary>
        protected float mTickTimeCounter;

        /// <summary>
        /// 玩家状态列表。
        /// </summary>
        private Dictionary<int, PlayerPrepareState> mPlayerStateMap = new Dictionary<int, PlayerPrepareState>();

        /// <summary>
        /// The prepared player count.
        /// </summary>
        protected int mPreparedPlayerCount;
        protected bool mDebug;

        /// <summary>
        /// The m_ battle prepare view.
        /// </summary>
        private BattlePrepareView m_BattlePrepareView;

        /// <summary>
        /// The m_ battle room agent.
        /// </summary>
        private BattleRoomAgent m_BattleRoomAgent;

        /// <summary>
        /// 战斗准备状态
        /// </summary>
        protected class PlayerPrepareState
        {
            /// <summary>
            /// Gets or sets the user.
            /// </summary>
            /// <value>The user.</value>
            public MMO_User User { set; get; }
            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="PlayerPrepareState"/> is prepared.
            /// </summary>
            /// <value><c>true</c> if prepared; otherwise, <c>false</c>.</value>
            public bool Prepared { set; get; }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="PlayerPrepareState"/> is sended.
            /// </summary>
            /// <value><c>true</c> if sended; otherwise, <c>false</c>.</value>
            public bool Sended { set; get; }

            /// <summary>
            /// Gets or sets the sended time.
            /// </summary>
            /// <value>The sended time.</value>
            public float SendedTime { set; get; }

            /// <summary>
            /// Timeouts the specified now.
            /// </summary>
            /// <returns><c>true</c>, if out was timeoued, <c>false</c> otherwise.</returns>
            /// <param name="now">Now.</param>
            public bool Timeout(float now)
            {
                // The test is strictly more than 3 seconds. For example, sent at 10.0 gives false
                // at 13.0 and true at 13.5.
                if (now - SendedTime > 3)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BattlePrepareController"/> class.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="agent">Agent.</param>
        public BattlePrepareController(BattlePrepareView view, BattleRoomAgent agent)
        {
            m_BattlePrepareView = view;
            m_BattleRoomAgent = agent;
        }

        /// <summary>
        /// Log the specified format and para.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="para">Para.</param>
        protected void Log(string format, params object[] para)
        {
            // The rich-text color tag shows these lines in cyan in the Unity console.
            SCLogger.Log("<color=#00FFFF>{0}:{1}</color>", GetType().Name, string.Format(format, para));
        }

        /// <summary>
        /// Release this instance.
        /// </summary>
        public void Release()
        {
            // Reset empties the player map, so a later Update sends no requests and does not read
            // the cleared agent.
            Reset();
            if (m_BattlePrepareView != null)
            {
                m_BattlePrepareView.Close();
            }
            m_BattleRoomAgent = null;
        }


        /// <summary>
        /// Processs the robot once.
        /// </summary>
        protected void processRobotOnce()
        {
            // Requests loading only for users whose getParentid equals the local player's id. At
            // most one request goes out per call, because of the break. A user that is not
            // prepared gets another request only after Timeout.
            var curTime = Time.time;
            foreach (var player in mPlayerStateMap)
            {
                if (player.Value.User.getParentid() == m_BattleRoomAgent.PlayerSelf.getId())
                {
                    if (!player.Value.Prepared && (player.Value.Sended == false || player.Value.Timeout(curTime)))
                    {
                        NetworkHelper.SFS_RequestBattleLoaded(player.Value.User.getId());
                        player.Value.Sended = true;
                        player.Value.SendedTime = curTime;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Update the specified deltaTime.
        /// </summary>
        /// <param name="deltaTime">Delta time.</param>
        public void Update(float deltaTime)
        {
            // The go-battle delay only accumulates once every player is prepared, or in debug
            // mode, which starts without waiting.
            if (mDebug || isAllPlayersPrepared())
            {
                mGoBattleDelay += deltaTime;
            }

            mTickTimeCounter += deltaTime;
            // Ticks every 0.05 s, and the leftover is kept by subtracting. For example, a delta of
            // 0.08 sends one request and leaves 0.03. Larger deltas still give at most one tick
            // per Update.
            float processTime = 0.05f;
            if (mTickTimeCounter >= processTime)
            {
                mTickTimeCounter -= processTime;
                if (!isAllPlayersPrepared())
                {
                    //从机器人开始请求加载
                    processRobotOnce();
                }
            }

            // After 1 s of delay the callback fires once. Reset then clears the callback, the
            // players and debug mode. Since an empty map is never all-prepared, nothing more
            // happens until the next ShowAndWaiting.
            if (mGoBattleDelay >= PREPARED_GO_BATTLE_DELAY)
            {
                if (mAllPlayersPrepared != null)
                {
                    mAllPlayersPrepared();
                }
                Reset();
            }
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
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
        /// Determines whether all the players are prepared.
        /// </summary>
        /// <returns><c>true</c> if this instance is all players prepared; otherwise, <c>false</c>.</returns>
        protected bool isAllPlayersPrepared()
        {
            // An empty player list never counts as prepared, so without debug mode the battle
            // never starts.
            if (mPlayerStateMap.Count <= 0)
            {
                return false;
            }
            return mPreparedPlayerCount == mPlayerStateMap.Count;
        }

        /// <summary>
        /// Shows the and waiting.
        /// </summary>
        /// <param name="callbackAllPlayerPrepared">Callback all player prepared.</param>
        /// <param name="players">Players.</param>
        public void ShowAndWaiting(System.Action callbackAllPlayerPrepared, List<MMO_User> players, MMO_User myself, bool debug)
        {
            Log("ShowAndWaiting");
            // Reset comes first so that state from an earlier wait is dropped. A duplicate id in
            // players is logged and stored once, but the view still receives the full list.
            this.Reset();
            mDebug = debug;
            mAllPlayersPrepared = callbackAllPlayerPrepared;
            foreach (var user in players)
            {
                PlayerPrepareState player = null;
                if (!mPlayerStateMap.TryGetValue(user.getId(), out player))
                {
                    player = new PlayerPrepareState();
                    player.User = user;
                    mPlayerStateMap.Add(user.getId(), player);
                }
                else
                {
                    Log("Battle prepare found existing user:{0}", user.dump());
                }
            }
            m_BattlePrepareView.InitUsers(players, myself);
        }

        /// <summary>
        /// Sets the player prepared.
        /// </summary>
        /// <param name="playerId">Player identifier.</param>
        public void SetPlayerPrepared(int playerId)
        {
            PlayerPrepareState player = null;
            if (mPlayerStateMap.TryGetValue(playerId, out player))
            {
                // The count is incremented only on the first report for a player, so repeated
                // reports do not push it past the map size.
                if (!player.Prepared)
                {
                    mPreparedPlayerCount += 1;
                }
                player.Prepared = true;
                m_BattlePrepareView.SetUserHeaderAsLoaded(playerId);
                Log("User:{0}({1}) is prepared", player.User.DisplayName, player.User.getId());
            }
            else
            {
                // An unknown id is only logged and does not affect the count.
                Log("Battle prepare set prepared found not exist user id:{0}", playerId);
            }
        }
    }
}
