/*
 * Runs the loading screen from startup until the tutorial takes over. On load it copies the HTTP
 * session's user token into the plugin context, sets up plugins, starts bundle preloading and
 * shows progress and the app version. onAssetBundleLoaded sets mPreloadDone once every bundle is
 * counted. The login callback either shows a blocking upgrade alert, offers a retry, or sets
 * mLoginDone, and it may store an optional upgrade URL. Each update ticks the preloader. Once both
 * flags are set and no optional upgrade prompt is pending, it hands control to the tutorial
 * module, then the lobby, and finally unregisters itself.
 */
using SC;
using DALRITRO.Basic.BundleResource;
using DALRITRO.PluginSetup;
using DALRITRO.App;
using System;
using Target.App.Game.Views;
using UnityEngine;
using Assets.Target.App.Game.Windows;
using Assets.Target.App.Game.Controllors;
using DALRITRO.Network.Http;
using Assets.Target.App.Game.Utils;
using Assets.Target.Common.Tools;
using DALRITRO.View;
using DALRITRO.Basic.Logging;
using LoadingWindow = Assets.Target.App.Game.Windows.LoadingWindow;

namespace Assets.Target.App.Game.Modules
{
    [Window(typeof(LoadingWindow), true)]
    public class LoadingModule : DALRITRO.App.Module
    {
        private LoadingWindow mWindow = null;

        private bool mLoginDone = false;

        private bool mPreloadDone = false;

        /// <summary>
        /// Non-empty only after a login response asked for an optional upgrade; while set,
        /// checkToShowTipsUpgrade holds back the tutorial.
        /// </summary>
        private string mTipsUpgradeUrl = string.Empty;

        private global::Target.App.Game.Views.UserLoginWindow m_UserLoginView;
        protected bool mTipUpgradeVisible = false;

        /// <summary>
        /// Writes the formatted message wrapped in a rich-text colour tag and prefixed with the
        /// concrete type name, but only when the login debug toggle is on.
        /// </summary>
        private void Log(string format, params object[] para)
        {
            if (DebugToggles.LoginLogEnabled)
            {
                SCLogger.Log("<color=#00FFFF>{0}:{1}</color>",GetType().Name, string.Format(format, para));
            }
        }

        #region implementation of abstract class Module

        /// <summary>
        /// 在窗口加载完成时触发。
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            mWindow = m_window as LoadingWindow;
            // The token is placed in the plugin session before Setup runs, so setup happens with
            // the current login token available.
            PluginManager.Instance.Context.Session[PlugInContext.SessionKey.UserToken] = HttpClient.singleton.Session.UserToken;
            PluginManager.Instance.Setup();
            mWindow.SetProgressValue( 0.0f );
            doLoadBundles();
            mWindow.SetVersion(UnityEngine.Application.version);
        }

        protected override void OnUpdate( float deltaTime )
        {
            base.OnUpdate( deltaTime );
            AssetBundlePreloader.singleton.Update();
            //进入引导模块
            if (mLoginDone && mPreloadDone && checkToShowTipsUpgrade())
            {
                // Clearing the flag stops later frames from registering the tutorial a second time
                // while it is running.
                mLoginDone = false;
                var tutorial = RegisterModule<UT_Modules.TutorialModule>();
                // When the tutorial ends, it is swapped for the lobby and this loading module
                // removes itself.
                tutorial.Begin( () =>
                  {
                      UnRegisterModule<UT_Modules.TutorialModule>();
                      RegisterModule<UT_Modules.GameLobbyModule>(true);
                      UnRegisterModule<LoadingModule>();
                  });
            }
        }

        /// <summary>
        /// 在窗口卸载时触发。
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();
            // Unsubscribing stops later preload events from reaching this module's window after it
            // has been unloaded.
            AssetBundlePreloader.singleton.AssetBundleLoadedEvent -= onAssetBundleLoaded;

            // The login view exists only if doTestLogin was called.
            if (null == m_UserLoginView)
            {
                return;
            }

            m_UserLoginView.Close();
        }
        #endregion //> implementation of abstract class Window 

        public void doTestLogin()
        {
            m_UserLoginView =  UIView.Create<UserLoginWindow>( null );
        }

        protected void doLoadBundles()
        {
            // The handler is subscribed before BeginLoad so that no load event is missed. The
            // direct call then reports the current count at once, which also covers a preloader
            // that has already finished.
            AssetBundlePreloader.singleton.AssetBundleLoadedEvent += onAssetBundleLoaded;
            AssetBundlePreloader.singleton.BeginLoad();
            onAssetBundleLoaded(AssetBundlePreloader.singleton, ManifestType.ui, string.Empty);
        }

        protected void onAssetBundleLoaded( AssetBundlePreloader preloader, ManifestType type, string bundleName )
        {
            // Fraction of bundles loaded, for example 3 of 12 gives 0.25. Reaching 1.0 marks
            // preloading as done.
            float progress = (float)preloader.LoadedCount / (float)preloader.Count;

            Log("onAssetBundleLoaded({0}) = [{1}/{2}]", bundleName, preloader.LoadedCount, preloader.Count);

            if ( progress >= 1.0f )
            {
                mPreloadDone = true;
            }
            mWindow.SetProgressValue( progress );
        }

        public void doLogin()
        {
            LoginController.singleton.Login( onHandleLoginResponse );
        }

        protected void reportConnectFailed()
        {
            AlertWindow window = UIView.Create<AlertWindow>(null);
            window.SetButtonText( AlertWindow.AlertButton.Positive, "Retry" );
            window.SetButtonText( AlertWindow.AlertButton.Nagetive, "Report" );
            // Positive restarts the whole login request; any other button goes to
            // ShowConversationWithTag.
            Action<AlertWindow.AlertButton> callback = (button)=>{
                if (button == AlertWindow.AlertButton.Positive )
                {
                    doLogin();
                }
                else
                {
                    HelpShiftHelper.Instance.ShowConversationWithTag(name);
                }
            };

            window.ShowAlert( "No Server Connection, Retry Now", callback );
        }

        protected void showForceUpgrade(string url)
        {
            try
            {
                // The alert has only an Upgrade button that opens the URL. The caller returns
                // before setting mLoginDone, so loading never moves on.
                AlertWindow window = UIView.Create<AlertWindow>(null);
                window.SetButtonText(AlertWindow.AlertButton.Positive, "Upgrade");
                Action<AlertWindow.AlertButton> callback = (button) =>
                    {
                        if (button == AlertWindow.AlertButton.Positive)
                        {
                            Application.OpenURL(url);
                        }
                    };
                window.ShowAlert( "New contents are added into the game. Please go to official website to update your game.", callback );
            }catch(Exception)
            {

            }
            
        }

        /// <summary>
        /// Returns true when no optional upgrade is pending. Otherwise it shows the prompt once and
        /// returns false. Ignore clears the URL and flag, so the next update returns true. Upgrade
        /// opens the URL and leaves the flag set, so loading stays held.
        /// </summary>
        protected bool checkToShowTipsUpgrade()
        {
            if (string.IsNullOrEmpty(mTipsUpgradeUrl))
                return true;

            if (mTipUpgradeVisible)
                return false;
            try
            {
                AlertWindow window = UIView.Create<AlertWindow>(null);
                window.SetButtonText(AlertWindow.AlertButton.Positive, "Upgrade");
                window.SetButtonText(AlertWindow.AlertButton.Nagetive, "Ignore");
                Action<AlertWindow.AlertButton> callback = (button) =>
                {
                    if (button == AlertWindow.AlertButton.Positive)
                    {
                        Application.OpenURL(mTipsUpgradeUrl);
                    }
                    else
                    {
                        mTipsUpgradeUrl = string.Empty;
                        mTipUpgradeVisible = false;
                    }
                };
                mTipUpgradeVisible = true;
                window.ShowAlert("New contents are added into the game. Please go to official website to update your game.", callback);
            }catch(Exception)
            {

            }
            return false;
        }

        protected void onHandleLoginResponse(LoginController.LoginResult response)
        {
			// A forced upgrade wins over every other outcome. An optional upgrade URL is still
			// stored even if the connection check below then fails.
			if (response.NeedForceUpgrade)
            {
                showForceUpgrade(response.UpgradeUrl);
                return;
            }
            if (response.NeedTipsUpgrade)
            {
                mTipsUpgradeUrl = response.UpgradeUrl;
            }
            // A failed connection or an unfinished login offers a retry instead of marking login
            // done.
            if (response.ConnectFailed == true || response.Done == false )
            {
                reportConnectFailed();
                return;
            }
            HelpShiftHelper.Instance.SetNameAndEmail(response.Nickname, string.Empty);
            mLoginDone = true;
        }
    }
}
