/*
 * Initializes the AppsFlyer SDK once per invoker with the configured dev key, the application
 * identifier as app ID and the session's user token as customer ID, and requests conversion data
 * under "StartUp"; debug builds skip the SDK entirely.
 */
namespace DALRITRO.PluginSetup.Invokers
{
    using UnityEngine;
    using DALRITRO.PluginSetup;

    public class PluginInvokerAppsFlyer : PluginInvoker
    {
        bool mIsInitialized;

        public PluginInvokerAppsFlyer()
        {
        }

        public override void Setup(PlugInContext context)
        {
            base.Setup(context);

            if (mIsInitialized)
                return;
            // Debug builds mark the invoker initialized without touching the SDK, so later Setup
            // calls skip it as well.
            if (Debug.isDebugBuild)
            {
                mIsInitialized = true;
                return;
            }

            AppsFlyer.setIsDebug(true);

            string bundleID = Application.identifier;

            AppsFlyer.init(Config.PluginConfig.APPSFLYER_DEV_KEY);
            AppsFlyer.setAppID(bundleID);
            AppsFlyer.loadConversionData("StartUp");

            // The dictionary indexer throws KeyNotFoundException if UserToken was not stored in
            // the session before Setup.
            AppsFlyer.setCustomerUserID(context.Session[PlugInContext.SessionKey.UserToken]);

            mIsInitialized = true;
        }
    }
}
