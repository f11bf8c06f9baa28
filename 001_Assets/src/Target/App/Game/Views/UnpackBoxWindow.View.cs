/*
 * Loads the box-opening window prefab, clones it into Root, and caches its background, the box
 * layer with its two raw images, the item layer with its image and count text, and a mask button.
 * If Root is null after loading, all lookups are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DALRITRO.View;
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;
using DALRITRO.UnityExtention;
using UnityEngine.EventSystems;
using Assets.Target.App;

namespace Target.App.Game.Views
{
    public partial class UnpackBoxWindow : UIView
    {
        #region 组件
		private GameObject _img_bg;
		private GameObject _layer_box;
		private GameObject _rimg_box;
		private GameObject _rimg_role;
		private GameObject _layer_item;
		private GameObject _img_item;
		private GameObject _txt_num;
		private GameObject _btn_mask;

		#endregion

        public UnpackBoxWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "unpackboxwindow/prefab/unpackboxwindow.assetbundle";

			string assetName = FileExtension.GetAssetNameFromBundleName( AssetPath );
			GameObject gameObject = AssetLoader.LoadAsset<GameObject>( ManifestType.ui, AssetPath, assetName );
			if ( null != gameObject )
			{
				Root = gameObject.Clone();
			}

			if ( null == Root )
			{
				return;
			}
			
			this._img_bg = Root.transform.Find("img_bg")?.gameObject;
			this._layer_box = Root.transform.Find("layer_box")?.gameObject;
			// The box and role raw images are children of layer_box, so deactivating layer_box
			// also hides them.
			this._rimg_box = Root.transform.Find("layer_box/rimg_box")?.gameObject;
			this._rimg_role = Root.transform.Find("layer_box/rimg_role")?.gameObject;
			this._layer_item = Root.transform.Find("layer_item")?.gameObject;
			this._img_item = Root.transform.Find("layer_item/img_item")?.gameObject;
			// txt_num is nested inside img_item, two levels below layer_item, so it moves and
			// hides together with the item image.
			this._txt_num = Root.transform.Find("layer_item/img_item/txt_num")?.gameObject;
			this._btn_mask = Root.transform.Find("btn_mask")?.gameObject;
        }

		
    }
}
