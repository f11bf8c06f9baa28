/*
 * Provides a login form with a model field, a player name field and an OK button. OnInitialize
 * loads and clones the prefab and caches its nodes. OnInitializeComponent then gets the InputField
 * components and wires the button, and OnShow fills the fields from the room manager's model and
 * the HTTP session's user token. Clicking OK writes the inputs back, chooses the battle room
 * model, starts login through the loading module if one is found, and finally runs the callback
 * set with SetOKEvent.
 */
using System;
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
    public partial class UserLoginWindow : UIView
    {
        #region 组件
		private GameObject _img_bg;
		private GameObject _input_model;
		private GameObject _input_playerName;
		private GameObject _btn_ok;
		private GameObject[] _arr_txt_tip = new GameObject[ 2 ] ;
		private GameObject[] _arr_Placeholder = new GameObject[ 2 ] ;
		private GameObject[] _arr_Text = new GameObject[ 3 ] ;

		#endregion

        public UserLoginWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "userloginwindow/prefab/userloginwindow.assetbundle";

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
			
			this._img_bg = Root.transform.Find("img_bg")?.gameObject;
			this._arr_txt_tip[0] = Root.transform.Find("txt_tip")?.gameObject;
			this._arr_txt_tip[1] = Root.transform.Find("txt_tip")?.gameObject;
			this._input_model = Root.transform.Find("input_model")?.gameObject;
			// Index 0 of the Placeholder and Text arrays belongs to input_model and index 1 to
			// input_playerName. Text index 2 is the label of btn_ok.
			this._arr_Placeholder[0] = Root.transform.Find("input_model/Placeholder")?.gameObject;
			this._arr_Placeholder[1] = Root.transform.Find("input_playerName/Placeholder")?.gameObject;
			this._arr_Text[0] = Root.transform.Find("input_model/Text")?.gameObject;
			this._arr_Text[1] = Root.transform.Find("input_playerName/Text")?.gameObject;
			this._arr_Text[2] = Root.transform.Find("btn_ok/Text")?.gameObject;
			this._input_playerName = Root.transform.Find("input_playerName")?.gameObject;
			this._btn_ok = Root.transform.Find("btn_ok")?.gameObject;
        }

		private InputField m_inptModel;
		private InputField m_inptPlayerName;
		private Action m_okEvent;

        #region 封装调用

        protected override void OnInitializeComponent()
        {
            m_inptModel = _input_model.GetComponent<InputField>();
            m_inptPlayerName = _input_playerName.GetComponent<InputField>();

            ListenButtonClick( _btn_ok, OnBtnOkClicked );
        }
        protected override void OnShow()
        {
            // The model number is shown as text for editing, and OnBtnOkClicked parses it back.
            m_inptModel.text       = CyneTra.RoomManager.Model.ToString();
            m_inptPlayerName.text  = DALRITRO.Network.Http.HttpClient.singleton.Session.UserToken;            
        }

        public void SetOKEvent(Action call)
        {
            // Only one callback is kept. A later call replaces the earlier one, and passing null
            // clears it.
            m_okEvent = call;
        }

        void OnBtnOkClicked( Button button, object[] args )
        {
            int model;
            // The TryParse result is not checked, so text that is not an integer, such as "abc" or
            // an empty field, sets model to 0.
            int.TryParse( m_inptModel.text, out model );
            CyneTra.RoomManager.Model = model;
            CyneTra.RoomManager.PlayerName = m_inptPlayerName.text;

             // The session token is overwritten only for a non-empty name, so an empty field keeps
             // the earlier token.
             if  ( !string.IsNullOrEmpty(CyneTra.RoomManager.PlayerName) )
             {
                DALRITRO.Network.Http.HttpClient.singleton.Session.UserToken = CyneTra.RoomManager.PlayerName;
             }

            // A model of 0 or less, including the 0 from unparseable text, makes the battle room
            // config use 10, while RoomManager.Model keeps the entered value. Any positive value
            // is copied as is.
            if ( CyneTra.RoomManager.Model <= 0 )
            {
                 DALRITRO.Network.BattleRoomAgent.singleton.Config.Model = 10;    //  A/B 框架问题，直接修改 GameConstant.MODEL 无效
            }
            else
            {
                DALRITRO.Network.BattleRoomAgent.singleton.Config.Model = CyneTra.RoomManager.Model;
            }

            // Login is started only if a LoadingModule is found. The OK callback below runs either
            // way, after doLogin returns.
            var module = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.LoadingModule>();
            if ( module != null)
            {
                module.doLogin();
            }
            
            if ( m_okEvent != null )
            {
                m_okEvent.Invoke();
            }
        }

		#endregion
	}
}
