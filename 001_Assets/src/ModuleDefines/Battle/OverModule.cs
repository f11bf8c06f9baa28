/*
 * Backs the battle result screen. Init must supply the SyncLogic before RecordRoleData or
 * SetBattleResult use it. RecordRoleData takes a snapshot of every logic role's identity.
 * CalculateBattleResult turns the paint manager's two side scores into percentages, reports them
 * to the server and passes them to a callback. SetBattleResult maps red/blue results onto the
 * local player's side, picks the winner or loser music, and fills both window stages. Stage two
 * merges the role snapshot with the server stats and live role counters. QuitBattle and
 * TutorialBattle only forward to other modules.
 */
using System.Collections.Generic;
using com.selritor.moba.entitys;
using SC;
using DALRITRO.App;
using DALRITRO.Network;
using DALRITRO.Sync.Controllers;
using UT_Windows;
using Assets.Target.App.Game.Modules;

namespace UT_Modules
{
    /// <summary>战斗结算界面模块</summary>
    [Window(typeof(OverWindow), true)]
    public class OverModule : Module
    {
        #region 变量声明

        private OverWindow m_OverWindow;
        private SyncLogic m_syncLogic;
        /// <summary>
        /// Filled by RecordRoleData and read by UpdateStage2. If no roles were recorded, stage two
        /// receives empty side lists.
        /// </summary>
        private List<RoleData> m_RoleDataList = new List<RoleData>();

        #endregion

        #region 属性

        /// <summary>
        /// Set only by SetBattleResult and true only when the own side is strictly ahead, so a tie
        /// counts as a loss.
        /// </summary>
        public bool IsWinner
        {
            get;
            private set;
        }

        #endregion

        #region Module 函数

        /// <summary>界面加载</summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            m_OverWindow = m_window as OverWindow;
        }

        #endregion

        #region 公有函数

        public void Init(SyncLogic syncLogic)
        {
            m_syncLogic = syncLogic;
        }

        /// <summary>退出战斗</summary>
        public void QuitBattle()
        {
            var battleModule = DALRITRO.App.Module.FindModule<BattleControllerModule>();
            battleModule.QuitBattle(true);
        }

        public void TutorialBattle()
        {
            var tutorialModule = DALRITRO.App.Module.FindModule<TutorialModule>();
            tutorialModule.StartTutorialBattle();
        }

        /// <summary>收集对战游戏中的角色列表数据接口</summary>
        public void RecordRoleData()
        {
            // Cleared first so that recording again replaces the snapshot instead of duplicating
            // roles.
            m_RoleDataList.Clear();
            m_syncLogic.LogicObjMgr.Foreach<selritor.sync.controllers.game.actors.role.LogicRole>((lRole) =>
           {
               RoleData data = new RoleData();
               data.Id = lRole.Session.ID;
               // The session faction value is cast straight to Faction.
               data.Faction = (Faction)lRole.Session.Faction;
               data.DisplayName = lRole.Session.DisplayName;
               data.Profession = lRole.Session.Profession;
               m_RoleDataList.Add(data);
           });
        }

        /// <summary>展示该界面</summary>
        public void ShowWindow()
        {
            m_OverWindow.Show();
        }

        /// <summary>计算战斗的地图着色结果接口</summary>
        /// <param name="onResult">用于获取战斗结果的委托</param>
        public void CalculateBattleResult(System.Action<float, float> onResult)
        {
            //地图着色结果计算
            var paintManager = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.PaintManagerModule>();
            if (paintManager == null)
            {
                DALRITRO.Basic.Logging.SCLogger.LogError("Cannot find Paint manager");
                return;
            }

            int scoreOne = 0;
            int scoreTwo = 0;
            int scoreTotal = 0;

            // The returned bool decides whether anything is reported. scoreTotal is only logged.
            if (paintManager.GetBattleResult(out scoreOne, out scoreTwo, out scoreTotal))
            {                
                DALRITRO.Basic.Logging.SCLogger.Log("比赛结果本地原始 myside = {0}/{2}  otherside = {1}/{2}", scoreOne, scoreTwo, scoreTotal);
                float mySideResult = 0;
                float otherSideResult = 0;
                // When both scores are zero, both percentages stay 0, which avoids dividing by
                // zero.
                if (scoreOne + scoreTwo != 0)
                {
                    // Own share as a percentage rounded to two decimals: scores 30 and 50 give
                    // 30/80 = 0.375, times 10000 gives 3750, and times 0.01 gives 37.5, leaving
                    // 62.5 for the other side.
                    mySideResult = UnityEngine.Mathf.RoundToInt(scoreOne * 1f / (scoreOne + scoreTwo) * 100 * 100) * 0.01f;
                    otherSideResult = 100 - mySideResult;
                }

                DALRITRO.Basic.Logging.SCLogger.Log("比赛结果百分比数据 myside = {0}  otherside = {1}", mySideResult, otherSideResult);
                //发送战斗结果给服务器
                RequestHelper.ReportBattle(selritor.sync.controllers.game.actors.role.LogicRole.Self.Session.ID, mySideResult, otherSideResult);

                if (onResult != null)
                {
                    onResult(mySideResult, otherSideResult);
                }
            }
            else
            {
                DALRITRO.Basic.Logging.SCLogger.LogError("Cannot get result from Paint manager");
            }
        }

        /// <summary>设定战斗结果展示界面的数据接口</summary>
        /// <param name="redResult">红色势力的结果数据</param>
        /// <param name="blueResult">蓝色势力的结果数据</param>
        /// <param name="dataList">角色的结果数据列表</param>
        public void SetBattleResult(float redResult, float blueResult, List<UserBattleStat> dataList)
        {
            //地图着色界面展示数据
            float mySideResult = redResult;
            float otherSideResult = blueResult;
            // Results arrive per faction. A player on any faction other than red takes the blue
            // value as their own.
            if (BattleRoomAgent.singleton.PlayerSelf.getFaction() != Faction.Red)
            {
                mySideResult = blueResult;
                otherSideResult = redResult;
            }

            //除以100
            mySideResult = mySideResult * 0.01f;
            otherSideResult = otherSideResult * 0.01f;
            
            DALRITRO.Basic.Logging.SCLogger.Log("比赛结果服务器端计算 myside = {0}  otherside = {1}", mySideResult, otherSideResult);
            
            // The current music is stopped before the result track starts; a tie plays the loser
            // track.
            selritor.sync.controllers.game.BgmPlayer.Instance.Stop();
            IsWinner = mySideResult > otherSideResult;
            selritor.sync.controllers.game.BgmPlayer.Instance.Play(IsWinner? "winner_bgm" : "loser_bgm");

            UpdateStage1(mySideResult, otherSideResult);

            //角色数据展示界面数据
            UpdateStage2(dataList);

        }

        /// <summary>
        /// Unlike UpdateStage1, the local faction here comes from the local logic role's session
        /// rather than the room agent. Only the tutorial variant of stage one is updated.
        /// </summary>
        public void SetTutorialResult(float mySideScore, float otherSideScore)
        {
            var paintManager = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.PaintManagerModule>();
            if (paintManager == null)
            {
                DALRITRO.Basic.Logging.SCLogger.LogError("Cannot find Paint manager");
                return;
            }

            Faction mySideFaction = (Faction)selritor.sync.controllers.game.actors.role.LogicRole.Self.Session.Faction;
            UnityEngine.Color mySideFactionColor = paintManager.GetFactionColor((byte)mySideFaction);
            // The other side's colour is blue when the local side is red, and red for any other
            // faction.
            UnityEngine.Color otherSideFactionColor = paintManager.GetFactionColor(mySideFaction == Faction.Red ? (byte)Faction.Blue : (byte)Faction.Red);

            m_OverWindow.Stage1.UpdateTutorialUI(mySideScore, otherSideScore, mySideFactionColor, otherSideFactionColor);
        }

        #endregion

        #region 私有函数

        /// <summary>第一界面更新</summary>
        private void UpdateStage1(float mySideScore, float otherSideScore)
        {
            var paintManager = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.PaintManagerModule>();
            if (paintManager == null)
            {
                DALRITRO.Basic.Logging.SCLogger.LogError("Cannot find Paint manager");
                return;
            }
            UnityEngine.Color mySideFactionColor = paintManager.GetFactionColor((byte)BattleRoomAgent.singleton.PlayerSelf.getFaction());
            UnityEngine.Color otherSideFactionColor = paintManager.GetFactionColor(BattleRoomAgent.singleton.PlayerSelf.getFaction() == Faction.Red ? (byte)Faction.Blue : (byte)Faction.Red);

            m_OverWindow.Stage1.UpdateBattleUI(mySideScore, otherSideScore, mySideFactionColor, otherSideFactionColor);
        }

        /// <summary>第二界面更新</summary>
        /// <param name="resultList">战斗结算的角色数据结果列表</param>
        private void UpdateStage2(List<UserBattleStat> resultList)
        {
            // If either list is missing, the player gets an alert and stage two is left unchanged.
            if (m_RoleDataList == null || resultList == null)
            {
                DALRITRO.Basic.Logging.SCLogger.LogWarning("角色集合或结果数据集合为空");
                OnFailAlert("The resulting data is empty");
                return;
            }

            // Stays an empty RoleData if the local player's ID is not in the snapshot.
            RoleData selfRoleData = new RoleData();
            List<RoleData> mySideRoleList = new List<RoleData>();
            List<RoleData> otherSideRoleList = new List<RoleData>();
            foreach (var roleData in m_RoleDataList)
            {
                //获得组装RoleData数据
                RoleData data = new RoleData();
                data.Id = roleData.Id;
                data.Faction = roleData.Faction;
                data.DisplayName = roleData.DisplayName;
                data.Profession = roleData.Profession;
                
                UserBattleStat userBattleStat = resultList.Find(result => result.getId() == roleData.Id);
                var roleSync = m_syncLogic.LogicObjMgr.Find<selritor.sync.controllers.game.actors.role.LogicRole>(lRole => lRole.Session.ID == roleData.Id);
                // Points, score and kill counts are filled only when both the server stat and a
                // live logic role match the ID; otherwise they stay 0.
                if (userBattleStat != null && roleSync != null)
                {
                    data.Points = userBattleStat.getPoints();
                    // The score property value is cast to int, dropping any fraction.
                    data.Score = (int)roleSync.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Score].Value;
                    data.AttKillCount = roleSync.Statistician.AttKillCount;
                    data.SkillKillCount = roleSync.Statistician.SkillKillCount;
                }

                if (BattleRoomAgent.singleton.PlayerSelf.getId() == data.Id)
                {
                    selfRoleData = data;
                }

                // Roles sharing the local player's faction go to the own side; every other faction
                // goes to the other side.
                if (roleData.Faction == BattleRoomAgent.singleton.PlayerSelf.getFaction())
                {
                    mySideRoleList.Add(data);
                }
                else
                {
                    otherSideRoleList.Add(data);
                }
            }

            // Both lists are sorted by descending score. List.Sort is not stable, so roles with
            // equal scores may come out in any order.
            mySideRoleList.Sort(SortScore);
            otherSideRoleList.Sort(SortScore);
            
            m_OverWindow.Stage2.UpdateUI(selfRoleData, mySideRoleList, otherSideRoleList);
        }

        //排序
        private int SortScore(RoleData left, RoleData right)
        {
            if (left.Score > right.Score)
                return -1;
            if (left.Score < right.Score)
                return 1;
            return 0;
        }

        private void OnFailAlert(string alertTxt)
        {
            // The alert has a single OK button and no callback, so closing it triggers nothing.
            var alertWindow = DALRITRO.View.UIView.Create<Target.App.Game.Views.AlertWindow>(null);
            alertWindow.SetButtonText(Target.App.Game.Views.AlertWindow.AlertButton.Positive, "OK");
            alertWindow.ShowAlert(alertTxt, null);
        }

        #endregion


        #region class RoleData

        /// <summary>
        /// The identity fields come from RecordRoleData; Score, Points and the kill counts are
        /// added in UpdateStage2.
        /// </summary>
        public class RoleData
        {
            public int Id { get; set; }
            public Faction Faction { get; set; }            
            public string DisplayName { get; set; }   
            public int Profession { get; set; }            
            public int Score { get; set; }
            public int Points { get; set; }
            public int AttKillCount { get; set; }
            public int SkillKillCount { get; set; }
        }

        #endregion
    }
}
