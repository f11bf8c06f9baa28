/*
 * Loads the playerheadlineright prefab from the ui asset bundle under uicommon and clones it into
 * Root. It then looks up the direct children img_glow, img_bg, Text and Image by name, and any
 * child that is missing leaves its field null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;

namespace Target.App.Game.Views
{
    public class PlayerHeadLineRight : UIView
    {
        GameObject _img_glow;
        GameObject _img_bg;
        GameObject _Text;
        GameObject _Image;

        public PlayerHeadLineRight()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "uicommon/prefab/playerheadlineright.assetbundle";
            string assetName = FileExtension.GetAssetNameFromBundleName(AssetPath);
            var asset_playerheadlineright = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, AssetPath, assetName);
            if (null != asset_playerheadlineright)
            {
                Root = asset_playerheadlineright.Clone();
            }
            // Only Root is tested here. When it is null, none of the four lookups run and every
            // field keeps its null default.
            if (null == Root)
            {
                return;
            }
            _img_glow = Root.transform.Find("img_glow")?.gameObject;
            _img_bg = Root.transform.Find("img_bg")?.gameObject;
            _Text = Root.transform.Find("Text")?.gameObject;
            _Image = Root.transform.Find("Image")?.gameObject;
        }
    }
}
