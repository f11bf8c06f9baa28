/*
 * In-game HUD that shows a score string and a state string, each inside its own background panel.
 * OnInitialize caches both Text components, so it must run before the update methods are called.
 */
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;
using UnityEngine.UI;

namespace UT_Windows
{
    public class InGameUIWindow : Window
    {
        private Text mTxtScore;
        private Text mTxtState;

        public InGameUIWindow()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            mTxtScore = GetComponent<Text>(gameObject, "Panel/ImageScoreBg/Text");
            // The state text sits inside the timer background panel.
            mTxtState = GetComponent<Text>(gameObject, "Panel/ImageTimerBg/Text");
        }

        public void updateStateString(string state)
        {
            mTxtState.text = state;
        }

        public void updateScoreString(string score)
        {
            mTxtScore.text = score;
        }

        /// <summary>
        /// Shows or hides the whole timer background panel, and the state text with it.
        /// </summary>
        public void SetStateStringVisible(bool visible)
        {
            string url = "Panel/ImageTimerBg";
            if (visible)
            {
                ShowNode(url);
            }
            else
            {
                HideNode(url);
            }
        }

        /// <summary>
        /// Shows or hides the score background panel together with its text.
        /// </summary>
        public void SetScoreStringVisible(bool visible)
        {
            string url = "Panel/ImageScoreBg";
            if (visible)
            {
                ShowNode(url);
            }
            else
            {
                HideNode(url); 
            }
        }
    }

}
