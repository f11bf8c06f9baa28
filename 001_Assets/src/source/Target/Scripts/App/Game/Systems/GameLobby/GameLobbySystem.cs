/*
 * Drives the game lobby screens. It builds the lobby view on first use and binds it to the session
 * user, starts and cancels matchmaking, checks and submits nickname changes, and handles map
 * choice. A match starts with an HTTP request for a server. The returned host, port and zone go
 * into the session's battle connection, then the battle system's match begins and player-count
 * updates are forwarded to the match window. The lobby, nickname and match views are kept in
 * fields so later calls and unloading can reach and close them.
 */
using System;
using DALRITRO.App;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.Logging;
using UnityEngine;
using DALRITRO.View;
using Assets.Target.App.Game.Systems.Session;
using DALRITRO.Network;
using Assets.Target.App.Game.Systems.Net;
using Assets.Target.Common.Tools;
using Target.App.Game.Views;
using DALRITRO.Basic.Json;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Config;
using UT_Data;
using System.Text.RegularExpressions;

namespace Assets.Target.App.Game.Systems.GameLobby
{
    internal class GameLobbySystem : BaseSystem
    {
        GameLobbyView mLobbyView;
        ChangeNicknameWindow mChangeNameView;
        MatchWindow mMatchView;
        const string CHANGE_NICKNAME_ERROR_ALERT = "The name you entered contains an illegal character or exceeds the limit. Please enter again.";

        public GameLobbySystem(SystemManager systemMgr) : base(systemMgr)
        {
        }

        /// <summary>
        /// Only the first call creates and binds the lobby view; later calls reuse it.
        /// </summary>
        public void ShowLobby()
        {
            if(mLobbyView == null)
            {
                mLobbyView = CreateGameLobby();
            }

            mLobbyView.Show();
        }

        GameLobbyView CreateGameLobby()
        {
            var view = CreateView<GameLobbyView>();

            var sessionSystem = Manager.Acquire<SessionSystem>();
            view.BindingUserData(sessionSystem.User);

            // The lobby opens with the first map selected and the fight and map panels visible.
            view.ChangeChooseMap(0);
            view.SetFigthAndMapVisible(true);
            return view;
        }
        
        public void DoMatch(int mapID)
        {
            // A new match request is sent only when there is no match window or the previous one
            // was unloaded. Otherwise the call just logs an error, so a second request cannot
            // start while one is in progress.
            if (mMatchView == null || mMatchView.IsUnloaded)
            {
                mMatchView = CreateView<MatchWindow>();
                NetworkHelper.RequestMatchingFigth(new Action<HttpResponse>(response =>
                {
                   
                    // On an HTTP error, or when serverInfo is missing or not an object, the
                    // callback returns without starting a match.
                    if (response.State == HttpResponse.StateType.Error)
                    {
                        return;
                    }

                    var serInfo = response.Data["serverInfo"];
                    if (serInfo == null || !serInfo.IsObject)
                        return;

                    var domain = serInfo["domain"].ValueAsString();
                    var ip = serInfo["ip"].ValueAsString();
                    var port = (int)serInfo["port"].ValueAsLong();
                    var zone = serInfo["zone"].ValueAsString();
                    SCLogger.Log("domain:{0}", domain);
                    SCLogger.Log("ip:{0}", ip);
                    SCLogger.Log("port:{0}", port);
                    SCLogger.Log("zone:{0}", zone);
                    

                    var battle = Manager.Acquire<BattleSystem>();
                    var session = Manager.Acquire<SessionSystem>();
                    var user = session.User;

                    // The connection target is set before BeginMatch, so it is already in place
                    // when the match begins.
                    session.Battle.Connection.Host = ip;
                    session.Battle.Connection.Port = port;
                    session.Battle.Connection.Zone = zone;

                    int factionID = 2;//黄

                    var roleID = user.GetUserRole(factionID).Id;

                    battle.onMatchUserCountChange += OnMatchUserCountChange;
                    // In simple debug mode both the chosen map index and the map id are sent as 0.
                    // Otherwise the lobby's selected index and the mapID argument are used.
                    battle.BeginMatch(user.UserID, user.Nickname.Value, factionID, roleID, 3, false, DebugToggles.SimpleMode ? 0 : mLobbyView.ChooseMapIndex,DebugToggles.SimpleMode ? 0: mapID);

                }));
            }
            else
            {
                SCLogger.LogError("正在匹配中!");
            }
        }

        void OnMatchUserCountChange(int ready, int total)
        {
            // Count updates that arrive after the match window has closed or unloaded are dropped.
            if (mMatchView == null || mMatchView.IsUnloaded)
                return;
            mMatchView.SetUserCount(ready, total);
        }

        /// <summary>
        /// Quits the battle first, then closes and clears the match window so the next DoMatch
        /// creates a fresh one.
        /// </summary>
        public void CancelMatch()
        {
            var battle = Manager.Acquire<BattleSystem>();
            battle.QuitBattle(false);

            mMatchView.Close();
            mMatchView = null;
        }


        public void ShowChangeName()
        {
            // Each call creates a new nickname window, fills it with the current nickname and
            // leaves it interactable.
            mChangeNameView = CreateView<ChangeNicknameWindow>();
            var session = Manager.Acquire<SessionSystem>();
            string nickName = session.User.Nickname.Value;

            mChangeNameView.SetInputText(nickName);
            mChangeNameView.SetInteractable(true);
        }

        public void ChangeNickname(string nickName)
        {
            // Checks run on the trimmed text: it must be 1 to 12 ASCII letters or digits. So "
            // abc1  " passes as "abc1", while "ab_c" or a 13-character name shows the alert and
            // sends nothing.
            string name = nickName.Trim();
            if(name.Length<=0 || name.Length>12)
            {
                ShowAlert(CHANGE_NICKNAME_ERROR_ALERT);
                return;
            }
            Regex r = new Regex("^[a-zA-Z0-9]*$");
            if (!r.IsMatch(name))
            {
                ShowAlert(CHANGE_NICKNAME_ERROR_ALERT);
                return;
            }
            // Input stays disabled until the response handler either turns it back on or closes
            // the window.
            mChangeNameView.SetInteractable(false);
            NetworkHelper.RequestChangeNickname(nickName, OnChangeNicknameResponse);
        }

        private void OnChangeNicknameResponse(HttpResponse response)
        {
            // Responses for a window that has already been unloaded are ignored.
            if (mChangeNameView.IsUnloaded)
                return;

            if(response.State == HttpResponse.StateType.Error)
            {
                ShowAlert("http error.");
                mChangeNameView.SetInteractable(true);
                return;
            }

            bool bContainCode = response.Data.HasField("code");
            bool bContainNickname = response.Data.HasField("nickname");

            // A numeric code without a nickname is shown as an alert and input is turned back on.
            // Code 56 reuses the validation message; any other value, such as 7, shows "server
            // error code:7".
            if(bContainCode && !bContainNickname)
            {
                var code = response.Data["code"];
                if(code != null && code.IsNumber)
                {
                    var intCode = int.Parse(code.ToString());
                    string msg = string.Empty;
                    switch(intCode)
                    {
                        case 56: //昵称非法
                            msg = CHANGE_NICKNAME_ERROR_ALERT;
                            break;
                        default:
                            msg = string.Format("server error code:{0}", intCode);
                            break;
                    }

                    ShowAlert(msg);
                    mChangeNameView.SetInteractable(true);
                    return;
                }
            }


            // A string nickname in the response is written to the session user, and the window
            // closes.
            if(bContainNickname)
            {
                var nickName = response.Data["nickname"];
                if(nickName != null && nickName.IsString)
                {
                    var session = Manager.Acquire<SessionSystem>();
                    session.User.Nickname.Value = nickName.ValueAsString();

                    mChangeNameView.Close();

                    return;
                }
            }

            // Any other response shape, such as a non-numeric code or a non-string nickname, ends
            // in this alert.
            ShowAlert("Unknown error");
        }

        public void ChooseMap(int index)
        {
            // Only index 0 can be chosen; a higher index shows an alert and leaves the selection
            // as it was.
            if (index > 0)
            {
                ShowAlert("敬请期待！");
                return;
            }
            mLobbyView.ChangeChooseMap(index);
            SCLogger.Log("select map :" + index.ToString());
        }

        private void ShowAlert(string alertTxt)
        {
            AlertWindow alert = UIView.Create<AlertWindow>();
            alert.SetButtonText(AlertWindow.AlertButton.Positive, "OK");
            alert.ShowAlert(alertTxt, null);
        }

        /// <summary>
        /// Closes whichever views were created; the fields themselves keep their references.
        /// </summary>
        protected override void OnUnloaded()
        {
            if(mLobbyView != null)
            {
                mLobbyView.Close();
            }
            if(mChangeNameView != null)
            {
                mChangeNameView.Close();
            }
            if(mMatchView != null)
            {
                mMatchView.Close();
            }
            return;
        }
    }

}
