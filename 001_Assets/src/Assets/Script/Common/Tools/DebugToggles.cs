namespace Assets.Target.Common.Tools
{
    using System.Diagnostics;

/// <summary>
/// 调试开关 DEBUG模式打包时自动返回关闭状态
/// </summary>
public class DebugToggles
{
    /// <summary>
    /// 是否处于Debug状态
    /// </summary>
    public static readonly bool IsDebug = UnityEngine.Debug.isDebugBuild;

    /// <summary>
    /// 显示/隐藏引擎操作窗口
    /// </summary>
    public static bool EngineWindowVisible = false;

    /// <summary>
    /// 显示/关闭寻路地格显示
    /// </summary>
    public static bool ShowAStarGrid = false;
    /// <summary>
    /// 显示/关闭喷涂地格显示
    /// </summary>
    public static bool ShowPaintingGrid = false;
    /// <summary>
    /// 显示/关闭机器人路径显示
    /// </summary>
    public static bool ShowRobotPath = false;

    /// <summary>
    /// 对局内/外切换退出游戏功能的开关
    /// </summary>
    public static bool InGameExitEnabled = IsDebug;

    /// <summary>
    /// 显示/关闭调试绘制视野
    /// </summary>
    public static bool ShowRoleSyncDebugRender = false;
    /// <summary>
    /// 显示/关闭射线碰撞调试绘制
    /// </summary>
    public static bool ShowProjectileSyncDebugRender = false;
    /// <summary>
    /// 显示/关闭绘制调试绘制
    /// </summary>
    public static bool PaintDebugEnabled = false;

    /* Log开关 */
    public static bool DefaultLogToggle = false;
    /// <summary>
    /// Static fields are initialised in textual order, so each channel copies DefaultLogToggle's
    /// value once, when the type initialises. Assigning DefaultLogToggle later does not update
    /// these fields. To default every channel on, change DefaultLogToggle's initialiser and keep it
    /// declared above them.
    /// </summary>
    public static bool NetLogEnabled = DefaultLogToggle;
    public static bool NetDataLogEnabled = DefaultLogToggle;
    public static bool AILogEnabled = DefaultLogToggle;
    public static bool PaintLogEnabled = DefaultLogToggle;
    public static bool LoginLogEnabled = DefaultLogToggle;
    public static bool SyncContextLogEnabled = DefaultLogToggle;
    public static bool SyncTurnLogEnabled = DefaultLogToggle;
    public static bool SyncLogicLogEnabled = DefaultLogToggle;
    public static bool SyncRenderLogEnabled = DefaultLogToggle;
    public static bool SyncInputLogEnabled = DefaultLogToggle;
    public static bool BattleLogRecorderLogEnabled = DefaultLogToggle;
    public static bool BattleLogReplayerLogEnabled = DefaultLogToggle;
    public static bool BattleLogStorageLogEnabled = DefaultLogToggle;
    /// <summary>
    /// Sync error logging defaults to on, independent of DefaultLogToggle.
    /// </summary>
    public static bool SyncErrorLogEnabled = true;

    //用户输入同步 表驱动BOOL 方便编辑器修改
    public static bool UserFrameSync = true;
    //旧的逻辑模式 1：直接使用渲染逻辑帧1对1转同步帧 不需要协程 无帧同步验证 
    public static bool UseLagacyLogic = true;
    // 异步物理扫描接口替代分发逻辑的同步接口
    public static bool TestAstarInSyncLogicTest = false;
    //做了大改造，暂时关闭帧同步
    public static bool StandAloneSyncLogicTest = true;

    //同步系统物理扫描接口是否异步执行
    public static bool SyncLogicDebugEnabled = false;

    //同步状态验证
    /// <summary>
    /// 发送逻辑同步校验信息
    /// </summary>
    public static bool SendSyncVarifyData = false;
    /// <summary>
    /// 检查逻辑同步失败，并停止游戏
    /// </summary>
    public static bool CheckSyncFail = false;
    /// <summary>
    /// 发送逻辑同步校验详情
    /// </summary>
    public static bool SendSyncVarifyDetails = false;
    /// <summary>
    /// 本地逻辑同步校验输出到文件
    /// </summary>
    public static bool SyncVarifyLocalDebug = false;

    /// <summary>
    /// 发送
    /// </summary>
    public static bool sendBattleLogFile = false;

    /// <summary>
    /// 开关Bugly sdk
    /// </summary>
    public static bool BuglyEnabled = true;

    /// <summary>
    /// 是否打开HelpShift sdk
    /// </summary>
    public static bool HelpShiftEnabled = true;

    /// <summary>
    /// 开启MobaEditor
    /// </summary>
    public static bool UseMobaEditor = true;

    /// <summary>
    /// use simple model   only build field
    /// </summary>
    public static bool SimpleMode = false;

    /// <summary>
    /// 临时代码
    /// 新的代码架构设计使用标志（包括登陆，新英雄池等功能的使用）
    /// </summary>
    public static bool UseApp_System_Module_Arch = false;

    // 同步开关 关闭回滚同步补丁
    public static bool SyncLatencyHidingEnabled = false;
}
}
