/*
 * Loads the joystick prefab from the uicommon bundle on the ui manifest and clones it into Root.
 * It stores the direct children touch, base and halo as GameObjects, each left null if the prefab
 * fails to load or lacks that child.
 */
using UnityEngine;
namespace Target.App.Game.Views
{
    public class Joystick : DALRITRO.View.UIView
    {
        
        private GameObject _touch;
        
        
        private GameObject _base;
        
        
        private GameObject _halo;
        
        public Joystick()
        {
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "uicommon/prefab/joystick.assetbundle";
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
            // Each child is looked up by name directly under Root; the repeated Find keeps the
            // .gameObject access from running on a missing child.
            _touch = (Root.transform.Find("touch") != null) ? Root.transform.Find("touch").gameObject : null;
            _base = (Root.transform.Find("base") != null) ? Root.transform.Find("base").gameObject : null;
            _halo = (Root.transform.Find("halo") != null) ? Root.transform.Find("halo").gameObject : null;
        }
    }
}
