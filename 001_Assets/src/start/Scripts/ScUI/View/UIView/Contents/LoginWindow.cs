/*
 * Loads the login window prefab from the ui manifest and clones it into Root. No children are
 * looked up, so the null check on Root only ends the method early.
 */
using UnityEngine;
namespace Target.App.Game.Views
{
    public class LoginWindow : DALRITRO.View.UIView
    {
        
        public LoginWindow()
        {
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "loginwindow/prefab/loginwindow.assetbundle";
            string path = DALRITRO.UnityExtention.FileExtension.GetAssetNameFromBundleName(AssetPath);
            GameObject orignalObj = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, path);
            if(null != orignalObj)
            {
                Root = DALRITRO.UnityExtention.GameObjectExtension.Clone(orignalObj);
            }
            if(null == Root)
            {
                return;
            }
        }
    }
}
