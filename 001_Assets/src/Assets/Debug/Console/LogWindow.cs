/*
 * Captures every Unity log message into a static list through
 * Application.logMessageReceivedThreaded and shows it as a filterable, colour-coded list. Listen
 * must run before anything is collected, and ListenLog appends under a lock because that event can
 * fire off the main thread. The toolbar can clear the list after a confirmation box, write it with
 * stack traces to a timestamped file in logFolder, open that folder or hide the window. The list
 * and the folder path are static, so every instance shares them.
 */
namespace PrinoVio
{

    using System;
    using System.Collections.Generic;
    using DALRITRO.Basic.BundleResource;
    using DALRITRO.View;
    using UnityEngine;
/// <summary>
/// 日志显示界面
/// </summary>
public class LogWindow : RenderWindow
{
    private class LogInfo
    {
        /// <summary>
        /// Message text as received from Unity. The stackTrace field holds its trace, and type
        /// holds the LogType cast to int, which is used as an index into the filter arrays.
        /// </summary>
        public string condition;
        // 输出语句
        public string stackTrace;
        // 类型 
        public int type;
    }

    // 是否监听日志事件
    private static bool m_isListen = false;

    // 日志信息列表
    private static List<LogInfo> m_LogList = new List<LogInfo>();

    // 日志文件夹
    private static string m_logFolder = string.Empty;

    /// 日志文件夹
    public static string logFolder
    {
        get
        {
            // The path is built lazily and cached. An empty value, whether initial or set by
            // ClearLogFolder, makes the next read rebuild the path and create the directory.
            if (string.IsNullOrEmpty(m_logFolder))
            {
                if (Application.isMobilePlatform)
                {
                    m_logFolder = string.Format("{0}/data/log/", Application.persistentDataPath);
                }
                else
                {
                    // Off mobile, every occurrence of Assets is removed from dataPath, so a
                    // dataPath of /Game/Assets gives a log folder under /Game/.
                    m_logFolder = string.Format("{0}/data/log/", Application.dataPath.Replace("Assets", string.Empty));
                }


                if (!System.IO.Directory.Exists(m_logFolder))
                {
                    System.IO.Directory.CreateDirectory(m_logFolder);
                }
            }

            return m_logFolder;
        }
    }

    // 重置日志文件夹路径
    private static void ClearLogFolder()
    {
        m_logFolder = string.Empty;
    }

    // 默认在日志中写入堆栈信息
    private static bool ENABLED_WRITE_STACKTRACE = true;
    /// <summary>
    /// These three arrays are indexed by (int)LogType in Unity's order Error, Assert, Warning, Log,
    /// Exception, so each must keep exactly five entries in that order.
    /// </summary>
    private bool[] m_selected = new bool[]{true, true, true, true, true};
    private string[] m_bars = new string[]{"<color=#ff0000>错误</color>", "<color=#00ffff>断言</color>", "<color=#ffff00>警告</color>", "日志", "<color=#ff00ff>异常</color>"};
    private string[] m_colors = new string[]{"<color=#ff0000>", "<color=#00ffff>", "<color=#ffff00>", "<color=#ffffff>", "<color=#ff00ff>"};

    /// 开始监听日志
    public static void Listen()
    {
        // The flag stops repeat calls from subscribing ListenLog a second time, which would record
        // each message twice.
        if (!m_isListen)
        {
            if (m_logCallback == null)
            {
                m_logCallback = ListenLog;
            }
            Application.logMessageReceivedThreaded += m_logCallback;
            m_isListen = true;
        }

    }

    protected override void OnInitialized()
    {
        if (m_beExitResourceCallback == null)
        {
            m_beExitResourceCallback = ClearLogFolder;
        }
        // Hands ClearLogFolder to Resource.ListenPath so that callback can empty the cached path.
        // The delegate is cached, so later initialisations pass the same instance.
        Resource.ListenPath(m_beExitResourceCallback);

        base.OnInitialized();
    }

    protected override void OnPreRender()
    {

    }

    protected override void OnRender()
    {
        base.OnRender();

        GUILayout.BeginHorizontal();
        for (int i = 0; i < m_bars.Length; ++i)
        {
            m_selected[i] = GUILayout.Toggle(m_selected[i], m_bars[i]);
        }
        GUILayout.EndHorizontal();

        int count = m_LogList.Count;
        for (int i = 0; i < count; ++i)
        {
            LogInfo log = m_LogList[i];
            // A log is drawn only when its type's toggle is on, and rich-text colour tags wrap the
            // message.
            if (m_selected[log.type])
            {
                GUILayout.Label(m_colors[log.type] + log.condition + "</color>");
            }
        }
    }

    protected override void OnPostRender()
    {
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("<color=#ff0000>清空</color>")) {
            MessageBox.Show(delegate()
            {
                m_LogList.Clear();
            }, delegate() {
                // ignore
            }, "是否清除日志?" );
        }
        if (GUILayout.Button("<color=#00ff00>保存</color>")) {
            // The count is read once, so messages that arrive during the write are left out of
            // this file.
            int count = m_LogList.Count;
            DateTime date = DateTime.Now;
            // The file name has second resolution, and AppendText means two saves within the same
            // second add to one file instead of replacing it.
            string filename = date.ToString( "yyyy.MM.dd.HH.mm.ss" );
            string filepath = string.Format( "{0}{1}.log", logFolder, filename );

            using( System.IO.StreamWriter log = System.IO.File.AppendText( filepath ) ){
                for( int i = 0; i < count; ++i )
                {
                    LogInfo msg = m_LogList[i];

                    log.WriteLine( msg.condition );
                    if( ENABLED_WRITE_STACKTRACE )
                    {
                        // Each trace line is written tab-indented under its message.
                        string[] lines = msg.stackTrace.Split( new char[]{ '\n' } );
                        foreach( string line in lines )
                        {
                            log.WriteLine( string.Format( "\t{0}", line ) );
                        }
                    }
                }
            }
            MessageBox.Show("<color=#00ff00>保存[<color=#ff0000>{0}.log</color>]完毕</color>", filename );
        }
        if (GUILayout.Button("<color=#ffff00>打开文件夹</color>")) {
            System.Diagnostics.Process.Start( logFolder );
        }
        if (GUILayout.Button("<color=#ff00ff>关闭</color>"))
        {
            Hide();
        }
        GUILayout.EndHorizontal();
    }

    // 监听日志输出
    static void ListenLog(string condition, string stackTrace, LogType type)
    {
        LogInfo info = new LogInfo();
        lock(m_LogList){
            info.condition = condition;
            info.stackTrace = stackTrace;
            info.type = (int)type;
            m_LogList.Add( info );
}
    }

    static Application.LogCallback m_logCallback;
    static Action m_beExitResourceCallback;
}
}
