/*
 * Runs as the application's single Unity entry component. Awake records the first instance in a
 * static slot, and Start sets up resource caching, the platform and localization. Unity's
 * per-frame callbacks are forwarded to virtual hooks that subclasses override, and the base update
 * drives the SystemManager. An optional FPS counter samples frames in Update and is drawn in OnGUI
 * before the render window manager. Quitting runs the exit hook, clears the instance and frees
 * memory.
 */
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;
using DALRITRO.Localization;
using DALRITRO.Network;
using SC.Platform;
using DALRITRO.View;
using System;
using UnityEngine;

namespace DALRITRO.App {

    public class AppBase : MonoBehaviour {
    #region Private Types

    #endregion

    #region Public Properties

    /// <summary>
    /// 应用程序实例
    /// </summary>
    public static AppBase Instance {
        get {
            return m_instance;
        }
    }

    /// <summary>
    /// 系统管理
    /// </summary>
    public SystemManager Systems { get; private set; }

    /// <summary>
    /// FPS
    /// </summary>
    public static int FPS { get; private set; }
    #endregion

    #region Public Editor Members

    /// <summary>
    /// 资源是否缓存
    /// </summary>
    [HideInInspector]
        [SerializeField]
    public bool isPersistent = false;

    #endregion

    #region Public Methods

    /// <summary>
    /// 回收
    /// </summary>
    public static void Collect()
    {
        // Unused assets are unloaded first, then a managed garbage collection runs; quitting calls
        // this too.
        UnityEngine.Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    #endregion

    #region Nonpublic Constructs
    protected AppBase() {
        // Systems exist from construction, before Awake or Start, so every hook can reach them.
        Systems = new SystemManager(this);
    }

    protected static AppBase m_instance = null;
    #endregion

    #region Nonpublic Members

    float m_FrameTime;

    int m_FrameCount = 0;

    private void UpdateFPS()
    {
        var deltaTime = Time.deltaTime;

        m_FrameCount++;
        m_FrameTime += deltaTime;
        // Counts frames until at least one second of frame time has passed, then publishes the
        // count. For example, 30 frames of 0.034 s reach 1.02 s and publish 30. Any time past one
        // second is dropped by the reset to zero.
        if (m_FrameTime >= 1.0f)
        {
            FPS = m_FrameCount;
            m_FrameCount = 0;
            m_FrameTime = 0;
        }
    }

    bool m_showFPS;

    private void ShowFPS()
    {
        var size = new Vector2(200, 50);
        GUILayout.BeginArea(new Rect(0, Screen.height - size.y, size.x, size.y));

        var oldColor = GUI.color;
        var targetFrameRate = Application.targetFrameRate;
        // Colors are relative to Application.targetFrameRate: with a target of 60, an FPS above 54
        // is green, above 36 yellow, and otherwise red.
        if (FPS > targetFrameRate * 0.9f)
        {
            GUI.color = Color.green;
        }
        else if (FPS > targetFrameRate * 0.6f)
        {
            GUI.color = Color.yellow;
        }
        else
        {
            GUI.color = Color.red;
        }
        GUILayout.Label(string.Format("FPS: {0}", FPS));
        if(BattleRoomAgent.singleton.IsConnected)
        {
            GUILayout.Label(string.Format("Ping: {0}", BattleRoomAgent.singleton.Statistic.DelayStatistic.Current));
        }
        GUI.color = oldColor;
        GUILayout.EndArea();
    }
    #endregion

    protected virtual void OnInitInstance() {
        LocalizationService.Instance.CurrentLanguage = SystemLanguage.English;
        LocalizationService.Instance.Load();
        m_showFPS = false;
        this.OnLoad();
    }

    protected virtual void OnLoad() {
    }


    protected virtual void OnUpdate(float deltaTime) {
        Systems.Update(deltaTime);
    }

    protected virtual void OnLateUpdate(float deltaTime) {
    }

    protected virtual void OnFixedUpdate(float deltaTime) {
    }

    protected virtual void OnExitInstance() { }

    void Awake() {
        SCLogger.Log("激活客户端");

        // A second instance only logs an error; the first one stays as Instance.
        if(m_instance == null)
        {
            m_instance = this;
        }
        else
        {
            SCLogger.LogError("已存在多份应用程序脚本");
        }
    }

    void Start() {
        SCLogger.Log("启动客户端");
        Resource.isPersistent = this.isPersistent;
        PlatformHelper.Init();
        // Initialization runs in Start rather than Awake, so Instance is already assigned when
        // OnInitInstance and OnLoad run.
        OnInitInstance();
    }

    void Update() {
        var deltaTime = Time.deltaTime;
        OnUpdate(deltaTime);

        if (m_showFPS)
        {
            UpdateFPS();
        }


    }
    
    void LateUpdate() {
        var deltaTime = Time.deltaTime;
        OnLateUpdate(deltaTime);
    }

    void FixedUpdate() {
        var deltaTime = Time.deltaTime;
        OnFixedUpdate(deltaTime);
    }

    protected virtual void OnGUI()
    {
        if (m_showFPS)
        {
            ShowFPS();            
        }
        
        // The render window manager draws in every GUI pass, whether or not FPS is shown.
        RenderWindowMgr.Instance.Render();
    }

    void OnApplicationQuit() {
        OnExitInstance();
        // Instance is null from this point on, before memory is freed.
        m_instance = null;
        Collect();
        SCLogger.Log("退出客户端");
    }
}
}
