/*
 * Runs matchmaking for the first battle with a fixed profession. DoMatch sends the "rf" HTTP
 * command and sets up the shared match window. The response handler copies the returned server
 * address into the battle room agent and hands off to BattleControllerModule. Any failure
 * re-enables the window's play button and shows an alert.
 */
using UnityEngine;
using DALRITRO.App;
using DALRITRO.View;
using DALRITRO.Network;
using DALRITRO.Network.Http;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Trackers;
using DALRITRO.Basic.Json;
using Assets.Target.App.Game.Modules;
using Assets.Target.Common.Tools;
using Target.App.Game.Views;
using UT_Windows;

namespace UT_Modules
{
	[Window(typeof(FirstBattleWindow), true)]
	public class FirstBattleModule : Module
	{
		/// <summary>
		/// Used both to look up the user's role and as the profession passed to BeginMatch.
		/// </summary>
		const int PROFESSION = 2;
        FirstBattleWindow m_targetWindow;
        protected override void OnLoad()
        {
            base.OnLoad();
            // A direct cast, so the load throws if the attached window is of another type.
            m_targetWindow = (FirstBattleWindow)m_window;
        }
		
		public void DoMatch()
		{
			{
				HttpCommand cmd = new HttpCommand ();
				cmd.Name = "rf";
				// The request carries the agent's configured model and the session user ID.
				cmd.Params ["model"] = BattleRoomAgent.singleton.Config.Model;
				cmd.Params ["uid"] = HttpClient.singleton.Session.UserId;
				cmd.OnResponse += OnHandleMatchResponse;
				HttpClient.singleton.SendCommand (cmd);
			}
			
			// The match window is hidden and titled; its done callback re-enables the play button.
			MatchWindow window = MatchWindow.Instance;
			window.Hide ();
			window.SetTitle ("Connecting");
			window.SetMatchDoneCallback (OnMatchDone);
        }

        private void OnHandleMatchResponse(HttpResponse response)
        {
            // A transport error and a missing or non-object serverInfo both end in OnMatchFailed,
            // with no connection config changed.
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
			

            // The domain is only logged; the agent connects using ip, port and zone.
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

            int profession = PROFESSION;

            int roleId = HttpClient.singleton.Session.GetUserRole(profession).Id;
            BattleControllerModule mdl = Module.RegisterModule<BattleControllerModule>(false);
            // The first battle passes true and zero for the two trailing IDs, unlike the lobby
            // match.
            mdl.BeginMatch(
                HttpClient.singleton.Session.UserId,
                HttpClient.singleton.Session.Nickname,
                profession,
                roleId,
                BattleRoomAgent.singleton.Config.Model,
                true,
                0,
                0);
        }
		
		private void OnMatchDone()  
        {
            m_targetWindow.SetPlayButtonEnable(true);            
        }

		private void OnMatchFailed()
		{
			// The play button is re-enabled before the alert; the alert's callback does nothing.
			OnMatchDone ();
			AlertWindow window = UIView.Create<AlertWindow> ();
			window.SetButtonText (AlertWindow.AlertButton.Positive, "OK");
			window.ShowAlert ("Match failed!", delegate(AlertWindow.AlertButton button) {
				return ;
				
			});
		}
	}
}
