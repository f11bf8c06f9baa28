/*
 * Reusable item view from the shared UI bundle. On initialize it loads and clones its prefab and
 * keeps references to the locker node, its icon, the item node and the score node.
 */
using UnityEngine;
using UnityEngine.UI;
using DALRITRO.UnityExtention;

namespace Target.App.Game.Views
{
    public class dan_item : DALRITRO.View.UIView
    {
        [OpenComponent("locker")]
        private GameObject _locker;
        [OpenComponent("locker/icon")]
        private GameObject _icon;
        [OpenComponent("item")]
        private GameObject _item;
        [OpenComponent("score")]
        private GameObject _score;
        public dan_item()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            //! 根节点路径
            AssetPath = "uicommon/prefab/dan_item.assetbundle";

            //! 资源名
            string name = AssetPath.GetAssetNameFromBundleName();

            //! 绑定资源
            var prefab = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, name);

            //! 克隆对象
            if (null != prefab)
            {
                Root = prefab.Clone();   
            }


            // If the prefab did not load or clone, Root stays null and all four node fields stay
            // unassigned.
            if (null == Root)
            {
                //! 场景对象
                return;
            }

                
                _locker = Root.transform.Find( "locker" )?.gameObject;
                // The icon is looked up under locker, so it must be a child of that node rather
                // than of Root.
                _icon = Root.transform.Find( "locker/icon" )?.gameObject;
                _item = Root.transform.Find( "item" )?.gameObject;
                _score = Root.transform.Find( "score" )?.gameObject;
        }
    }
}
