/*
 * First-battle intro window. It loads and clones its prefab, looks up its panel, text, button and
 * hand nodes by path, and wires the play button. Pressing play disables the button at once and
 * asks the first-battle module to start matching, so repeated taps cannot send a second request
 * while the button is off. SetPlayButtonEnable is public so the button can be turned back on.
 */
using UnityEngine;
using UnityEngine.UI;
using DALRITRO.UnityExtention;

namespace Target.App.Game.Views
{
    public class FirstBattleWindow : DALRITRO.View.UIView
    {
        public FirstBattleWindow()
        {
        }
        [OpenComponent("backgroundCirle")]
        private GameObject _backgroundCirle;
        [OpenComponent("mianbanWindow")]
        private GameObject _mianbanWindow;
        [OpenComponent("mianbanWindow/N_diban")]
        private GameObject _N_diban;
        [OpenComponent("mianbanWindow/N_chatu")]
        private GameObject _N_chatu;
        [OpenComponent("mianbanWindow/Text_1")]
        private GameObject _Text_1;
        [OpenComponent("mianbanWindow/N_wanfa")]
        private GameObject _N_wanfa;
        [OpenComponent("mianbanWindow/Text_Top_1")]
        private GameObject _Text_Top_1;
        [OpenComponent("mianbanWindow/Text_Top_2")]
        private GameObject _Text_Top_2;
        [OpenComponent("mianbanWindow/Text_2")]
        private GameObject _Text_2;
        [OpenComponent("mianbanWindow/Text_1 (1)")]
        private GameObject _Text_11;
        [OpenComponent("btn_play")]
        private GameObject _btn_play;
        [OpenComponent("btn_play/Text_button")]
        private GameObject _Text_button;
        [OpenComponent("btn_play/hand")]
        private GameObject _hand;
        [OpenComponent("btn_play/hand/img_hand")]
        private GameObject _img_hand;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            //! 根节点路径
            AssetPath = "firstbattlewindow/prefab/firstbattlewindow.assetbundle";

            //! 资源名
            string name = AssetPath.GetAssetNameFromBundleName();

            //! 绑定资源
            var prefab = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, name);

            //! 克隆对象
            if (null != prefab)
            {
                Root = prefab.Clone();   
            }


            // Without Root the node fields stay null, and OnInitializeComponent reads _btn_play.
            if (null == Root)
            {
                //! 场景对象
                return;
            }

                
                _backgroundCirle = Root.transform.Find( "backgroundCirle" )?.gameObject;
                _mianbanWindow = Root.transform.Find( "mianbanWindow" )?.gameObject;
                _N_diban = Root.transform.Find( "mianbanWindow/N_diban" )?.gameObject;
                _N_chatu = Root.transform.Find( "mianbanWindow/N_chatu" )?.gameObject;
                _Text_1 = Root.transform.Find( "mianbanWindow/Text_1" )?.gameObject;
                _N_wanfa = Root.transform.Find( "mianbanWindow/N_wanfa" )?.gameObject;
                _Text_Top_1 = Root.transform.Find( "mianbanWindow/Text_Top_1" )?.gameObject;
                _Text_Top_2 = Root.transform.Find( "mianbanWindow/Text_Top_2" )?.gameObject;
                _Text_2 = Root.transform.Find( "mianbanWindow/Text_2" )?.gameObject;
                // Transform.Find matches names exactly, so this path must keep the space and
                // brackets of the prefab's node name.
                _Text_11 = Root.transform.Find( "mianbanWindow/Text_1 (1)" )?.gameObject;
                _btn_play = Root.transform.Find( "btn_play" )?.gameObject;
                _Text_button = Root.transform.Find( "btn_play/Text_button" )?.gameObject;
                _hand = Root.transform.Find( "btn_play/hand" )?.gameObject;
                _img_hand = Root.transform.Find( "btn_play/hand/img_hand" )?.gameObject;
        }

        protected override void OnInitializeComponent()
        {
            ListenButtonClick(_btn_play, (button, args) =>
            {
                SetPlayButtonEnable(false);
                DALRITRO.App.Module.FindModule<UT_Modules.FirstBattleModule>().DoMatch();
            });
        }

        public void SetPlayButtonEnable(bool enabled)
        {
            // Toggles the Button component itself rather than its interactable flag, and looks the
            // component up again on every call.
            _btn_play.GetComponent<Button>().enabled = enabled;
        }
    }
}
