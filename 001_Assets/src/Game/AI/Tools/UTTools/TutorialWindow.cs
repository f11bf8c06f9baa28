/*
 * A debug window with two 100-pixel-tall buttons. Each sends an HTTP tutorial-stage request for
 * the current session's user id: one with stage 0 and one with a fixed nonzero stage.
 */
using UT_Modules;
using DALRITRO.View;
using UnityEngine;
using DALRITRO.Network.Http;

namespace PrinoVio
{
	public class TutorialWindow : RenderWindow
	{
		public TutorialWindow() { }

		protected override void OnRender()
		{
			base.OnRender();
			if( GUILayout.Button( "打开新手教程", GUILayout.Height( 100 ) ) )
			{
				UT_Modules.TutorialModule.HttpSetTutorialStage( true, DALRITRO.Network.Http.HttpClient.singleton.Session.UserId, 0, string.Empty );
			}

			if( GUILayout.Button( "关闭新手教程", GUILayout.Height( 100 ) ) )
			{
				UT_Modules.TutorialModule.HttpSetTutorialStage( true, DALRITRO.Network.Http.HttpClient.singleton.Session.UserId, 3080102, string.Empty );
			}
		}
	}
}
