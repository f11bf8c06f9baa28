/*
 * Wires the btn_play child button. Clicking it resets the game logic, shows the joystick and
 * countdown windows and hides this window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Target.CarScripts.UI
{
    public class LoadingWindow : UIWindow
    {
        /// <summary>
        /// 游戏逻辑
        /// </summary>
        public Logic.GameLogic m_GameLogic;
        /// <summary>
        /// JoystickWindow
        /// </summary>
        public JoystickWindow m_JoystickWindow;
        /// <summary>
        /// Made visible together with the joystick window when play is clicked.
        /// </summary>
        public CountdownWindow m_CountdownWindow;
        /// <summary>
        /// 游戏开始按钮
        /// </summary>
        Button m_btn_play;

        // Use this for initialization
        void Start()
        {
            m_btn_play = transform.Find("btn_play").GetComponent<Button>();
            // Clears listeners that scripts added earlier before adding the play handler.
            m_btn_play.onClick.RemoveAllListeners();
            m_btn_play.onClick.AddListener(onClickBtnPlay);
        }
        /// <summary>
        /// 点击游戏开始按钮
        /// </summary>
        private void onClickBtnPlay()
        {
            //重置游戏逻辑
            m_GameLogic.Reset();
            //开启游戏输入界面
            m_JoystickWindow.IsVisible = true;
            m_CountdownWindow.IsVisible = true;
            IsVisible = false;
        }
    }
}
