/*
 * Loads the battle-over prefab and wires its back button under "stage2". A click asks the owning
 * BattleSystem to quit the battle and closes the view. When the owner is not a BattleSystem, the
 * click does nothing.
 */
using DALRITRO.UnityExtention;
using DALRITRO.View;
using UnityEngine;
using UnityEngine.UI;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Network;

namespace Target.App.Game.Views
{
    public class BattleOverView : UIView
    {
        public BattleOverView() : base() {}

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "overwindow/prefab/battleoverview.assetbundle";
            var assetName = FileExtension.GetAssetNameFromBundleName(AssetPath);

            var rawAsset = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, AssetPath, assetName);
            if (null != rawAsset)
            {
                Root = rawAsset.Clone();
            }

            if (null == Root)
            {
                return;
            }

            // The path is relative to Root; if the child is missing, _btn_back stays null.
            _btn_back = this.Root.transform.Find("stage2/btn_back")?.gameObject;

        }

        GameObject _btn_back;

        protected override void OnInitializeComponent()
        {
            ListenButtonClick(_btn_back, OnBtnBack_Clicked);
        }

        // 返回家园
        private void OnBtnBack_Clicked(Button arg0, object[] arg1)
        {
            // Close runs only after QuitBattle returns, and only when the owner is a BattleSystem.
            var battleSystem = this.OwnerSystem as BattleSystem;
            if (battleSystem != null)
            {
                battleSystem.QuitBattle(true);
                this.Close();
            }
        }


    }
}
