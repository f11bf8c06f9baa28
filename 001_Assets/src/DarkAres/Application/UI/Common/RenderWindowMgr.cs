/*
 * Keeps a registry of render windows keyed by arbitrary IDs and renders them as a group, letting a
 * shared message box block the others. The singleton is created on first access, and at that point
 * registers a hidden MessageBox under MSG_BOX_ID. Render draws each visible window in dictionary
 * enumeration order. Once the message box has rendered and is still visible, the windows visited
 * after it are disabled. HitTest returns the key of the first window whose own hit test succeeds.
 */
using System.Collections.Generic;

namespace DALRITRO.View
{
    /// <summary>
    /// 渲染窗口管理
    /// </summary>
    public class RenderWindowMgr
    {
        #region 单例
        // 单例对象
        private static RenderWindowMgr sInstance;
        public static RenderWindowMgr Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new RenderWindowMgr();
                    // 创建提示信息窗口
                    MessageBox msgBox = sInstance.RegisterWindow<MessageBox>(MSG_BOX_ID, "提示信息", 250, 100);
                    msgBox.Hide();
                }
                return sInstance;
            }
        }
        #endregion

        /// <summary>
        /// Pre-increment makes the first generated ID 1001, then 1002, which keeps generated IDs
        /// away from MSG_BOX_ID 0.
        /// </summary>
        private int mMessageBoxIDGenerator = 1000;
        public int GenerateWindowID()
        {
            return ++mMessageBoxIDGenerator;
        }

        /// <summary>
        /// 提示信息窗口ID
        /// </summary>
        public const int MSG_BOX_ID = 0;

        /// <summary>
        /// 窗口表
        /// </summary>
        protected Dictionary<object, RenderWindow> m_WindowMap = new Dictionary<object, RenderWindow>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public RenderWindowMgr()
        {
        }

        /// <summary>
        /// 窗口注册
        /// </summary>
        /// <typeparam name="T">窗口类型</typeparam>
        /// <param name="nID">窗口ID</param>
        /// <param name="name">窗口名称</param>
        /// <param name="width">窗口宽度</param>
        /// <param name="height">窗口高度</param>
        /// <returns>窗口对象</returns>
        public T RegisterWindow<T>(object nID, string name, int width, int height) where T : RenderWindow, new()
        {
            // 判断客户端是否已经注册过该类型
            RenderWindow renderWindow;
            // For an existing ID, the stored window is returned through an as-cast: a different
            // window type yields null, and the name and size arguments are ignored.
            if (m_WindowMap.TryGetValue(nID, out renderWindow))
            {
                T t = renderWindow as T;
                return t;
            }

            // 创建窗口对象
            T window = new T();

            // 窗口初始化
            window.Initialize(nID, name, width, height);

            // 插入窗口对象
            m_WindowMap.Add(nID, window);

            // 返回窗口对象
            return window;
        }

        /// <summary>
        /// 窗口反注册
        /// </summary>
        /// <param name="ID">窗口ID</param>
        public void UnregisterWindow(object ID)
        {
            // 判断窗口是否存在
            RenderWindow window;
            // An unknown ID is ignored.
            if (m_WindowMap.TryGetValue(ID, out window))
            {
                // 删除窗口对象
                m_WindowMap.Remove(ID);
            }
        }

        /// <summary>
        /// 渲染所有窗口
        /// </summary>
        public void Render()
        {
            // 提示窗口是否可视
            bool bMessageBoxVisible = false;
            // 渲染所有窗口
            foreach (var kv in m_WindowMap)
            {
                if (kv.Value.Visible)
                {
                    // Equals(0) matches only a boxed int 0 key; a zero key of another numeric
                    // type, such as long, does not match.
                    if (kv.Key.Equals(MSG_BOX_ID))
                    {
                        kv.Value.Render();
                        // Read after Render, so a box that hides itself while rendering stops
                        // disabling the windows after it.
                        bMessageBoxVisible = kv.Value.Visible;
                    }
                    else
                    {
                        // 设置窗口启用状态
                        kv.Value.Enable(!bMessageBoxVisible);

                        // 判断窗口是否可视
                        if (kv.Value.Visible)
                        {
                            // 调用可视窗口的渲染函数
				            kv.Value.Render();   
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 查找窗口对象
        /// </summary>
        /// <param name="ID">窗口id</param>
        /// <returns>窗口对象</returns>
        public RenderWindow FindWindow(object ID)
        {
            RenderWindow window;
            if (m_WindowMap.TryGetValue(ID, out window))
            {
                return window;
            }

            return null;
        }

        /// <summary>
        /// 设置窗口启用/禁用
        /// </summary>
        /// <param name="ID">窗口ID</param>
        /// <param name="enable">启用/禁用</param>
        public void SetWindowEnable(object ID, bool enable)
        {
            // 查找窗口对象
            RenderWindow window = FindWindow(ID);
            if (window != null)
            {
                // 设置启用状态
                window.Enable(enable);
            }
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        /// <param name="ID">窗口ID</param>
        public void Show(object ID)
        {
            // 查找窗口对象
            RenderWindow window = FindWindow(ID);
            if (window != null)
            {
                window.Show();
            }
        }

        /// <summary>
        /// 隐藏窗口
        /// </summary>
        /// <param name="ID">窗口ID</param>
        public void Hide(object ID)
        {
            // 查找窗口对象
            RenderWindow window = FindWindow(ID);
            if (window != null)
            {
                window.Hide();
            }
        }

        /// <summary>
        /// 判断鼠标是否命中了窗口
        /// </summary>
        /// <returns>窗口ID/NULL	未命中</returns>
        public object HitTest()
        {
            // 窗口命中测试
            foreach (var kv in m_WindowMap)
            {
                // Returns the first hit in enumeration order, or null when nothing is hit or the
                // map is empty.
                if (kv.Value.HitTest())
                {
                    return kv.Key;
                }
            }

            return null;
        }
    }
}
