/*
 * Builds the role upgrade window's view by loading its UI prefab from an asset bundle, cloning it
 * into Root and caching references to the named child objects for the rest of the partial class.
 * OnInitialize first runs the base initialization, then sets AssetPath, derives the asset name
 * from it, and loads and clones the prefab. If Root is null after that, the method returns before
 * any lookup, and every field and array slot keeps its default null. Each lookup is a
 * slash-separated path relative to Root. Arrays gather same-named children from different parents
 * in a fixed index order.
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
    public partial class RoleUpgradeWindow : UIView
    {
        #region 组件
		private GameObject _btn_mask;
		private GameObject _rimg_role;
		private GameObject _btn_back;
		private GameObject _img_shuoming;
		private GameObject _txt_shuoming;
		private GameObject _btn_health;
		private GameObject _btn_attack;
		private GameObject _btn_super;
		private GameObject _layer_up;
		private GameObject _img_arrow_0;
		private GameObject _img_arrow_1;
		private GameObject _img_arrow_2;
		private GameObject _txt_tip_0;
		private GameObject _txt_tip_1;
		private GameObject _txt_tip_2;
		private GameObject _layer_up_value;
		private GameObject _layer_full_value;
		private GameObject _btn_off;
		private GameObject _btn_on;
		/// <summary>
		/// Each array's length equals the number of slots filled in OnInitialize. For example,
		/// _arr_img_icon holds the health, attack and super button icons at 0 to 2, the
		/// upgrade-value icon at 3 and the full-value icon at 4.
		/// </summary>
		private GameObject[] _arr_img_bg = new GameObject[ 3 ] ;
		private GameObject[] _arr_img_icon = new GameObject[ 5 ] ;
		private GameObject[] _arr_img_jindu = new GameObject[ 3 ] ;
		private GameObject[] _arr_txt_name = new GameObject[ 3 ] ;
		private GameObject[] _arr_ani_up = new GameObject[ 3 ] ;
		private GameObject[] _arr_txt_des = new GameObject[ 2 ] ;
		private GameObject[] _arr_txt_value = new GameObject[ 2 ] ;
		private GameObject[] _arr_img_mask = new GameObject[ 2 ] ;
		private GameObject[] _arr_txt_num = new GameObject[ 2 ] ;

		#endregion

        public RoleUpgradeWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            // AssetPath has to be set here because the next line derives the asset name from it.
            AssetPath = "roleupgradewindow/prefab/roleupgradewindow.assetbundle";

			// The asset name inside the bundle is derived from AssetPath by a helper, so changing
			// the bundle path also changes which asset is requested.
			string assetName = FileExtension.GetAssetNameFromBundleName( AssetPath );
			GameObject gameObject = AssetLoader.LoadAsset<GameObject>( ManifestType.ui, AssetPath, assetName );
			if ( null != gameObject )
			{
				// Root is assigned only when the load returned an object; otherwise this code
				// leaves it as it was.
				Root = gameObject.Clone();
			}

			// Without a Root there is nothing to search, so all component fields stay at their
			// defaults.
			if ( null == Root )
			{
				return;
			}
			
			// Transform.Find follows the path from Root one level at a time. Because of ?., a
			// missing node gives a null field instead of an exception, so users of these fields
			// must allow for null.
			this._btn_mask = Root.transform.Find("btn_mask")?.gameObject;
			this._arr_img_bg[0] = Root.transform.Find("img_bg")?.gameObject;
			this._arr_img_bg[1] = Root.transform.Find("layer_up/img_bg")?.gameObject;
			this._arr_img_bg[2] = Root.transform.Find("layer_up/img_bg")?.gameObject;
			this._rimg_role = Root.transform.Find("rimg_role")?.gameObject;
			this._btn_back = Root.transform.Find("btn_back")?.gameObject;
			this._img_shuoming = Root.transform.Find("img_shuoming")?.gameObject;
			this._txt_shuoming = Root.transform.Find("img_shuoming/txt_shuoming")?.gameObject;
			this._btn_health = Root.transform.Find("btn_health")?.gameObject;
			this._arr_img_icon[0] = Root.transform.Find("btn_health/img_icon")?.gameObject;
			this._arr_img_icon[1] = Root.transform.Find("btn_attack/img_icon")?.gameObject;
			this._arr_img_icon[2] = Root.transform.Find("btn_super/img_icon")?.gameObject;
			this._arr_img_icon[3] = Root.transform.Find("layer_up/layer_up_value/img_icon")?.gameObject;
			this._arr_img_icon[4] = Root.transform.Find("layer_up/layer_full_value/img_icon")?.gameObject;
			this._arr_img_jindu[0] = Root.transform.Find("btn_health/img_jindu")?.gameObject;
			this._arr_img_jindu[1] = Root.transform.Find("btn_attack/img_jindu")?.gameObject;
			this._arr_img_jindu[2] = Root.transform.Find("btn_super/img_jindu")?.gameObject;
			this._arr_txt_name[0] = Root.transform.Find("btn_health/txt_name")?.gameObject;
			this._arr_txt_name[1] = Root.transform.Find("btn_attack/txt_name")?.gameObject;
			this._arr_txt_name[2] = Root.transform.Find("btn_super/txt_name")?.gameObject;
			this._arr_ani_up[0] = Root.transform.Find("btn_health/ani_up")?.gameObject;
			this._arr_ani_up[1] = Root.transform.Find("btn_attack/ani_up")?.gameObject;
			this._arr_ani_up[2] = Root.transform.Find("btn_super/ani_up")?.gameObject;
			this._btn_attack = Root.transform.Find("btn_attack")?.gameObject;
			this._btn_super = Root.transform.Find("btn_super")?.gameObject;
			this._layer_up = Root.transform.Find("layer_up")?.gameObject;
			this._img_arrow_0 = Root.transform.Find("layer_up/img_arrow_0")?.gameObject;
			this._img_arrow_1 = Root.transform.Find("layer_up/img_arrow_1")?.gameObject;
			this._img_arrow_2 = Root.transform.Find("layer_up/img_arrow_2")?.gameObject;
			this._txt_tip_0 = Root.transform.Find("layer_up/txt_tip_0")?.gameObject;
			this._txt_tip_1 = Root.transform.Find("layer_up/txt_tip_1")?.gameObject;
			this._txt_tip_2 = Root.transform.Find("layer_up/txt_tip_2")?.gameObject;
			this._layer_up_value = Root.transform.Find("layer_up/layer_up_value")?.gameObject;
			// In _arr_txt_des and _arr_txt_value, index 0 comes from layer_up_value and index 1
			// from layer_full_value.
			this._arr_txt_des[0] = Root.transform.Find("layer_up/layer_up_value/txt_des")?.gameObject;
			this._arr_txt_des[1] = Root.transform.Find("layer_up/layer_full_value/txt_des")?.gameObject;
			this._arr_txt_value[0] = Root.transform.Find("layer_up/layer_up_value/txt_value")?.gameObject;
			this._arr_txt_value[1] = Root.transform.Find("layer_up/layer_full_value/txt_value")?.gameObject;
			this._layer_full_value = Root.transform.Find("layer_up/layer_full_value")?.gameObject;
			this._btn_off = Root.transform.Find("layer_up/btn_off")?.gameObject;
			// In _arr_img_mask and _arr_txt_num, index 0 belongs to btn_off and index 1 to btn_on.
			this._arr_img_mask[0] = Root.transform.Find("layer_up/btn_off/img_mask")?.gameObject;
			this._arr_img_mask[1] = Root.transform.Find("layer_up/btn_on/img_mask")?.gameObject;
			this._arr_txt_num[0] = Root.transform.Find("layer_up/btn_off/txt_num")?.gameObject;
			this._arr_txt_num[1] = Root.transform.Find("layer_up/btn_on/txt_num")?.gameObject;
			this._btn_on = Root.transform.Find("layer_up/btn_on")?.gameObject;
        }

		
    }
}
