/*
 * Loads the tutorial window prefab from its UI asset bundle and clones it into Root. No child
 * references are cached, so this part of the class only supplies the root object. If the load
 * returns nothing, the method returns without assigning Root.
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
    public partial class TutorialWindow : UIView
    {
        #region 组件

		#endregion

        public TutorialWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "tutorialwindow/prefab/tutorialwindow.assetbundle";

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
			
        }

		
    }
}
