/*
 * Loads the battle-preparation panel from its asset bundle, clones it as Root and caches its child
 * objects by path. Three left and three right head-line groups each have a background, glow, text
 * and image child, which are gathered into arrays indexed left first, then right. Each Find uses
 * ?., so a missing child leaves its field or array slot null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.Basic.BundleResource;
using DALRITRO.UnityExtention;
using UnityEngine.UI;

namespace Target.App.Game.Views
{
    public class BatllePrepareWindow : UIView
    {
        private GameObject _img_vs;
        private GameObject _text_tips;
        /// <summary>
        /// The six head-line containers, found at the end of OnInitialize.
        /// </summary>
        private GameObject _PlayerHeadLineLeft1;
        private GameObject _PlayerHeadLineLeft2;
        private GameObject _PlayerHeadLineLeft3;
        private GameObject _PlayerHeadLineRight1;
        private GameObject _PlayerHeadLineRight2;
        private GameObject _PlayerHeadLineRight3;
        /// <summary>
        /// One slot longer than the other arrays: index 0 is the panel's own background, so each
        /// head line's background sits one index above its glow, text and image.
        /// </summary>
        private GameObject[] _arr_img_bg = new GameObject[7];
        /// <summary>
        /// Indexes 0 to 2 are Left1 to Left3 and 3 to 5 are Right1 to Right3; the text and image
        /// arrays use the same order.
        /// </summary>
        private GameObject[] _arr_img_glow = new GameObject[6];
        private GameObject[] _arr_Text = new GameObject[6];
        private GameObject[] _arr_Image = new GameObject[6];

        public BatllePrepareWindow()
        {
        }

        /// <summary>
        /// Follows the same load pattern as the other windows: the asset name comes from the bundle
        /// path, and the loaded object is cloned before its children are looked up.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "batllepreparewindow/prefab/batllepreparewindow.assetbundle";
            string name = FileExtension.GetAssetNameFromBundleName(this.AssetPath);
            GameObject gameObject = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, this.AssetPath, name);
            if (null != gameObject)
            {
                this.Root = gameObject.Clone(null);
            }
            // With no asset or no clone, Root stays null and every field and array slot keeps its
            // default value of null.
            if (null == this.Root)
            {
                return;
            }
            // Slot 0 is "img_bg" directly under Root, so PlayerHeadLineRight2's background lands
            // at index 5.
            _arr_img_bg[0] = this.Root.transform.Find("img_bg")?.gameObject;
            _arr_img_bg[1] = this.Root.transform.Find("PlayerHeadLineLeft1/img_bg")?.gameObject;
            _arr_img_bg[2] = this.Root.transform.Find("PlayerHeadLineLeft2/img_bg")?.gameObject;
            _arr_img_bg[3] = this.Root.transform.Find("PlayerHeadLineLeft3/img_bg")?.gameObject;
            _arr_img_bg[4] = this.Root.transform.Find("PlayerHeadLineRight1/img_bg")?.gameObject;
            _arr_img_bg[5] = this.Root.transform.Find("PlayerHeadLineRight2/img_bg")?.gameObject;
            _arr_img_bg[6] = this.Root.transform.Find("PlayerHeadLineRight3/img_bg")?.gameObject;

            _img_vs = this.Root.transform.Find("img_vs")?.gameObject;
            _text_tips = this.Root.transform.Find("text_tips")?.gameObject;
            _PlayerHeadLineLeft1 = this.Root.transform.Find("PlayerHeadLineLeft1")?.gameObject;
            // PlayerHeadLineRight2's glow is at index 4, one below its background at index 5 in
            // _arr_img_bg.
            _arr_img_glow[0] = this.Root.transform.Find("PlayerHeadLineLeft1/img_glow")?.gameObject;
            _arr_img_glow[1] = this.Root.transform.Find("PlayerHeadLineLeft2/img_glow")?.gameObject;
            _arr_img_glow[2] = this.Root.transform.Find("PlayerHeadLineLeft3/img_glow")?.gameObject;
            _arr_img_glow[3] = this.Root.transform.Find("PlayerHeadLineRight1/img_glow")?.gameObject;
            _arr_img_glow[4] = this.Root.transform.Find("PlayerHeadLineRight2/img_glow")?.gameObject;
            _arr_img_glow[5] = this.Root.transform.Find("PlayerHeadLineRight3/img_glow")?.gameObject;
            _arr_Text[0] = this.Root.transform.Find("PlayerHeadLineLeft1/Text")?.gameObject;
            _arr_Text[1] = this.Root.transform.Find("PlayerHeadLineLeft2/Text")?.gameObject;
            _arr_Text[2] = this.Root.transform.Find("PlayerHeadLineLeft3/Text")?.gameObject;
            _arr_Text[3] = this.Root.transform.Find("PlayerHeadLineRight1/Text")?.gameObject;
            _arr_Text[4] = this.Root.transform.Find("PlayerHeadLineRight2/Text")?.gameObject;
            _arr_Text[5] = this.Root.transform.Find("PlayerHeadLineRight3/Text")?.gameObject;
            // The image slots follow the glow and text order, so index 3 refers to
            // PlayerHeadLineRight1.
            _arr_Image[0] = this.Root.transform.Find("PlayerHeadLineLeft1/Image")?.gameObject;
            _arr_Image[1] = this.Root.transform.Find("PlayerHeadLineLeft2/Image")?.gameObject;
            _arr_Image[2] = this.Root.transform.Find("PlayerHeadLineLeft3/Image")?.gameObject;
            _arr_Image[3] = this.Root.transform.Find("PlayerHeadLineRight1/Image")?.gameObject;
            _arr_Image[4] = this.Root.transform.Find("PlayerHeadLineRight2/Image")?.gameObject;
            _arr_Image[5] = this.Root.transform.Find("PlayerHeadLineRight3/Image")?.gameObject;
            // The last five containers are looked up after the arrays are filled; their paths do
            // not depend on the array entries.
            _PlayerHeadLineLeft2 = this.Root.transform.Find("PlayerHeadLineLeft2")?.gameObject;
            _PlayerHeadLineLeft3 = this.Root.transform.Find("PlayerHeadLineLeft3")?.gameObject;
            _PlayerHeadLineRight1 = this.Root.transform.Find("PlayerHeadLineRight1")?.gameObject;
            _PlayerHeadLineRight2 = this.Root.transform.Find("PlayerHeadLineRight2")?.gameObject;
            _PlayerHeadLineRight3 = this.Root.transform.Find("PlayerHeadLineRight3")?.gameObject;
        }
    }
}
