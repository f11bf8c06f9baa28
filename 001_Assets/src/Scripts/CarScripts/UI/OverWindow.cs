/*
 * End-of-game window. Start binds the btn_ok child's click and hides the window. Clicking OK shows
 * the loading window again, where a new round can be started, and hides this one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Target.CarScripts.UI
{
    public class OverWindow : UIWindow
    {
        /// <summary>
        /// 加载界面
        /// 开始界面
        /// </summary>
        public LoadingWindow m_LoadingWindow;
        /// <summary>
        /// 确定按钮
        /// 游戏结束界面/确定按钮
        /// </summary>
        private Button m_btn_ok;

        // Use this for initialization
        void Start()
        {
            m_btn_ok = transform.Find("btn_ok").GetComponent<Button>();
            m_btn_ok.onClick.RemoveAllListeners();
            m_btn_ok.onClick.AddListener(onClickBtnOK);
            IsVisible = false;
        }
        /// <summary>
        /// 点击确定按钮，游戏结束界面消失，游戏开始界面开启
        /// </summary>
        private void onClickBtnOK()
        {
            m_LoadingWindow.IsVisible = true;
            IsVisible = false;
        }
    }
}
