/*
 * Backs the lobby window's actions. Each action sends an HttpCommand through the shared HttpClient
 * and applies the response to the session, then refreshes the window: nickname change, profile
 * refresh, user-map fetch and matchmaking. Matching follows the same path as the first battle, but
 * takes profession, position and map from the window's match layer and sends analytics at each
 * step. The user maps stored here decide where playback returns to when it ends.
 */
using UnityEngine;
using DALRITRO.App;
using DALRITRO.Network;
using DALRITRO.Network.Http;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Json;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.BundleResource;
using DALRITRO.View;
using DALRITRO.Basic.Trackers;
using Assets.Target.App.Game.Modules;
using Assets.Target.Common.Tools;
using Target.App.Game.Views;
using Assets.Target.App.Game.Controllors;
using UT_Windows;
using UT_Data;
using GameLobbyWindow = UT_Windows.GameLobbyWindow;

namespace UT_Modules
{
	[Window(typeof(GameLobbyWindow), true)]
	public class GameLobbyModule : Module
	{
        public GameLobbyWindow targetWindow;
        protected override void OnLoad()
        {
            base.OnLoad();
            targetWindow = (GameLobbyWindow)m_window;
        }

		/// <summary>
		/// Also unloads the upgrade and unpack-box modules that the lobby may have opened.
		/// </summary>
		protected override void OnUnload ()
		{
			base.OnUnload ();
			Module.UnRegisterModule<RoleUpgradeModule>();
			Module.UnRegisterModule<UnpackBoxModule>();
		}

        public void ShowChangeName()
        {
            ChangeNicknameWindow window = UIView.Create<ChangeNicknameWindow>();
        }

        // GameLobbySystem.ChangeNickname of the systems flow, through this flow's HttpClient
        public void ChangeNickname(ChangeNicknameWindow window, string nickName)
        {
            // Trimmed name must be 1 to 12 ASCII letters or digits: " Ab12 " becomes "Ab12" and
            // passes, while an empty name or "a_b" fails locally without a request.
            string name = nickName.Trim();
            if (name.Length <= 0 || name.Length > 12 || !new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]*$").IsMatch(name))
            {
                OnHttpFail(CHANGE_NICKNAME_ERROR_ALERT);
                return;
            }
            // The dialog stays disabled while the request is pending.
            window.SetInteractable(false);
            HttpCommand cmd = new HttpCommand();
            cmd.Name = "cn";
            cmd.Params["uid"] = HttpClient.singleton.Session.UserId;
            cmd.Params["nickname"] = nickName;
            cmd.OnResponse = (HttpResponse response) =>
            {
                // The response is dropped if the dialog was closed meanwhile.
                if (window.IsUnloaded)
                    return;
                if (response.IsHttpError)
                {
                    OnHttpFail("http error.");
                    window.SetInteractable(true);
                    return;
                }
                JSONObject code = response.Data["code"];
                JSONObject nick = response.Data["nickname"];
                // A returned nickname string means success and is checked before any error code.
                if (nick != null && nick.IsString)
                {
                    HttpClient.singleton.Session.Nickname = nick.ValueAsString();
                    targetWindow.RefreshUI();
                    window.Close();
                    return;
                }
                if (code != null && code.IsNumber)
                {
                    // Code 56 shows the same alert as a local validation failure; other codes show
                    // their number.
                    OnHttpFail(code.ValueAsLong() == 56 ? CHANGE_NICKNAME_ERROR_ALERT : string.Format("server error code:{0}", code.ValueAsLong()));
                    window.SetInteractable(true);
                    return;
                }
                OnHttpFail("Unknown error");
            };
            HttpClient.singleton.SendCommand(cmd);
        }

        const string CHANGE_NICKNAME_ERROR_ALERT = "The name you entered contains an illegal character or exceeds the limit. Please enter again.";

		public void ShowRank()
		{
			Module.RegisterModule<Assets.Target.App.Game.Modules.RankModule>(true);
		}

		/// <summary>
		/// The playback module is registered before the lobby is unregistered; playback only starts
		/// when PlaybackBattleByToken is called.
		/// </summary>
		public void ShowPlaybackList()
		{
			Module.RegisterModule<Assets.Target.App.Game.Modules.BattlePlaybackModule>(false);
			Module.UnRegisterModule<GameLobbyModule>();
		}

		public void DoUpdateUserProfile()
		{
			HttpCommand cmd = new HttpCommand ();
			cmd.Name = "up";
			cmd.Params ["uid"] = HttpClient.singleton.Session.UserId;
			cmd.OnResponse = OnHandlerUserProfileResponse;
			HttpClient.singleton.SendCommand (cmd);
		}

		private void OnHandlerUserProfileResponse(HttpResponse response)
		{
			// A failed profile request is ignored silently and leaves the session unchanged.
			if(response.IsHttpError)
			{
				return;
			}

			string keyName = "points";
			// Points and score are updated only when each field is present and non-null; the
			// window refreshes either way.
			if(response.Data.HasField(keyName))
			{
				JSONObject joProp = response.Data[keyName];
				if(joProp != null)
				{
					HttpClient.singleton.Session.Points = joProp.ValueAsLong();
				}
			}

			keyName = "score";
			if(response.Data.HasField(keyName))
			{
				JSONObject joProp = response.Data[keyName];
				if(joProp != null)
				{
					HttpClient.singleton.Session.Score = joProp.ValueAsFloat();
				}
			}
            targetWindow.RefreshUI();
		}

		/// <summary>
		/// Same request as the first-battle match, plus a "trymatch" analytics event.
		/// </summary>
		public void DoMatch()
		{
			{
				HttpCommand cmd = new HttpCommand ();
				cmd.Name = "rf";
				cmd.Params ["model"] = BattleRoomAgent.singleton.Config.Model;
				cmd.Params ["uid"] = HttpClient.singleton.Session.UserId;
				cmd.OnResponse += OnHandleMatchResponse;
				HttpClient.singleton.SendCommand (cmd);
			}
			
			MatchWindow window = MatchWindow.Instance;
			window.Hide ();
			window.SetTitle ("Connecting");
			window.SetMatchDoneCallback (OnMatchDone);

            // Trace event
            AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(1)trymatch").Send();
        }

        private void OnHandleMatchResponse(HttpResponse response)
        {
            if (response.IsHttpError)
            {
                SCLogger.LogError("Cannot join room: http error:{0}", HttpClient.singleton.Session.UserId);
                OnMatchFailed();
                return;
            }

            JSONObject joServerInfo = response.Data["serverInfo"];
            if (joServerInfo == null || !joServerInfo.IsObject)
            {
                SCLogger.LogError("Cannot join room: server error:{0}", HttpClient.singleton.Session.UserId);
                OnMatchFailed();
                return;
            }

            string domain = joServerInfo["domain"].ValueAsString();
            string host = joServerInfo["ip"].ValueAsString();
            int port = (int)joServerInfo["port"].ValueAsLong();
            string zone = joServerInfo["zone"].ValueAsString();

            SCLogger.Log("domain:{0}", domain);
            SCLogger.Log("ip:{0}", host);
            SCLogger.Log("port:{0}", port);
            SCLogger.Log("zone:{0}", zone);

            BattleRoomAgent.singleton.Config.ConnectionConfig.Host = host;
            BattleRoomAgent.singleton.Config.ConnectionConfig.Port = port;
            BattleRoomAgent.singleton.Config.ConnectionConfig.Zone = zone;

            // The profession and role come from the window's match layer selection.
            int profession = this.targetWindow.layerMatchMap.Profession;

            int roleId = HttpClient.singleton.Session.GetUserRole(profession).Id;
			BattleControllerModule mdl = Module.RegisterModule<BattleControllerModule> (false);
			// Position and map IDs are sent only outside SimpleMode; otherwise both are 0.
			mdl.BeginMatch(
			               HttpClient.singleton.Session.UserId, 
			               HttpClient.singleton.Session.Nickname, 
			               profession, 
			               roleId, 
			               BattleRoomAgent.singleton.Config.Model,
                            false, 
			               !DebugToggles.SimpleMode ? targetWindow.layerMatchMap.ChoosePosId : 0,
			               !DebugToggles.SimpleMode ? targetWindow.layerMatchMap.ChooseMapId : 0);

            // Trace event
            AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(2)matchbegin").Send();
        }

		private void OnMatchDone()  
        {
            targetWindow.layerMatchMap.SetFightButtonEnable(true);
            
        }

		/// <summary>
		/// Analytics is sent before the fight button is re-enabled and the alert is shown.
		/// </summary>
		private void OnMatchFailed()
		{
            // Trace event
            AnalyticsTracker.Create(AnalyticsTracker.TrackerCategory.BattleStatet).AddMeta("state", "(-2)matchfailed").Send();

			OnMatchDone ();
			AlertWindow window = UIView.Create<AlertWindow> ();
			window.SetButtonText (AlertWindow.AlertButton.Positive, "OK");
			window.ShowAlert ("Match failed!", delegate(AlertWindow.AlertButton button) {
				return ;
				
			});
		}

		public void DoRequestUserMap(System.Action onResponse)
		{
			HttpRequestMap (HttpClient.singleton.Session.UserId, onResponse);
		}

		/// <summary>
		/// Fetches the user's maps with "gum". On an HTTP error it shows an alert and never calls
		/// onResponse. Otherwise the session's UserMaps are replaced only when userMaps is an
		/// array, and onResponse is called whether or not they were.
		/// </summary>
		public static void HttpRequestMap(long uid, System.Action onResponse)
		{
			HttpCommand cmd = new HttpCommand ();
			cmd.Name = "gum";
			cmd.Params ["uid"] = uid;
			cmd.OnResponse = (HttpResponse response) => {
				if(response.IsHttpError)
				{
					OnHttpFail(response.ErrorMessage);
					return;
				}
				
				JSONObject joMaps = response.Data["userMaps"];
				if (joMaps != null && joMaps.IsArray)
				{
                    HttpSession.UserMap[] userMaps = LoginController.HandleUserMapArray(joMaps);
					HttpClient.singleton.Session.UserMaps = userMaps;
				}
				
				if(onResponse != null)
				{
					onResponse();
				}
			};
			HttpClient.singleton.SendCommand (cmd);
		}

        /// <summary>
        /// Static so the static map request can use it; the alert has an OK button and no callback.
        /// </summary>
        static void OnHttpFail(string alertTxt)
        {
            AlertWindow window = UIView.Create<AlertWindow>();
            window.SetButtonText(AlertWindow.AlertButton.Positive, "OK");
            window.ShowAlert(alertTxt, null);
        }

        /// <summary>
        /// Finds the first DRoom whose id equals mapId, then loads the scene config by that room's
        /// scene name.
        /// </summary>
        public void GetMapData(int mapId, out DRoom dRoom, out GameObject sceneConfig)
        {
            dRoom = Data.GetData<DRoom>(delegate (Data data)
            {
                DRoom droom = (DRoom)data;
                return droom.id == mapId;
            }
            );
            string sceneName = dRoom.sceneName;
            sceneConfig = Scene.getSceneConfigBySceneId(sceneName);
        }
    }
}
