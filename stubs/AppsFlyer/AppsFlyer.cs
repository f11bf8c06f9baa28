// Stand-in for the AppsFlyer SDK for Unity (the global AppsFlyer class): the calls the plugin setup
// makes. It keeps what it is given, so a test or the launcher can read it, and reaches no network.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static bool IsDebug { get; private set; }
    public static string DevKey { get; private set; }
    public static string AppID { get; private set; }
    public static string CustomerUserID { get; private set; }
    /// <summary>The callback names loadConversionData was given, in order; no conversion data comes back.</summary>
    public static readonly List<string> ConversionDataRequests = new List<string>();

    public static void setIsDebug(bool shouldEnable) { IsDebug = shouldEnable; }
    public static void init(string devKey) { DevKey = devKey; }
    public static void setAppID(string appID) { AppID = appID; }
    public static void loadConversionData(string callbackObject) { ConversionDataRequests.Add(callbackObject); }
    public static void setCustomerUserID(string id) { CustomerUserID = id; }
}
