/*
 * Loads the message box prefab from the uicommon bundle on the ui manifest and clones it into
 * Root. It keeps the direct children UICamera and EventSystem, each null if absent.
 */
using UnityEngine;
namespace Target.App.Game.Views
{
    public class MessageBoxWindow : DALRITRO.View.UIView
    {
        
        private GameObject _UICamera;
        
        
        private GameObject _EventSystem;
        
        public MessageBoxWindow()
        {
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "uicommon/prefab/messageboxwindow.assetbundle";
            string path = DALRITRO.UnityExtention.FileExtension.GetAssetNameFromBundleName(AssetPath);
            GameObject orignalObj = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, path);
            if(null != orignalObj)
            {
                Root = DALRITRO.UnityExtention.GameObjectExtension.Clone(orignalObj);
            }
            // A failed load leaves Root unassigned here; when Root is null, the child lookups are
            // skipped and both fields stay null.
            if(null == Root)
            {
                return;
            }
            _UICamera = (Root.transform.Find("UICamera") != null) ? Root.transform.Find("UICamera").gameObject : null;
            _EventSystem = (Root.transform.Find("EventSystem") != null) ? Root.transform.Find("EventSystem").gameObject : null;
        }
    }
}
