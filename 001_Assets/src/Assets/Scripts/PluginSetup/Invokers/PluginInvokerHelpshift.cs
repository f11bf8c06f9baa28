namespace DALRITRO.PluginSetup.Invokers
{
    using DALRITRO.PluginSetup;
    using Assets.Target.App.Game.Utils;

    class PluginInvokerHelpshift : PluginInvoker
    {
        private bool mIsInitialized;

        public PluginInvokerHelpshift()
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

            // create helpshift api for android
            HelpShiftHelper.Instance.Init(Config.PluginConfig.HELPSHIFT_API_KEY,
                Config.PluginConfig.HELPSHIFT_DOMAIN_NAME,
                Config.PluginConfig.HELPSHIFT_APP_ID,
                context.Session[PlugInContext.SessionKey.UserToken]);

            mIsInitialized = true;
        }
    }
}
