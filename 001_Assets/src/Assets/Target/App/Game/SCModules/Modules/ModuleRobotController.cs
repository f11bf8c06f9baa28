/*
 * Runs AI behavior for the locally simulated robot players in a synced match. InitWithPlayers sets
 * up the behaviac workspace and registers every session flagged LocalRobot, creating one AIPlayer
 * per session and storing it by player ID. After the workspace is initialized, OnUpdate feeds it
 * Unity's frame count and time and updates each enabled AIPlayer. OnUnload destroys the AI
 * players, clears both maps, shuts down the workspace and resets the shared AI controller.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Basic;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using DALRITRO.App;
using DALRITRO.Network.Http;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using Target.App.Game.SCGenerated;
using Target.App.Game.Views;
using Assets.Target.App.Game.Windows;
using Assets.Target.App.Game.Controllors;
using Assets.Target.Common.Controllers;
using System.Linq;

namespace Assets.Target.App.Game.Modules
{
    [Window(typeof(RobotControllerWindow), false)]
    public class RobotControllerModule : Module
    {
        #region Temporary
        SyncLogic mSyncLogic;
        protected behaviac.Workspace mBehaviorWS = new behaviac.Workspace();
        /// <summary>
        /// Registered robot sessions by player ID. An ID is added here only after its AIPlayer has
        /// been created and loaded.
        /// </summary>
        protected Dictionary<int, PlayerSession> mRobotUsers = new Dictionary<int, PlayerSession>();
        /// <summary>
        /// AIPlayer instances by player ID; OnUpdate, GetRobots and GetRobotByID read from this
        /// map.
        /// </summary>
        protected Dictionary<int, AIPlayer> mRobotUsePlayerMapping = new Dictionary<int, AIPlayer>();

        #region log

        protected void Log(string format, params object[] para)
        {
        }

        #endregion log

        #endregion Temporary
        protected override void OnLoad()
        {
            base.OnLoad();
            SCLogger.Log("<color=#00FFFF>{0}.OnLoaded</color>", GetType().Name);
        }
        protected override void OnUpdate(float deltaTime)
        {
            // Robots are not updated until TryInit has initialized the workspace, so updates
            // before InitWithPlayers do nothing.
            base.OnUpdate(deltaTime);
            if (mBehaviorWS.IsInited)
            {
                mBehaviorWS.FrameSinceStartup = UnityEngine.Time.frameCount;
                mBehaviorWS.TimeSinceStartup = UnityEngine.Time.time;
                foreach (var item in mRobotUsePlayerMapping)
                {
                    var player = item.Value;
                    if (player == null || !player.Enabled) continue;
                    player.Update(deltaTime);
                }
            }
        }
        public List<AIPlayer> GetRobots()
        {
            return mRobotUsePlayerMapping.Values.ToList();
        }
        /// <summary>
        /// The byte ID widens to the int key; an unknown ID returns null.
        /// </summary>
        public AIPlayer GetRobotByID(byte playerID)
        {
            AIPlayer result = null;
            mRobotUsePlayerMapping.TryGetValue(playerID, out result);
            return result;
        }
        /// <summary>
        /// Returns how many sessions became robots. Human sessions and sessions whose AI failed to
        /// load do not count.
        /// </summary>
        public int InitWithPlayers(SyncLogic syncLogic)
        {
            Log("InitWithPlayers.start");
            mSyncLogic = syncLogic;

            // Init behaviac
            mBehaviorWS.IsExecAgents = false;
            mBehaviorWS.FileFormat = behaviac.Workspace.EFileFormat.EFF_cs;
            behaviac.Config.IsLogging = false;//关闭日志

            behaviac.Config.IsLoggingFlush = false;
            behaviac.Config.IsSocketing = false;
            // The workspace flags above are set before TryInit so that initialization uses them.
            mBehaviorWS.TryInit();

            int cnt = 0;
            var iter = syncLogic.SessionMgr.Sessions.GetEnumerator();
            while (iter.MoveNext())
            {
                var player = iter.Current;
                if (addPlayer(player))
                {
                    cnt++;
                }
            }
            Log("InitWithPlayers[{0}/{1}]", cnt, syncLogic.SessionMgr.Sessions.Count);
            Log("InitWithPlayers.end");
            return cnt;
        }
        /// <summary>
        /// Ignores sessions without the LocalRobot flag. For a session already registered, it only
        /// reports a change and returns false, so a repeated call does not create a second AI.
        /// </summary>
        public bool addPlayer(PlayerSession player)
        {
            if (!player.HasFlag(PlayerSession.Flag.LocalRobot))
                return false;

            if (!mRobotUsers.ContainsKey(player.ID))
            {
                if (onRobotPlayerAdded(player))
                {
                    mRobotUsers.Add(player.ID, player);
                    return true;
                }
                else
                {
                    return false;

                }
            }
            else
            {
                onRobotPlayerChanged(player);
                return false;
            }
        }
        protected void removePlayer(PlayerSession player)
        {
            if (mRobotUsers.Remove(player.ID))
            {
                onRobotPlayerRemoved(player);
            }
        }
        protected bool onRobotPlayerAdded(PlayerSession player)
        {
            Log("onRobotPlayerAdded:{0}", player.ID);
            AIPlayer playerController = null;
            if (!mRobotUsePlayerMapping.TryGetValue(player.ID, out playerController))
            {
                // each difficult corresponding to one behavior
                var behaviorName = "NewBehavior_1";
                
                // level is 1 when there is no HTTP session. Otherwise Mathf.Lerp clamps points/50
                // to [0,1] and maps it to [0,2.8], and the int cast truncates it. For example, 25
                // points give 1.4, so AILevel 1, and 50 or more points give 2.8, so AILevel 2.
                // Ally robots first multiply the points by a random factor between 1 and 2.
                var level = 1.0f;
                if (HttpClient.singleton.Session != null)
                {
                    float myPoints = HttpClient.singleton.Session.Points;
                    if (player.HasFlag(PlayerSession.Flag.Ally))
                    {
                        myPoints *= UnityEngine.Random.Range(1.0f, 2.0f);
                    }
                    level = UnityEngine.Mathf.Lerp(0.0f, 2.8f, myPoints / 50.0f);
                }
                playerController = new AIPlayer(mSyncLogic, player, behaviorName, true);
                playerController.AILevel = (int)level;
                // A session with no role gets no AI, and the method returns false so the session
                // is not registered.
                if (playerController.GetRole() == null)
                    return false;
                if (playerController.Load())
                {
                    mRobotUsePlayerMapping[player.ID] = playerController;
                    return true;
                }
                else
                {
                    SCLogger.LogError("Cannot load behavior[{0}]", behaviorName);
                }
            }
            // An ID that already has an AIPlayer also ends here with false.
            return false;
        }
        protected void onRobotPlayerChanged(PlayerSession player)
        {
            Log("onRobotPlayerChanged:{0}", player.ID);
        }
        /// <summary>
        /// Destroys the AI but leaves its entry in mRobotUsePlayerMapping; reset clears that map
        /// afterwards.
        /// </summary>
        protected void onRobotPlayerRemoved(PlayerSession player)
        {
            AIPlayer playerController = null;

            if (mRobotUsePlayerMapping.TryGetValue(player.ID, out playerController))
            {
                playerController.Destory();
            }

            Log("onRobotPlayerRemoved:{0}", player.ID);
        }
        protected void reset()
        {
            // ToArray takes a snapshot, because removePlayer deletes from mRobotUsers while the
            // loop runs, and removing from the live dictionary during enumeration would throw.
            foreach (var pair in mRobotUsers.ToArray())
            {
                removePlayer(pair.Value);
            }
            mRobotUsers.Clear();
            mRobotUsePlayerMapping.Clear();
            if (mBehaviorWS.IsInited)
            {
                mBehaviorWS.Cleanup();
                mBehaviorWS.Dispose();
            }

            AIPlayerController.singleton.Reset();
        }
        protected override void OnUnload()
        {
            base.OnUnload();
            SCLogger.Log("<color=#00FF00>{0}.OnUnload</color>", GetType().Name);
            reset();
        }
    }
}
