/*
 * Base of the immediate-mode debug windows. Initialize fixes an ID, a title and a rectangle
 * centred at the top of the screen. Render registers the window with GUI.Window and records
 * whether the mouse is over it. Unity then calls back into onWindowFuncCallback, which wraps the
 * overridable OnPreRender, OnRender and OnPostRender hooks in a scroll view and makes the whole
 * window draggable. Show, Hide and Enable only flip flags that the callback and HitTest read.
 */
using UnityEngine;

namespace DALRITRO.View
{
    /// <summary>
    /// 渲染窗口，提供渲染窗口的调度工具，因为GUI有效输出只能在OnGUI中进行，所以我们不得不修改GUI渲染方案，通过建立渲染管理器，根
    /// 据一定的方案调度我们的GUI，用于调试输出等，使得我们能够更高效的优化和使用GUI
    /// </summary>
    public class RenderWindow
    {
        #region FIELD

        /// <summary>
        /// 窗口结构，窗口位置
        /// </summary>
        protected Rect m_rcWindow;

        /// <summary>
        /// 窗体拖拽范围
        /// </summary>
        protected Rect m_ptWindow;

        /// <summary>
        /// 窗口编号
        /// </summary>
        private int mID;

        /// <summary>
        /// 窗口是否可见
        /// </summary>
        protected bool mVisible;

        /// <summary>
        /// 输入开关，为false时禁用该窗口的输入
        /// </summary>
        protected bool mEnabled = true;

        /// <summary>
        /// 鼠标拾取
        /// </summary>
        private bool mIsMouseHit;

        /// <summary>
        /// 滚动视图
        /// </summary>
        protected Vector2 m_v2Scroll = Vector2.zero;
        #endregion

        #region PUBLIC METHOD

        public RenderWindow() {}

        #region PROPERTY

        /// <summary>
        /// 窗口的编号
        /// </summary>
        public int ID { get { return mID; } }

        /// <summary>
        /// 返回ID prefix,提供子窗口返回
        /// </summary> 
        public int GoBackId { get; set; }

        /// <summary>
        /// 窗口名称
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// 获取窗口启用/停用状态 /
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get { return mEnabled; } }

        /// <summary>
        /// 窗口是否可见
        /// </summary>
        public bool Visible { get { return mVisible; } }

        /// <summary>
        /// GUI 拾取
        /// </summary>
        public bool IsMouseHit { get { return mIsMouseHit; } }
        #endregion

        /// <summary>
        /// 初始化窗口
        /// </summary>
        /// <param name="ID"></param>
        public void Initialize(object ID, string name, int width, int height)
        {
            // 调试窗体容易和引擎窗体相互冲突，所以尝试做一个下个编号的管理，
            // 以便解决冲突问题
            try
            {
                // Any ID whose text form parses as an int is used as is, so 12 and "12" both give
                // 12. A null or non-numeric ID throws and lands in the catch.
                mID = int.Parse(ID.ToString());
            }
            catch
            {
                // Random.Range with int bounds excludes the upper one, so the fallback ID lies in
                // 50000..59999.
                mID = Random.Range(50000, 60000);
            }
            Name = name;
            // Screen的坐标系统在左下角开始，GUI则在左上角开始，纵坐标需要换算
            float fx = (Screen.width - width) * 0.5f;
            float fy = 0.0f;
            // Example: a 400 wide window on a 1920 wide screen starts at x = (1920 - 400) * 0.5 =
            // 760, y = 0.
            m_rcWindow = new Rect(fx, fy, width, height);
            // Window-local rectangle the size of the whole window, used by GUI.DragWindow as the
            // drag region.
            m_ptWindow = new Rect(0, 0, width, height);
            // The hook runs after the ID, name and both rectangles are set, so overrides can read
            // them.
            OnInitialized();
        }

        /// <summary>
        /// Does not check Visible itself. A subclass that must stay hidden returns early before
        /// calling this, as the message box does.
        /// </summary>
        public virtual void Render()
        {
            // register GUI interface，传入标题栏，窗口，可以输入操作的名字
            m_rcWindow = GUI.Window(mID, m_rcWindow, onWindowFuncCallback, Name);
            // 拾取鼠标坐标
            Vector3 MousePos = Input.mousePosition;
            // 转成GUI的格式
            MousePos.y = Screen.height - MousePos.y;
            // Input.mousePosition counts y up from the bottom while GUI rectangles count down from
            // the top, hence the flip. On a 1080 high screen, a mouse at y = 1000 tests as y = 80.
            mIsMouseHit = m_rcWindow.Contains(MousePos);
        }

        /// <summary> 
        /// GUI窗口渲染回调
        /// </summary>
        private void onWindowFuncCallback(int ID)
        {
            // 禁用输入
            int nHotControl = GUIUtility.hotControl;
            // The current hot and keyboard controls are saved so a disabled window can clear them
            // while it draws and put them back afterwards.
            int nKeyboardOpts = GUIUtility.keyboardControl;

            // 禁用默认输入接口
            if (!mEnabled)
            {
                // Clears the active mouse and keyboard controls for the duration of this window's
                // drawing, as the input switch requires.
                GUIUtility.hotControl = 0;
                GUIUtility.keyboardControl = 0;
            }
            // 执行前渲染，可以通过窗口设置类似padding的属性
            OnPreRender();

            // 添加GUI滚动视图
            m_v2Scroll = GUILayout.BeginScrollView(m_v2Scroll);
            // 执行实际渲染
            OnRender();
            // 结束滚动视图
            GUILayout.EndScrollView();

            // 执行后渲染
            OnPostRender();

            // 拖拽
            GUI.DragWindow(m_ptWindow);

            // 恢复输入
            if (!mEnabled)
            {
                // Restores the values saved above, so the active controls outside this window are
                // left as they were.
                GUIUtility.hotControl = nHotControl;
                GUIUtility.keyboardControl = nKeyboardOpts;
            }
        }

        protected virtual void OnInitialized() { }

        /// <summary>
        /// 窗口渲染前处理
        /// </summary>
        protected virtual void OnPreRender() { }

        /// <summary>
        /// 执行渲染
        /// </summary>
        protected virtual void OnRender()
        {
            // Default content: a back button only when GoBackId is positive, flexible space, then
            // a close button on the right.
            GUILayout.BeginHorizontal();
            // 如果有返回ID，从玩个返回
            if (GoBackId > 0 && GUILayout.Button("返回", GUILayout.Width(50)))
            {
                // Shows the window with that ID through the manager, then toggles this one, which
                // hides it when it was visible.
                RenderWindowMgr.Instance.Show(GoBackId);
                ToggleVisible();
            }
            // 中间弹性空间
            GUILayout.FlexibleSpace();
            // 关闭按钮
            if (GUILayout.Button("关闭", GUILayout.Width(50)))
            {
                ToggleVisible();
            }
            // 结束水平布局
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// 窗口渲染后处理
        /// </summary>
        protected virtual void OnPostRender() { }

        /// <summary>
        /// 可见性改变
        /// </summary>
        protected virtual void OnVisibleChanged() { }

        /// <summary>
        /// 启停状态
        /// </summary>
        /// <param name="enabled"></param>
        public void Enable(bool enabled)
        {
            // Read only by the window callback, which suppresses input when false while drawing
            // continues.
            mEnabled = enabled;
        }

        #region UTILITY METHOD

        /// <summary>
        /// 控制可见性
        /// </summary>
        public void Show()
        {
            mVisible = true;
            // Fires even when the flag already had that value.
            OnVisibleChanged();
        }

        public void Hide()
        {
            mVisible = false;
            OnVisibleChanged();
        }

        public void ToggleVisible()
        {
            if (Visible)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// 命中检测
        /// </summary>
        /// <returns></returns>
        public bool HitTest()
        {
            // mIsMouseHit is refreshed only by Render, so the visibility test keeps a hidden
            // window from reporting the position it had when last drawn.
            return mVisible && mIsMouseHit;
        }
        #endregion
        #endregion
    }

}
