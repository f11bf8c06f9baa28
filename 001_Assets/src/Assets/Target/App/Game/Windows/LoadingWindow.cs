/*
 * Loading screen that shows load progress and a version label, and passes login requests to its
 * LoadingModule. OnInitialize wires the two login buttons and caches the progress and version
 * widgets. The buttons start hidden, and showing the window hides them again and starts a normal
 * login straight away. setLoginButtonsEnable lets other code reveal the buttons so that a normal
 * or test login can be chosen by hand.
 */
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;
using UnityEngine;
using UnityEngine.UI;

using Assets.Target.App.Game.Modules;

namespace Assets.Target.App.Game.Windows
{
    public class LoadingWindow : Window
    {
        protected Slider mSliderProgress;

        protected Text mTextProgress;
        private Text m_txt_version;

        public LoadingWindow()
        {
        }

        protected override void OnInitialize()
        {
            SCLogger.Log("<color=#00FF00>{0}</color>", "LoadingWindow.OnInitialize");
            base.OnInitialize();
            this.AttachButton("ButtonNormal", this.onBtnNormalClicked);
            this.AttachButton("ButtonTest", this.onBtnTestClicked);
            this.mSliderProgress = this.GetComponent<Slider>("slider_progress");
            this.mTextProgress = this.GetComponent<Text>("slider_progress/Text");

            this.m_txt_version = this.GetComponent<Text>("txt_version");

            setLoginButtonsEnable(false);
        }

        /// <summary>
        /// Toggles both login buttons together.
        /// </summary>
        public void setLoginButtonsEnable(bool enable)
        {
            this.GetGameObject("ButtonNormal").SetActive(enable);
            this.GetGameObject("ButtonTest").SetActive(enable);
        }

        public void SetProgressValue(float val)
        {
            this.mSliderProgress.value = val;
            // The percentage is rounded up and treats val as a fraction; for example, 0.421 shows
            // 43% and 0.999 shows 100%.
            this.mTextProgress.text = $"{Mathf.CeilToInt(val * 100f)}%";
        }

        public void SetVersion(string version)
        {
            // For example, a version of 1.2 displays as ver:1.2.
            this.m_txt_version.text = $"ver:{version}";
        }

        protected override void OnShow()
        {
            SCLogger.Log("<color=#00FF00>{0}</color>", "LoadingWindow.OnShow");
            base.OnShow();
            this.GetGameObject("ButtonNormal").SetActive(false);
            this.GetGameObject("ButtonTest").SetActive(false);

            // Login runs only when the attached module is a LoadingModule; otherwise showing the
            // window does nothing further.
            LoadingModule _module = this.m_module as LoadingModule;
            if (_module != null)
            {
                _module.doLogin();
            }
        }

        protected void onBtnNormalClicked(Button btn, System.Object[] param)
        {
            LoadingModule _module = this.m_module as LoadingModule;
            if (_module != null)
            {
                _module.doLogin();
            }
        }

        /// <summary>
        /// Uses the same cast check as the normal button but starts the test login instead.
        /// </summary>
        protected void onBtnTestClicked(Button btn, System.Object[] param)
        {
            LoadingModule _module = this.m_module as LoadingModule;
            if (_module != null)
            {
                _module.doTestLogin();
            }
        }

        protected override void OnHide()
        {
            base.OnHide();
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
        }

    }

}
