/*
 * Dialog for entering a new nickname. OnInitializeComponent caps the input at NAME_LENGHT
 * characters and wires the two buttons: OK passes the raw input text to the lobby, and Cancel
 * closes the window. SetInteractable lets the caller lock the input and both buttons together,
 * which needs OnInitializeComponent to have stored them first.
 */
using Target.App.Game.SCGenerated;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DALRITRO.UnityExtention;

namespace Target.App.Game.Views
{
    public class ChangeNicknameWindow : DALRITRO.View.UIView
    {
        public ChangeNicknameWindow()
        {
        }
        /// <summary>
        /// Applied as the InputField character limit, so typing stops at 12 characters.
        /// </summary>
        public const int NAME_LENGHT = 12;
        [OpenComponent("img_mask")]
        private GameObject _img_mask;
        [OpenComponent("img_background")]
        private GameObject _img_background;
        [OpenComponent("text_title")]
        private GameObject _text_title;
        [OpenComponent("text_content")]
        private GameObject _text_content;
        [OpenComponent("input_name")]
        private GameObject _input_name;
        [OpenComponent("input_name/Placeholder")]
        private GameObject _Placeholder;
        /// <summary>
        /// Label objects: 0 is the input's text, 1 the OK label, 2 the Cancel label.
        /// </summary>
        private GameObject[] _arr_Text = new GameObject[3];
        [OpenComponent("btn_ok")]
        private GameObject _btn_ok;
        [OpenComponent("btn_cancel")]
        private GameObject _btn_cancel;
        private InputField m_inptName;
        private Button m_btnOk;
        private Button m_btnCancel;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            //! 根节点路径
            AssetPath = "changenicknamewindow/prefab/changenicknamewindow.assetbundle";

            //! 资源名
            string name = AssetPath.GetAssetNameFromBundleName();

            //! 绑定资源
            var prefab = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, name);

            //! 克隆对象
            if (null != prefab)
            {
                Root = prefab.Clone();   
            }


            if (null == Root)
            {
                //! 场景对象
                return;
            }

                
                _img_mask = Root.transform.Find( "img_mask" )?.gameObject;
                _img_background = Root.transform.Find( "img_background" )?.gameObject;
                _text_title = Root.transform.Find( "text_title" )?.gameObject;
                _text_content = Root.transform.Find( "text_content" )?.gameObject;
                _input_name = Root.transform.Find( "input_name" )?.gameObject;
                _Placeholder = Root.transform.Find( "input_name/Placeholder" )?.gameObject;
                _arr_Text[0] = Root.transform.Find( "input_name/Text" )?.gameObject;

                _btn_ok = Root.transform.Find( "btn_ok" )?.gameObject;
                _arr_Text[1] = Root.transform.Find( "btn_ok/Text" )?.gameObject;
                _btn_cancel = Root.transform.Find( "btn_cancel" )?.gameObject;
                _arr_Text[2] = Root.transform.Find( "btn_cancel/Text" )?.gameObject;
        }


        protected override void OnInitializeComponent()
        {
            m_inptName = _input_name.GetComponent<InputField>();
            m_inptName.characterLimit = NAME_LENGHT;
            m_btnOk = this.ListenButtonClick(_btn_ok, OnBtnOKClick);
            m_btnCancel = this.ListenButtonClick(_btn_cancel, OnBtnCancelClick);
        }

        public void SetInputText(string txt)
        {
            m_inptName.text = txt;
        }
        private void OnBtnCancelClick(Button button, params object[] args)
        {
            Close();
        }
        /// <summary>
        /// Prefers the lobby system that owns this view. When the owner is anything else, it falls
        /// back to the lobby module and passes this window along. The text is sent as typed,
        /// untrimmed and unchecked, and the window is not closed here.
        /// </summary>
        private void OnBtnOKClick(Button button, params object[] args)
        {
            Assets.Target.App.Game.Systems.GameLobby.GameLobbySystem sys = null;
            sys = OwnerSystem as Assets.Target.App.Game.Systems.GameLobby.GameLobbySystem;
            if (sys!=null)
            {
                sys.ChangeNickname(m_inptName.text);
            }
            else
            {
                // If no lobby module is registered, the null-conditional skips the call and the
                // click does nothing.
                DALRITRO.App.Module.FindModule<UT_Modules.GameLobbyModule>()?.ChangeNickname(this, m_inptName.text);
            }
        }
        /// <summary>
        /// Enables or disables the input and both buttons as one unit. The button fields are set
        /// only in OnInitializeComponent, so this must be called after it.
        /// </summary>
        public void SetInteractable(bool active)
        {
            m_inptName.interactable = active;
            m_btnOk.interactable = active;
            m_btnCancel.interactable = active;
        }
    }
}
