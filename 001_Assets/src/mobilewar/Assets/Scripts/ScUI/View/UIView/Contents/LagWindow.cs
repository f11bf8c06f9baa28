/*
 * Loads the lag window prefab from the ui bundle manifest and clones it into Root. It keeps a
 * reference to the prefab's direct child named wait, which stays null if the load fails or that
 * child is missing.
 */
using UnityEngine;
namespace Target.App.Game.Views
{
    public class LagWindow : DALRITRO.View.UIView
    {
        
        private GameObject _wait;
        
        public LagWindow()
        {
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "lagwindow/prefab/lagwindow.assetbundle";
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
            // Find is called twice so that a missing child gives null instead of a
            // NullReferenceException from .gameObject.
            _wait = (Root.transform.Find("wait") != null) ? Root.transform.Find("wait").gameObject : null;
        }
    }
}
