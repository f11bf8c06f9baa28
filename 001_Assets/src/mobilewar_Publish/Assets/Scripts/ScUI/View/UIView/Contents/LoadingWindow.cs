/*
 * Shows loading progress and a version label. OnInitialize clones the prefab and finds its
 * children. OnInitializeComponent then takes the Slider, the slider's Text child and the version
 * Text, and hides both buttons. SetProgressValue and SetVersion write to those components.
 */
using UnityEngine;
namespace Target.App.Game.Views
{
    public class LoadingWindow : DALRITRO.View.UIView
    {
        
        private GameObject _ButtonNormal;
        
        
        private GameObject _ButtonTest;
        
        
        private GameObject _slider_progress;
        
        
        private GameObject _txt_version;
        
        protected UnityEngine.UI.Slider mSliderProgress;
        
        
        protected UnityEngine.UI.Text mTextProgress;
        
        
        private UnityEngine.UI.Text mTextVersion;
        
        
        public LoadingWindow()
        {
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "loadingwindow/prefab/loadingwindow.assetbundle";
            string path = DALRITRO.UnityExtention.FileExtension.GetAssetNameFromBundleName(AssetPath);
            GameObject orignalObj = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, path);
            if(null != orignalObj)
            {
                Root = DALRITRO.UnityExtention.GameObjectExtension.Clone(orignalObj);
            }
            if(null == Root)
            {
                return;
            }
            _ButtonNormal = (Root.transform.Find("ButtonNormal") != null) ? Root.transform.Find("ButtonNormal").gameObject : null;
            _ButtonTest = (Root.transform.Find("ButtonTest") != null) ? Root.transform.Find("ButtonTest").gameObject : null;
            _slider_progress = (Root.transform.Find("slider_progress") != null) ? Root.transform.Find("slider_progress").gameObject : null;
            _txt_version = (Root.transform.Find("txt_version") != null) ? Root.transform.Find("txt_version").gameObject : null;
        }
        
        /// <summary>
        /// Requires slider_progress and txt_version to have been found, since their fields are used
        /// directly; ButtonTest and ButtonNormal are deactivated here whenever this runs.
        /// </summary>
        protected override void OnInitializeComponent()
        {
            base.OnInitializeComponent();
            mSliderProgress = _slider_progress.GetComponent<UnityEngine.UI.Slider>();
            mTextProgress = DALRITRO.UnityExtention.GameObjectExtension.GetComponentByPath<UnityEngine.UI.Text>(this._slider_progress, "Text", false);
            mTextVersion = _txt_version.GetComponent<UnityEngine.UI.Text>();
            this._ButtonTest.SetActive(false);
            this._ButtonNormal.SetActive(false);
        }
        
        /// <summary>
        /// OnLoaded
        /// <summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
        }
        
        /// <summary>
        /// OnUnloaded
        /// <summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();
        }

        /// <summary>
        /// 设置加载进度0-1
        /// <summary>
        public void SetProgressValue(float val)
        {
            this.mSliderProgress.value = val;
            // The label shows the raw input scaled and rounded up, so 0.421 becomes 42.1 and then
            // 43%. The text itself is not clamped, so 1.5 reads 150%, while Unity's Slider clamps
            // its value to its range.
            this.mTextProgress.text = string.Format("{0}%", Mathf.CeilToInt(val * 100));
        }

        /// <summary>
        /// 设置版本号
        /// <summary>
        public void SetVersion(string version)
        {
            // For example, SetVersion("1.2") shows ver:1.2.
            this.mTextVersion.text = string.Format("ver:{0}", version);
        }
    }
}
