/*
 * Explanation dialog. It loads and clones its prefab and finds its nodes, then fills the content
 * text from the string table. It closes itself when the OK button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using Target.App.Game.SCGenerated;
using DALRITRO.UnityExtention;

namespace Target.App.Game.Views
{
    public class BoxExplainWindow : DALRITRO.View.UIView
    {
        [OpenComponent("img_mask")]
        private GameObject _img_mask;
        [OpenComponent("img_bg")]
        private GameObject _img_bg;
        [OpenComponent("txt_content")]
        private GameObject _txt_content;
        [OpenComponent("btn_ok")]
        private GameObject _btn_ok;
        [OpenComponent("btn_ok/Text")]
        private GameObject _Text;
        private Text m_content;
        public BoxExplainWindow()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            AssetPath = "boxexplainwindow/prefab/boxexplainwindow.assetbundle";

            //! 资源名
            string name = AssetPath.GetAssetNameFromBundleName();

            //! 绑定资源
            var prefab = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, name);

            //! 克隆对象
            if (null != prefab)
            {
                Root = prefab.Clone();   
            }


            // Without a Root the node fields stay unassigned, and OnInitializeComponent reads
            // _txt_content and _btn_ok.
            if (null == Root)
            {
                //! 场景对象
                return;
            }

                
                _img_mask = Root.transform.Find( "img_mask" )?.gameObject;
                _img_bg = Root.transform.Find( "img_bg" )?.gameObject;
                _txt_content = Root.transform.Find( "txt_content" )?.gameObject;
                _btn_ok = Root.transform.Find( "btn_ok" )?.gameObject;
                _Text = Root.transform.Find( "btn_ok/Text" )?.gameObject;
        }


        protected override void OnInitializeComponent()
        {
            m_content = _txt_content.GetComponent<Text>();
            var content = Strings.ID_33;
            content = content.Replace("\\n", "\n");
            m_content.text = content;
            this.ListenButtonClick(_btn_ok, OnButtonOkClicked);
        }

        private void OnButtonOkClicked(Button button, params object[] args)
        {
            Close();
        }
    }
}
