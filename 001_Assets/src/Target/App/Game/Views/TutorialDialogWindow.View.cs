/*
 * Shows a tutorial dialog box. OnInitialize loads and clones the prefab and caches its children,
 * and OnInitializeComponent turns some of those children into RectTransform and Text references
 * and subscribes a per-frame update. SetVisible and SetDialog then change visibility and text. On
 * every update the middle background is resized to the dialog layout's size, so the frame tracks
 * the text area. OnInitializeComponent reads the cached child fields directly, so it depends on
 * OnInitialize having found them.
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
using UniRx;

namespace Target.App.Game.Views
{
    public partial class TutorialDialogWindow : UIView
    {
        #region 组件
		private GameObject _Anchor;
		private GameObject _img_head;
		private GameObject _img_bg_middle;
		private GameObject _img_bg_left;
		private GameObject _img_bg_right;
		private GameObject _img_bg_top;
		private GameObject _img_bg_down;
		private GameObject _layout_dialog;
		private GameObject _txt_dialog;

		#endregion

        public TutorialDialogWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "tutorialdialogwindow/prefab/tutorialdialogwindow.assetbundle";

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
			
			this._Anchor = Root.transform.Find("Anchor")?.gameObject;
			this._img_head = Root.transform.Find("Anchor/img_head")?.gameObject;
			this._img_bg_middle = Root.transform.Find("Anchor/img_bg_middle")?.gameObject;
			this._img_bg_left = Root.transform.Find("Anchor/img_bg_middle/img_bg_left")?.gameObject;
			this._img_bg_right = Root.transform.Find("Anchor/img_bg_middle/img_bg_right")?.gameObject;
			this._img_bg_top = Root.transform.Find("Anchor/img_bg_middle/img_bg_top")?.gameObject;
			this._img_bg_down = Root.transform.Find("Anchor/img_bg_middle/img_bg_down")?.gameObject;
			this._layout_dialog = Root.transform.Find("Anchor/layout_dialog")?.gameObject;
			this._txt_dialog = Root.transform.Find("Anchor/layout_dialog/txt_dialog")?.gameObject;
        }

		private RectTransform m_rt_layout_dialog;
		private Text m_txt_dialog;
		private RectTransform m_rt_img_bg_middle;

        #region 封装调用

        /// <summary>
        /// The as casts give null if a transform is not a RectTransform. The EveryUpdate
        /// subscription is added to Disposables instead of being kept in a field.
        /// </summary>
        protected override void OnInitializeComponent()
        {
			m_rt_layout_dialog = _layout_dialog.transform as RectTransform;
			m_txt_dialog = _txt_dialog.GetComponent<Text>();
			m_rt_img_bg_middle = _img_bg_middle.transform as RectTransform;

			Disposables.Add( Observable.EveryUpdate().Subscribe( OnUpdate ) );
        }

		protected void OnUpdate( long deltaTime )
		{
			// Copying sizeDelta on each update keeps the background the same size as the layout. A
			// layout size change is copied at the latest on the following update.
			m_rt_img_bg_middle.sizeDelta = m_rt_layout_dialog.sizeDelta;
		}


		/// <summary>
		/// 设置显示状态
		/// </summary>
		/// <param name="visible"></param>
		public void SetVisible( bool visible )
		{
			if( visible ) {
				Show();
			} else {
				Hide();
			}
		}

		/// <summary>
		/// 设置对话框
		/// </summary>
		/// <param name="dialog"></param>
		/// <param name="visible"></param>
		public void SetDialog( bool visible, string dialog )
        {
			// Visibility is set before the text, so a hidden dialog still receives the new text.
			SetVisible( visible );
			SetDialog( dialog );
		}

		/// <summary>
		/// 设置对话框
		/// </summary>
		/// <param name="dialog"></param>
		public void SetDialog(string dialog)
		{
			// Turns the two characters backslash and n, as they appear in plain data, into a real
			// line break, so "Hello\\nWorld" shows on two lines. A null dialog throws a
			// NullReferenceException here.
			dialog = dialog.Replace( "\\n", "\n" );
			m_txt_dialog.text = dialog;
		}

		#endregion
	}
}
