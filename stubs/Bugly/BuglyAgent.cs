// Stand-in for the Bugly crash-report SDK for Unity (the global BuglyAgent class and LogSeverity): the
// calls the plugin setup makes. It keeps the settings it is given, so a test or the launcher can read
// them, and reports nothing.
public enum LogSeverity
{
    LogException
}

public static class BuglyAgent
{
    public static bool DebugMode { get; private set; }
    public static string AppId { get; private set; }
    public static bool ExceptionHandlerEnabled { get; private set; }
    public static LogSeverity AutoReportLogLevel { get; private set; }
    public static string UserId { get; private set; }
    public static bool AutoQuitApplication { get; private set; }

    public static void ConfigDebugMode(bool enable) { DebugMode = enable; }
    public static void InitWithAppId(string appId) { AppId = appId; }
    public static void EnableExceptionHandler() { ExceptionHandlerEnabled = true; }
    public static void ConfigAutoReportLogLevel(LogSeverity level) { AutoReportLogLevel = level; }
    public static void SetUserId(string userId) { UserId = userId; }
    public static void ConfigAutoQuitApplication(bool autoQuit) { AutoQuitApplication = autoQuit; }
}
