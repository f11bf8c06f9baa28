/*
 * Loads the shared UI window prefab from the uicommon bundle, clones it into Root, and caches its
 * EventSystem and UICamera child objects. Both are direct children of Root. If Root is null after
 * loading, the method returns before the lookups and both fields stay null.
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
    public partial class UIWindow : UIView
    {
        #region 组件
		private GameObject _EventSystem;
		private GameObject _UICamera;

		#endregion

        public UIWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "uicommon/prefab/uiwindow.assetbundle";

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
			
			this._EventSystem = Root.transform.Find("EventSystem")?.gameObject;
			this._UICamera = Root.transform.Find("UICamera")?.gameObject;
        }

		
    }
}
