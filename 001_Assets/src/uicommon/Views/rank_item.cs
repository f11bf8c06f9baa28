/*
 * Loads the rank_item prefab from the ui asset bundle under uicommon, clones it into Root, and
 * caches its five direct children Number, Image, Name, rank and country. Each child that is not
 * found leaves its field null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;

namespace Target.App.Game.Views
{
    public class rank_item : UIView
    {
        GameObject _Number;
        GameObject _Image;
        GameObject _Name;
        GameObject _rank;
        GameObject _country;

        public rank_item()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "uicommon/prefab/rank_item.assetbundle";
            string assetName = FileExtension.GetAssetNameFromBundleName(AssetPath);
            var asset_rank_item = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, AssetPath, assetName);
            if (null != asset_rank_item)
            {
                Root = asset_rank_item.Clone();
            }
            // With no Root the method returns early, so none of the five lookups run and every
            // field stays null.
            if (null == Root)
            {
                return;
            }
            _Number = Root.transform.Find("Number")?.gameObject;
            _Image = Root.transform.Find("Image")?.gameObject;
            _Name = Root.transform.Find("Name")?.gameObject;
            _rank = Root.transform.Find("rank")?.gameObject;
            _country = Root.transform.Find("country")?.gameObject;
        }
    }
}
