namespace Config
{
    /// <summary>
    /// The keys the SDK plugins are set up with (placeholders: no real keys).
    /// </summary>
    public static class PluginConfig
    {
        public const string FACEBOOK_APP_ID = "000000000000000";

        public const string APPSFLYER_DEV_KEY = "appsflyer-dev-key";

        public const string BUGLY_RELEASE_IOS_APPID = "bugly-ios-release";
        public const string BUGLY_DEBUG_ANDROID_APPID = "bugly-android-debug";
        public const string BUGLY_RELEASE_ANDROID_APPID = "bugly-android-release";

        public const string HELPSHIFT_API_KEY = "helpshift-api-key";
        public const string HELPSHIFT_DOMAIN_NAME = "support.example.com";
        public const string HELPSHIFT_APP_ID = "helpshift-app-id";
    }
}
