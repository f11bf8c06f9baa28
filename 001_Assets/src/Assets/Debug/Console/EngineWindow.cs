/*
 * Launcher menu that starts log capture when it initializes and then draws one 32-pixel-high
 * button per debug view. Each button registers its window type with RenderWindowMgr under a fixed
 * RenderWindowType slot, title and size. It then points the new window's GoBackId at Main, shows
 * that window and hides this menu.
 */
namespace PrinoVio
{
    using DALRITRO.View;
    using UnityEngine;
/// <summary>
/// 引擎界面按钮，提供快捷管理界面窗口的访问
/// </summary>
public class EngineWindow : RenderWindow
{
    protected override void OnInitialized ()
    {
        base.OnInitialized ();
        // Log capture starts here rather than when the log window opens, so messages logged before
        // the user opens that window are still collected. Listen ignores repeat calls.
        LogWindow.Listen ();
    }

    protected override void OnRender ()
    {
        base.OnRender ();

        // All buttons share this height so the menu rows line up.
        float height = 32;
        if (GUILayout.Button("状态", GUILayout.Height(height))) {
            // The width and height arguments follow the title, e.g. 500 by 500 for the state
            // monitor and 640 by 480 for the log viewer.
            StateWindow window = RenderWindowMgr.Instance.RegisterWindow<StateWindow>(RenderWindowType.RenderWindow_1,
                "状态监视器", 500, 500);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            // Hiding the menu after showing the target leaves the chosen debug window on screen by
            // itself.
            Hide();
        }

        if (GUILayout.Button("机器人", GUILayout.Height(height))) {
            RobotStateWindow window = RenderWindowMgr.Instance.RegisterWindow<RobotStateWindow>(RenderWindowType.RenderWindow_2,
                "机器人状态", 400, 360);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("日志", GUILayout.Height(height))) {
            LogWindow window = RenderWindowMgr.Instance.RegisterWindow<LogWindow>(RenderWindowType.RenderWindow_3,
                "日志显示器", 640, 480);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("房间", GUILayout.Height(height))) {
            RoomStateWindow window = RenderWindowMgr.Instance.RegisterWindow<RoomStateWindow>(RenderWindowType.RenderWindow_4,
                "房间状态", 280, 500);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("喷涂", GUILayout.Height(height))) {
            PaintWindow window = RenderWindowMgr.Instance.RegisterWindow<PaintWindow>(RenderWindowType.RenderWindow_5,
                "喷涂状态", 250, 360);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("测试", GUILayout.Height(height))) {
            // Each entry uses a distinct RenderWindowType value: RenderWindow_1 to _5 for the
            // first five and named values for the rest. A new entry follows the same register,
            // GoBackId, Show, Hide sequence.
            DebugWindow window = RenderWindowMgr.Instance.RegisterWindow<DebugWindow>(RenderWindowType.Debug,
                "测试功能", 400, 360);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("教程", GUILayout.Height(height))) {
            TutorialWindow window = RenderWindowMgr.Instance.RegisterWindow<TutorialWindow>(RenderWindowType.Tutorial,
                "教程状态", 250, 360);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("缓存", GUILayout.Height(height)))
        {
            ObjectCacheStateWindow window = RenderWindowMgr.Instance.RegisterWindow<ObjectCacheStateWindow>(
                RenderWindowType.ObjectCache, "缓存查看", 280, 500);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("回放", GUILayout.Height(height)))
        {
            BattleReplayWindow window = RenderWindowMgr.Instance.RegisterWindow<BattleReplayWindow>(
                RenderWindowType.BattleReplay, "回放", 280, 500);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }

        if (GUILayout.Button("模块", GUILayout.Height(height)))
        {
            ModuleStateWindow window = RenderWindowMgr.Instance.RegisterWindow<ModuleStateWindow>(
                RenderWindowType.ModuleState, "模块状态", 280, 500);
            window.GoBackId = RenderWindowType.Main;
            window.Show();
            Hide();
        }
    }
}
}
