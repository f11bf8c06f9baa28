/*
 * Loads the in-game UI window prefab, clones it into Root, and caches the panel, the timer and
 * score backgrounds, and the Text child of each background. Only OnInitialize runs code of its
 * own. A failed load returns early and leaves Root and every field null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;
using UnityEngine.UI;

namespace Target.App.Game.Views
{
    public class InGameUIWindow : UIView
    {
        private GameObject _Panel;
        private GameObject _ImageTimerBg;
        private GameObject _ImageScoreBg;
        /// <summary>
        /// Slot 0 holds the Text under ImageTimerBg and slot 1 the Text under ImageScoreBg. Both
        /// children are named Text, so the index is what tells them apart.
        /// </summary>
        private GameObject[] _arr_Text = new GameObject[2];

        public InGameUIWindow()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "ingameuiwindow/prefab/ingameuiwindow.assetbundle";
            string assetName = AssetPath.GetAssetNameFromBundleName();
            GameObject prefab = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, AssetPath, assetName);
            if (null != prefab)
            {
                Root = prefab.Clone();
            }

            if (null == Root)
            {
                return;
            }

            _Panel = Root.transform.Find("Panel")?.gameObject;
            _ImageTimerBg = Root.transform.Find("Panel/ImageTimerBg")?.gameObject;
            _arr_Text[0] = Root.transform.Find("Panel/ImageTimerBg/Text")?.gameObject;
            _arr_Text[1] = Root.transform.Find("Panel/ImageScoreBg/Text")?.gameObject;
            _ImageScoreBg = Root.transform.Find("Panel/ImageScoreBg")?.gameObject;

        }
    }
}
