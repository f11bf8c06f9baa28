/*
 * Loads the update window prefab, clones it into Root, and caches its two direct children, Bar and
 * Text. When Root is null after loading, the method returns early and both fields stay null.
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
    public partial class UpdateWindow : UIView
    {
        #region 组件
		private GameObject _Bar;
		private GameObject _Text;

		#endregion

        public UpdateWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "updatewindow/prefab/updatewindow.assetbundle";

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
			
			this._Bar = Root.transform.Find("Bar")?.gameObject;
			this._Text = Root.transform.Find("Text")?.gameObject;
        }

		
    }
}
