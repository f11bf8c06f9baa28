/*
 * Loads the leaderboard from the HTTP server and fills the rank window with it. OnLoad caches the
 * window and every DTitle config entry. RequestRank sends a "gr" command, and OnRankResponse adds
 * one window row per list entry, each with a title derived from its points, then sets the player's
 * own rank. GetTitle and RefreshDanList both read the cached title list, so they need OnLoad to
 * have run first.
 */
using System.Collections.Generic;
using DALRITRO.App;
using DALRITRO.Basic;
using DALRITRO.Network.Http;
using Target.App.Game.SCGenerated;
using DALRITRO.View;
using Target.App.Game.Views;
using UT_Data;
using Assets.Target.App.Game.Windows;
using SFSLitJson;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Json;
using RankWindow = Assets.Target.App.Game.Windows.RankWindow;

namespace Assets.Target.App.Game.Modules
{
    [Window(typeof(RankWindow), true)]
    public class RankModule : Module
    {
        RankWindow m_wndRank = null;
        List<DTitle> m_danList;
        protected override void OnLoad()
        {
            m_wndRank = m_window as RankWindow;
            // Caches every DTitle entry once; GetTitle searches this list for every leaderboard
            // row.
            m_danList = DALRITRO.Basic.Config.Data.GetAll<DTitle>();
            base.OnLoad();
        }

        protected override void OnUnload()
        {
            base.OnUnload();
        }

        public void RequestRank()
        {
            var cmd = new HttpCommand();
            cmd.Name = "gr";
            cmd.Params["uid"] = HttpClient.singleton.Session.UserId;
            cmd.OnResponse = OnRankResponse;
            HttpClient.singleton.SendCommand(cmd);
        }

        /// <summary>
        /// On a transport error it logs the user id, shows an alert and adds no rows.
        /// </summary>
        protected void OnRankResponse(HttpResponse response)
        {
            if (response.IsHttpError)
            {
                SCLogger.LogError("排行榜获取失败:{0}", HttpClient.singleton.Session.UserId);
                Alert("obtain ranking list failed", "Failed");
                return;
            }

            long selfPoints = HttpClient.singleton.Session.Points;
            long selfId = HttpClient.singleton.Session.UserId;
            JSONObject list = response.Data["list"];
            int total = list.Count;
            // Ranks are 1-based list positions. The last flag marks the final row, and the self
            // flag marks the row whose uid equals the session's user id.
            for (int i = 1; i <= total; i++)
            {
                JSONObject jsonTarget = list[i - 1];
                long uid = jsonTarget["uid"].ValueAsLong();
                string country = jsonTarget["country"].ValueAsString();
                string name = jsonTarget["nickname"].ValueAsString();
                long points = jsonTarget["points"].ValueAsLong();
                DTitle title = GetTitle(points);
                m_wndRank.AddRankItem(i, title, country, name, points, selfId == uid, i == total);
            }

            JSONObject self = response.Data["self"];
            // The rank number comes from the response's "self" field, while the points and title
            // come from the local session.
            m_wndRank.SetSelfRank(self.ValueAsLong(), selfPoints, HttpClient.singleton.Session.title);
        }

        public void RefreshDanList()
        {
            m_wndRank.RefreshDanItemList(m_danList);
        }

        void Alert(string content, string option)
        {
            var alert = UIView.Create<AlertWindow>();
            alert.SetButtonText(AlertWindow.AlertButton.Positive, option);
            alert.ShowAlert(content);
        }


        /// <summary>
        /// Starts with the first list entry, then switches to any entry whose score is below the
        /// points and above the current pick. With scores 0, 100 and 500 in that order and 250
        /// points, it picks 0, then 100, and rejects 500, so it returns 100. It returns null for an
        /// empty list.
        /// </summary>
        internal DTitle GetTitle(long points)
        {
            DTitle title = null;
            for(int i = 0; i < m_danList.Count; i++)
            {
                var logicTitle = m_danList[i];
                if(title == null || (points > logicTitle.score && title.score < logicTitle.score))
                {
                    title = logicTitle;
                }
            }
            return title;
        }
    }
}
