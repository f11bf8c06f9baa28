/*
 * Drives the in-battle HUD texts. OnLoad binds the window, clears the state text and shows the
 * cached score. SetRemainTime and UpdateUI cache the last seconds and score in mLastSec and
 * mLastScore. They rewrite a text only when its value changes.
 */
using SC;
using DALRITRO.App;
using UT_Windows;

namespace UT_Modules
{
    /// <summary>战斗UI模块</summary>
    [Window(typeof(InGameUIWindow), true)]
    public class InGameUIModule : Module
    {
        public InGameUIWindow mainWindow;

        protected int mLastSec;
        protected int mLastScore;

        #region Functions

        protected override void OnLoad()
        {
            mainWindow = (InGameUIWindow)m_window;
            mainWindow.updateStateString(string.Empty);
            // mLastScore starts at 0, so the first load shows "0 P".
            mainWindow.updateScoreString(string.Format("{0} P", mLastScore));
        }

        /// <summary>计时器刷新</summary>
        /// <param name="sec">秒数</param>
        public void SetRemainTime(int sec)
        {
            if (sec != mLastSec)
            {
                mLastSec = sec;
                // Formats as minutes:seconds, for example 125 seconds gives "02:05".
                var time = string.Format("{0:D2}:{1:D2}", mLastSec / 60, mLastSec % 60);
                mainWindow.updateStateString(time);
            }
        }

        public void SetStateStringVisible(bool visible)
        {
            mainWindow.SetStateStringVisible(visible);
        }

        public void SetScoreStringVisible(bool visible)
        {
            mainWindow.SetScoreStringVisible(visible);
        }

        public void UpdateUI(selritor.sync.controllers.game.actors.role.LogicRole target)
        {
            DALRITRO.Basic.FixNum.Fix scoreValue = target.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Score].Value;
            // The fixed-point score is truncated to an int before comparing.
            int score = (int)scoreValue;
            if (score != mLastScore)
            {
                mLastScore = score;
                mainWindow.updateScoreString(string.Format("{0} P", score));
            }
        }

        #endregion
    }
}
