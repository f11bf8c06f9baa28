/*
 * Loads the toast window prefab from its UI asset bundle, clones it into Root, and caches the
 * animator node along with its background image and text children. If Root is null after loading,
 * the method returns and the three fields stay null.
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
    public partial class TosatWindow : UIView
    {
        #region 组件
		private GameObject _animator;
		private GameObject _img_bg;
		private GameObject _txt;

		#endregion

        public TosatWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "tosatwindow/prefab/tosatwindow.assetbundle";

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
			
			// img_bg and txt are both looked up under animator, so moving them out of that node in
			// the prefab leaves these fields null.
			this._animator = Root.transform.Find("animator")?.gameObject;
			this._img_bg = Root.transform.Find("animator/img_bg")?.gameObject;
			this._txt = Root.transform.Find("animator/txt")?.gameObject;
        }

		
    }
}
