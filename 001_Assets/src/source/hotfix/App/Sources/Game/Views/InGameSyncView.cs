/*
 * Loads the in-game sync view prefab, clones it into Root, and caches its Skill1, Skill2 and JMove
 * children by name. It has no component setup, listeners or update logic of its own. A failed load
 * returns early and leaves Root and those three fields null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;
using UnityEngine.UI;

namespace Target.App.Game.Views
{
    public class InGameSyncView : UIView
    {
        private GameObject _Skill1;
        private GameObject _Skill2;
        private GameObject _JMove;

        public InGameSyncView()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "ingamesyncwindow/prefab/ingamesyncview.assetbundle";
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

            _Skill1 = Root.transform.Find("Skill1")?.gameObject;
            _Skill2 = Root.transform.Find("Skill2")?.gameObject;
            _JMove = Root.transform.Find("JMove")?.gameObject;

        }
    }
}
