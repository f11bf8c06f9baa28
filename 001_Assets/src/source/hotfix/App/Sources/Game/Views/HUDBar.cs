/*
 * Loads the HUD bar prefab from its UI bundle, clones it into Root, and caches by child path the
 * title, the three bars with their texts, the prompt, the bag and the bag's progress bar. Only
 * OnInitialize runs code of its own here. A failed load returns early and leaves Root and every
 * field null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;

namespace Target.App.Game.Views
{
    public class HUDBar : UIView
    {
        private GameObject _txt_title;
        private GameObject _bar_hp;
        private GameObject _bar_mp;
        private GameObject _bar_pp;
        private GameObject _txt_hp;
        private GameObject _txt_mp;
        private GameObject _txt_pp;
        private GameObject _go_prompt;
        private GameObject _go_bag;
        private GameObject _bar_progress;

        public HUDBar()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "uicommon/prefab/hudbar.assetbundle";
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

            _txt_title = Root.transform.Find("txt_title")?.gameObject;
            _bar_hp = Root.transform.Find("bar_hp")?.gameObject;
            _bar_mp = Root.transform.Find("bar_mp")?.gameObject;
            _bar_pp = Root.transform.Find("bar_pp")?.gameObject;
            _txt_hp = Root.transform.Find("txt_hp")?.gameObject;
            _txt_mp = Root.transform.Find("txt_mp")?.gameObject;
            _txt_pp = Root.transform.Find("txt_pp")?.gameObject;
            _go_prompt = Root.transform.Find("go_prompt")?.gameObject;
            _go_bag = Root.transform.Find("go_bag")?.gameObject;
            // This bar is looked up through go_bag instead of directly under Root. Moving it in
            // the prefab breaks the path and leaves the field null.
            _bar_progress = Root.transform.Find("go_bag/bar_progress")?.gameObject;

        }
    }
}
