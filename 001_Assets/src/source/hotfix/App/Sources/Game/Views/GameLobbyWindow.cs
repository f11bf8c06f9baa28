/*
 * Loads the lobby window prefab, caches its top-level layers and the fight button, and at
 * component setup hides every cached layer except the match-map layer. The fight click listener is
 * added in OnLoaded and removed in OnUnloaded, so the view is set up by OnInitialize and then
 * OnInitializeComponent, after which load and unload come in pairs.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;
using UnityEngine.UI;

namespace Target.App.Game.Views
{
    public class GameLobbyWindow : UIView
    {
        private GameObject _layer_user;
        private GameObject _layer_trophy;
        private GameObject _layer_resources;
        private GameObject _layer_switch;
        private GameObject _layer_matchMap;
        private GameObject _btn_fight;
        private GameObject _layer_selectRole;
        private GameObject _layer_box;

        private Button mBtnFight;

        public GameLobbyWindow()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "gamelobbywindow/prefab/gamelobbywindow.assetbundle";
            string assetName = AssetPath.GetAssetNameFromBundleName();
            GameObject prefab = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, AssetPath, assetName);
            if (null != prefab)
            {
                Root = prefab.Clone();
            }

            if (null == Root)
            {
                return;
            }

            _layer_user = Root.transform.Find("layer_user")?.gameObject;
            _layer_trophy = Root.transform.Find("layer_trophy")?.gameObject;
            _layer_resources = Root.transform.Find("layer_resources")?.gameObject;
            _layer_switch = Root.transform.Find("layer_switch")?.gameObject;
            _layer_matchMap = Root.transform.Find("layer_matchMap")?.gameObject;
            _btn_fight = Root.transform.Find("layer_matchMap/btn_fight")?.gameObject;
            _layer_selectRole = Root.transform.Find("layer_selectRole")?.gameObject;
            _layer_box = Root.transform.Find("layer_box")?.gameObject;

        }

        /// <summary>
        /// Assumes Root and each layer were found. A layer missing from the prefab leaves its field
        /// null, and the SetActive call on it throws.
        /// </summary>
        protected override void OnInitializeComponent()
        {
            base.OnInitializeComponent();
            _layer_user.SetActive(false);
            _layer_trophy.SetActive(false);
            _layer_resources.SetActive(false);
            _layer_switch.SetActive(false);
            _layer_selectRole.SetActive(false);
            _layer_box.SetActive(false);

            mBtnFight = _btn_fight.GetComponent<Button>();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            mBtnFight.onClick.AddListener(onBtnFightClicked);
        }

        private void onBtnFightClicked()
        {
            
        }

        /// <summary>
        /// RemoveAllListeners clears every listener on this button, not only the one added in
        /// OnLoaded. This keeps repeated load cycles from stacking up handlers.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            mBtnFight.onClick.RemoveAllListeners();
        }
    }
}
