/*
 * Picks a Bugly app ID for the current platform and build type and, when the Bugly debug toggle is
 * on and an ID exists, initializes Bugly with exception handling, exception-level auto reporting,
 * the session user token and auto-quit. getAppID also sets the agent's debug mode from the build
 * type, which Setup then sets to false before initializing. The invoker marks itself initialized
 * whether or not Bugly was started, so a skipped setup is not retried.
 */
namespace DALRITRO.PluginSetup.Invokers
{
    using UnityEngine;
    using DALRITRO.PluginSetup;
    using System;


    class PluginInvokerBugly : PluginInvoker
    {
        private bool mIsInitialized;

        public PluginInvokerBugly()
        {
        }

        /// <summary>
        /// Returns an empty string for iOS debug builds and for every platform other than iOS and
        /// Android; Android picks its debug or release ID from Debug.isDebugBuild.
        /// </summary>
        private string getAppID(PlugInContext context)
        {
            var appKey = string.Empty;
            BuglyAgent.ConfigDebugMode(Debug.isDebugBuild);
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    {
                        if (Debug.isDebugBuild)
                        {
                        }
                        else
                        {
                            appKey = Config.PluginConfig.BUGLY_RELEASE_IOS_APPID;
                        }
                    }
                    break;
                case RuntimePlatform.Android:
                    {
                        if (Debug.isDebugBuild)
                        {
                            appKey = Config.PluginConfig.BUGLY_DEBUG_ANDROID_APPID;
                        }
                        else
                        {
                            appKey = Config.PluginConfig.BUGLY_RELEASE_ANDROID_APPID;
                        }
                    }
                    break;
            }

            return appKey;
        }

        /// <summary>
        /// Sets up the plugin that called before.
        /// </summary>
        /// <param name="context"> The environment context
        /// including target release platform
        /// and other related context </param>
        public override void Setup(PlugInContext context)
        {
            base.Setup(context);
            if (mIsInitialized)
                return;

            string appID = getAppID(context);
            // An empty ID, for example on an iOS debug build or in the editor, skips every Bugly
            // call below, including the UserToken lookup.
            if (Assets.Target.Common.Tools.DebugToggles.BuglyEnabled && !String.IsNullOrEmpty(appID))
            {
                // Configuration of Bugly.
                BuglyAgent.ConfigDebugMode(false);

                // Configure Initialize of Bugly.
                BuglyAgent.InitWithAppId(appID);
                BuglyAgent.EnableExceptionHandler();

                // Configure auto log-report. This report only for error-log.
                BuglyAgent.ConfigAutoReportLogLevel(LogSeverity.LogException);

                // Set info about this session.
                BuglyAgent.SetUserId(context.Session[PlugInContext.SessionKey.UserToken]);
                BuglyAgent.ConfigAutoQuitApplication(true);
            }

            mIsInitialized = true;
        }
    }
}
