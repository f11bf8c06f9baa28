/*
 * Drives a matchmaking screen through a lazily created static instance. OnInitialize clones the
 * prefab and finds its children, and OnInitializeComponent takes the Text and Button components
 * from them. The Set methods then fill in the tip and count texts and reveal them. OnShow hides
 * both texts again and shows the quit button only when no TutorialModule is found. One match-done
 * callback is held, fired on hide and then cleared, and unloading drops the static instance.
 */
using UnityEngine;
using System;
using Assets.Target.Common.Tools;
using Assets.Target.App.Game.Systems.GameLobby;

namespace Target.App.Game.Views
{
    public class MatchWindow : DALRITRO.View.UIView
    {
        
        private GameObject _img_mask;
        
        
        private GameObject _img_bg;
        
        
        private GameObject _img_3v3;
        
        
        private GameObject _txt_tip;
        
        
        private GameObject _btn_quit;
        
        
        private GameObject _txt_matchNum;

        private UnityEngine.UI.Text m_txt_tip;

        private UnityEngine.UI.Text m_txt_matchNum;

        private UnityEngine.UI.Button m_btn_quit;

        /// <summary>
        /// Only one callback is held; a later SetMatchDoneCallback replaces an earlier one.
        /// </summary>
        Action mOnMatchDone;

        static MatchWindow m_instance = null;
        
        public MatchWindow()
        {
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "matchwindow/prefab/matchwindow.assetbundle";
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
            _img_mask = (Root.transform.Find("img_mask") != null) ? Root.transform.Find("img_mask").gameObject : null;
            _img_bg = (Root.transform.Find("img_bg") != null) ? Root.transform.Find("img_bg").gameObject : null;
            _img_3v3 = (Root.transform.Find("img_3v3") != null) ? Root.transform.Find("img_3v3").gameObject : null;
            _txt_tip = (Root.transform.Find("txt_tip") != null) ? Root.transform.Find("txt_tip").gameObject : null;
            _btn_quit = (Root.transform.Find("btn_quit") != null) ? Root.transform.Find("btn_quit").gameObject : null;
            _txt_matchNum = (Root.transform.Find("txt_matchNum") != null) ? Root.transform.Find("txt_matchNum").gameObject : null;
        }

        /// <summary>
        /// Creates the window on first access and reuses it until OnUnloaded resets m_instance to
        /// null.
        /// </summary>
        public static MatchWindow Instance{
            get {
                if (m_instance == null) {
                    m_instance = DALRITRO.View.UIView.Create<MatchWindow>();
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Requires txt_tip, txt_matchNum and btn_quit children in the prefab, because the fields
        /// set in OnInitialize are dereferenced directly here.
        /// </summary>
        protected override void OnInitializeComponent ()
        {
            m_txt_tip = _txt_tip.GetComponent<UnityEngine.UI.Text>();
            m_txt_matchNum = _txt_matchNum.GetComponent<UnityEngine.UI.Text>();
            m_btn_quit = this.ListenButtonClick(_btn_quit, OnBtnQuitCkicked);
        }

        void OnBtnQuitCkicked (UnityEngine.UI.Button button, object[] args)
        {
            // With the toggle on, the match is cancelled through the owning GameLobbySystem, and
            // the method returns before Hide, so the window stays up on this path. Otherwise a
            // quitMatch click is tracked, the battle is quit if a BattleControllerModule exists,
            // and the window is hidden.
            if (DebugToggles.UseApp_System_Module_Arch) {
                var _system_gamelobby = OwnerSystem as GameLobbySystem;
                if (_system_gamelobby != null) {
                    _system_gamelobby.CancelMatch();    
                }
                return;
            } else {
                DALRITRO.Basic.Trackers.GMTracker.Create(DALRITRO.Basic.Trackers.GMTracker.CategoryType.Battle)
                    .AppendSegment(DALRITRO.Basic.Trackers.GMTracker.SEGMENT_BATTLE_PVP_INPUT_CLICK)
                    .AppendSegment("quitMatch")
                    .Send();

                var mod = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.BattleControllerModule>();
                if (mod != null)
                {
                    mod.QuitBattle();
                }
            }

            this.Hide();
        }

        protected override void OnShow ()
        {
            base.OnShow ();

            // Both texts start hidden on each show, so text from an earlier match stays out of
            // view until SetTitle or SetMatchDetail runs again.
            if(m_txt_tip != null)
                m_txt_tip.gameObject.SetActive(false);

            if(m_txt_matchNum != null)
                m_txt_matchNum.gameObject.SetActive(false);

            // Quit is offered only when FindModule returns null for TutorialModule, so the button
            // is hidden while that module is present.
            var mod = DALRITRO.App.Module.FindModule<UT_Modules.TutorialModule>();
            m_btn_quit.gameObject.SetActive(mod == null);
        }

        public void SetTitle(string title) 
        {
            if (m_txt_tip != null) {
                m_txt_tip.gameObject.SetActive(true);
                this.m_txt_tip.text = title;
            }

            this.Show();
        }

        public void SetMatchDetail(string detail) 
        {
            if (m_txt_matchNum != null) {
                m_txt_matchNum.gameObject.SetActive(true);
                this.m_txt_matchNum.text = detail;
            }
        }

        /// <summary>
        /// For example, SetUserCount(3, 6) sets the title Quick Matching, calls Show through
        /// SetTitle, and sets the count text to 3/6.
        /// </summary>
        public void SetUserCount(int ready, int total)
        {
            SetTitle("Quick Matching");

            var detail = string.Format("{0}/{1}", ready, total);
            SetMatchDetail(detail);
        }

        public void SetMatchDoneCallback(Action callback)
        {
            this.mOnMatchDone = callback;
        }

        #region life-cycle
        /// <summary>
        /// Hide runs before m_instance is cleared, and clearing it makes the next Instance access
        /// create a fresh window.
        /// </summary>
        protected override void OnUnloaded ()
        {
            base.OnUnloaded ();

            this.Hide();

            m_instance = null;
        }

        protected override void OnHide ()
        {
            base.OnHide ();

            // The callback runs on every hide, whatever caused it, and is cleared afterwards, so
            // it fires at most once per SetMatchDoneCallback.
            if (this.mOnMatchDone != null) {
                this.mOnMatchDone();
            }

            mOnMatchDone = null;
        }
        #endregion
    }
}
