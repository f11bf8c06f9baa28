/*
 * Pops up a fixed 400 by 300 message window through the window manager in one of two modes. One is
 * a plain notice with a single button. The other is a confirm box with two buttons that runs the
 * caller's callbacks. Each static Show overload takes an ID from the manager, registers the box,
 * sets its text and makes it visible. After that the manager drives Render, which keeps the box on
 * top and hands layout to OnRender through the base window's callback.
 */
using UnityEngine;

namespace DALRITRO.View
{
    /// <summary>
    /// 调试框
    /// </summary>
    public class MessageBox : RenderWindow
    {
        /// <summary>
        /// Runs after the box is hidden when its confirm button is pressed. Only the two-callback
        /// Show sets it, and the single-button layout never calls it.
        /// </summary>
        public System.Action OnConfirm { get; set; }

        public System.Action OnCancel { get; set; }

        /// <summary>
        /// Set only by the two-callback Show. It picks the two-button layout and the yellow title
        /// instead of the green one.
        /// </summary>
        private bool m_isConfrim;

        #region FIELD

        /// <summary>
        /// 需要输出的语句
        /// </summary>
        private string m_content = string.Empty;
        #endregion

        #region PUBLIC METHOD

        public MessageBox() : base() {}

        /// <summary>
        /// 输出值
        /// </summary>
        public string Content { get { return m_content; } set { m_content = value; } }

        public override void Render()
        {
            // Returns before GUI.Window is called, so a hidden box is not drawn and its mouse-hit
            // flag keeps its last value.
            if (Visible == false)
            {
                return;
            }
            // Raised and focused on every frame it is visible, so it stays above other windows
            // until dismissed.
            GUI.BringWindowToFront(ID);
            GUI.FocusWindow(ID);
            // Replaces, each frame, the name given at registration (the formatted message text)
            // with a fixed coloured title.
            Name = string.Format("<color=#{0}>信息提示</color>", m_isConfrim ? "ffff22" : "22ff22"); ;
            base.Render();
        }

        protected override void OnRender()
        {
            Rect rcContent = new Rect(10.0f, 5.0f, m_rcWindow.width - 20, m_rcWindow.height - 30);
            Rect rcButton = new Rect(10.0f, m_rcWindow.height-55, m_rcWindow.width - 40, 30);
            GUILayout.BeginArea(rcContent);
            GUILayout.Label(m_content);
            GUILayout.EndArea();
            GUILayout.BeginArea(rcButton);
            GUILayout.BeginHorizontal();
            if (m_isConfrim)
            {
                // Centres two buttons. With the 400 pixel width the leading and trailing spaces
                // are 400 * 0.5 - 80 = 120 each, with 20 between the buttons.
                float nButtonPos = m_rcWindow.width * 0.5f - 80;
                GUILayout.Space(nButtonPos);
                if (GUILayout.Button("<color=#22ff22>确定</color>"))
                {
                    // Hiding comes before the callback, so a callback that shows a window again is
                    // not undone by this click.
                    Hide();
                    if (OnConfirm != null)
                    {
                        OnConfirm();
                    }
                }
                GUILayout.Space(20);
                if (GUILayout.Button("<color=#ff2222>取消</color>"))
                {
                    Hide();
                    if (OnCancel != null)
                    {
                        OnCancel();
                    }
                }
                GUILayout.Space(nButtonPos);
            }
            else
            {
                // 按钮位置
                float nButtonPos = m_rcWindow.width * 0.5f - 45;
                // Single-button layout: with a width of 400 the space on each side is 400 * 0.5 -
                // 45 = 155.
                GUILayout.Space(nButtonPos);
                if (GUILayout.Button("<color=#22ff22>确认</color>"))
                {
                    Hide();
                }
                GUILayout.Space(nButtonPos);
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        

        /// <summary>
        /// 显示接口
        /// </summary>
        public static MessageBox Show(string format, params object[] args)
        {
            // 获取ID
            int window_id = RenderWindowMgr.Instance.GenerateWindowID();
            // 注册
            MessageBox info_box = RenderWindowMgr.Instance.RegisterWindow<MessageBox>(
                window_id, string.Format(format, args), 400, 300);
            // The text is formatted a second time for the label; the registered name above is
            // overwritten by Render anyway.
            info_box.Content = string.Format(format, args);
            // 显示
            info_box.Show();

            return info_box;
        }

        /// <summary>
        /// 显示接口
        /// </summary>
        public static MessageBox Show(System.Action onOK, System.Action onCancel, string format, params object[] args)
        {
            // 获取ID
            int window_id = RenderWindowMgr.Instance.GenerateWindowID();
            // 注册
            MessageBox info_box = RenderWindowMgr.Instance.RegisterWindow<MessageBox>(
                window_id, string.Format(format, args), 400, 300);
            info_box.Content = string.Format(format, args);

            info_box.OnConfirm = onOK;
            info_box.OnCancel = onCancel;
            info_box.m_isConfrim = true;

            // 显示
            info_box.Show();

            return info_box;
        }
        #endregion
    }
}
