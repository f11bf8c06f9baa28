namespace DALRITRO.PluginSetup.Invokers
{
    using Facebook.Unity;
    using DALRITRO.PluginSetup;

    class PluginInvokerFacebook : PluginInvoker
    {
        private bool mIsInitialized;

        public PluginInvokerFacebook()
        {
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

            // This invoker reads nothing from the session, so it does not depend on UserToken
            // being stored.
            FB.Init(
                appId: Config.PluginConfig.FACEBOOK_APP_ID,
                cookie: true,
                logging: true,
                status: true,
                xfbml: false,
                frictionlessRequests: true);

            // Guards against repeat calls, since PluginManager.Setup is public and can run more
            // than once.
            mIsInitialized = true;
        }
    }
}
