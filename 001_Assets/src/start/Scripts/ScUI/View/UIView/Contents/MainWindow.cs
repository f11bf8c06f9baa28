/*
 * Loads the main window prefab, clones it into Root, and resolves a fixed set of nested children
 * by slash-separated paths. These are the Menu with its Connect, Login and Update entries, their
 * Text labels, and the Skills group with skill1 and skill2. Each lookup gives null rather than
 * throwing when its path is missing.
 */
using UnityEngine;
namespace Target.App.Game.Views
{
    public class MainWindow : DALRITRO.View.UIView
    {
        
        private GameObject _Menu;
        
        
        private GameObject _Connect;
        
        
        private GameObject _Login;
        
        
        private GameObject _Update;

        private GameObject _Skills;
        
        
        private GameObject _skill1;
        
        
        private GameObject _skill2;
        
        
        /// <summary>
        /// Holds exactly three slots: index 0 is the Connect label, 1 the Login label and 2 the
        /// Update label.
        /// </summary>
        private GameObject[] _arr_Text = new GameObject[3];
        
        public MainWindow()
        {
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "mainwindow/prefab/mainwindow.assetbundle";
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
            _Menu = (Root.transform.Find("Menu") != null) ? Root.transform.Find("Menu").gameObject : null;
            // Transform.Find with a path such as Menu/Connect walks down from Root one name per
            // segment, so a missing Menu makes every Menu path null.
            _Connect = (Root.transform.Find("Menu/Connect") != null) ? Root.transform.Find("Menu/Connect").gameObject : null;
            _arr_Text[0] = (Root.transform.Find("Menu/Connect/Text") != null) ? Root.transform.Find("Menu/Connect/Text").gameObject : null;
            _arr_Text[1] = (Root.transform.Find("Menu/Login/Text") != null) ? Root.transform.Find("Menu/Login/Text").gameObject : null;
            _arr_Text[2] = (Root.transform.Find("Menu/Update/Text") != null) ? Root.transform.Find("Menu/Update/Text").gameObject : null;
            _Login = (Root.transform.Find("Menu/Login") != null) ? Root.transform.Find("Menu/Login").gameObject : null;
            _Update = (Root.transform.Find("Menu/Update") != null) ? Root.transform.Find("Menu/Update").gameObject : null;
            // The Skills lookups do not depend on the Menu ones, so a missing Menu still leaves
            // the skill fields set when those children exist.
            _Skills = (Root.transform.Find("Skills") != null) ? Root.transform.Find("Skills").gameObject : null;
            _skill1 = (Root.transform.Find("Skills/skill1") != null) ? Root.transform.Find("Skills/skill1").gameObject : null;
            _skill2 = (Root.transform.Find("Skills/skill2") != null) ? Root.transform.Find("Skills/skill2").gameObject : null;
        }
    }
}
