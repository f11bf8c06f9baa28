/*
 * Builds a view with win and lose layouts. It loads a prefab from the ui asset bundle at
 * overwindow/prefab/overwindow.assetbundle, clones it into Root, and keeps references to its named
 * child objects in fields. All the work happens in OnInitialize, which has to set AssetPath before
 * it derives the asset name from it. The hierarchy has two top-level parts, stage1 and stage2.
 * Inside stage2, a lose layer and a win layer share the same three-row item layout, so most arrays
 * group matching nodes from both layers under one index scheme. Any path that is not found leaves
 * its field or slot null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;

namespace Target.App.Game.Views
{
    public class OverWindow : UIView
    {
        GameObject _stage1;
        GameObject _btn_mask;
        GameObject _img_map_background;
        GameObject _rowimg_paint;
        GameObject _img_frame;
        GameObject _img_frame_title;
        /// <summary>
        /// Index 0 is stage1/img_win and index 1 is stage2/layer_win/img_win. _arr_img_lose below
        /// uses the same split, with 0 for stage1 and 1 for stage2.
        /// </summary>
        GameObject[] _arr_img_win = new GameObject[2];
        GameObject[] _arr_img_lose = new GameObject[2];
        GameObject _line_left;
        GameObject _line_right;
        GameObject _txt_left;
        GameObject _txt_right;
        /// <summary>
        /// Index 0 is the back button under stage1 and index 1 is the one under stage2. _arr_hand
        /// and _arr_img_hand use the same indexes, holding the hand node and its img_hand child
        /// nested inside that button.
        /// </summary>
        GameObject[] _arr_btn_back = new GameObject[2];
        GameObject[] _arr_hand = new GameObject[2];
        GameObject[] _arr_img_hand = new GameObject[2];
        GameObject _stage2;
        GameObject _img_mask;
        GameObject _layer_lose;
        /// <summary>
        /// There are eight slots, four per layer. Index 0 is the lose layer's own img_bg, 1 to 3
        /// are the img_bg of lose rows item0 to item2, and 4 to 7 repeat that pattern for the win
        /// layer. An item background sits at layer * 4 + (row + 1) and a layer background at layer
        /// * 4, with lose = 0 and win = 1, so win item2 gives 1 * 4 + 3 = 7.
        /// </summary>
        GameObject[] _arr_img_bg = new GameObject[8];
        /// <summary>
        /// _arr_item, _arr_item0, _arr_item1 and _arr_item2 all use index 0 for stage2/layer_lose
        /// and index 1 for stage2/layer_win. The first holds the item container and the others hold
        /// its item0, item1 and item2 rows.
        /// </summary>
        GameObject[] _arr_item = new GameObject[2];
        GameObject[] _arr_item0 = new GameObject[2];
        /// <summary>
        /// This array and the other six-slot arrays through _arr_txt_skillKill share one layout.
        /// Slots 0 to 2 are rows item0 to item2 of the lose layer and slots 3 to 5 are the same
        /// rows of the win layer, so slot = layer * 3 + row with lose = 0 and win = 1. For example,
        /// win row item1 maps to 1 * 3 + 1 = 4.
        /// </summary>
        GameObject[] _arr_txt_level = new GameObject[6];
        GameObject[] _arr_img_head_bg = new GameObject[6];
        GameObject[] _arr_img_head = new GameObject[6];
        GameObject[] _arr_img_weapon = new GameObject[6];
        GameObject[] _arr_txt_nickname = new GameObject[6];
        GameObject[] _arr_txt_score = new GameObject[6];
        GameObject[] _arr_img_attackKill = new GameObject[6];
        GameObject[] _arr_img_skillKill = new GameObject[6];
        GameObject[] _arr_txt_attackKill = new GameObject[6];
        GameObject[] _arr_txt_skillKill = new GameObject[6];
        GameObject[] _arr_item1 = new GameObject[2];
        GameObject[] _arr_item2 = new GameObject[2];
        GameObject _layer_win;
        GameObject _rimg_role;
        /// <summary>
        /// _layer_trophy and _layer_coin each own two child nodes that are cached below.
        /// _txt_addTrophy sits directly under stage2, not inside layer_trophy.
        /// </summary>
        GameObject _layer_trophy;
        GameObject _trophy;
        GameObject _Text;
        GameObject _txt_addTrophy;
        GameObject _layer_coin;
        GameObject _img_coin;
        GameObject _txt_coin;

        public OverWindow()
        {
        }

        /// <summary>
        /// Does the whole setup in order: base initialization, prefab load and clone, then one
        /// Transform.Find per cached node. Each Find takes a slash-separated path relative to Root
        /// and steps through one child name per segment. The ?. turns a node that is not found into
        /// a null field instead of throwing.
        /// </summary>
        protected override void OnInitialize()
        {
            // The base call runs first, before this method assigns AssetPath and Root.
            base.OnInitialize();
            
            AssetPath = "overwindow/prefab/overwindow.assetbundle";
            // The asset name is derived from AssetPath, so AssetPath must be assigned on the line
            // above before this call.
            string assetName = FileExtension.GetAssetNameFromBundleName(AssetPath);
            // Loads from the ui manifest. A null result skips the cloning step.
            var asset_overwindow = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, AssetPath, assetName);
            if (null != asset_overwindow)
            {
                // Root receives the clone, not the loaded asset, so every child lookup below acts
                // on this instance.
                Root = asset_overwindow.Clone();
            }
            // This checks Root rather than the loaded asset. If loading returns null, Root keeps
            // whatever value it already held. If that value is null, the method returns and every
            // field stays null; the arrays stay allocated but their slots stay empty.
            if (null == Root)
            {
                return;
            }
            // Paths under stage1 reach the first stage's nodes. Everything from stage2 onward is
            // relative to the second stage, where layer_lose and layer_win hold matching nodes.
            _stage1 = Root.transform.Find("stage1")?.gameObject;
            _btn_mask = Root.transform.Find("stage1/btn_mask")?.gameObject;
            _img_map_background = Root.transform.Find("stage1/img_map_background")?.gameObject;
            _rowimg_paint = Root.transform.Find("stage1/rowimg_paint")?.gameObject;
            _img_frame = Root.transform.Find("stage1/img_frame")?.gameObject;
            _img_frame_title = Root.transform.Find("stage1/img_frame_title")?.gameObject;
            // These pair nodes across stages: slot 0 comes from stage1 and slot 1 comes from a
            // layer inside stage2.
            _arr_img_win[0] = Root.transform.Find("stage1/img_win")?.gameObject;
            _arr_img_win[1] = Root.transform.Find("stage2/layer_win/img_win")?.gameObject;
            _arr_img_lose[0] = Root.transform.Find("stage1/img_lose")?.gameObject;
            _arr_img_lose[1] = Root.transform.Find("stage2/layer_lose/img_lose")?.gameObject;
            _line_left = Root.transform.Find("stage1/line_left")?.gameObject;
            _line_right = Root.transform.Find("stage1/line_right")?.gameObject;
            _txt_left = Root.transform.Find("stage1/txt_left")?.gameObject;
            _txt_right = Root.transform.Find("stage1/txt_right")?.gameObject;
            _arr_btn_back[0] = Root.transform.Find("stage1/btn_back")?.gameObject;
            _arr_btn_back[1] = Root.transform.Find("stage2/btn_back")?.gameObject;
            // The hand node lives inside each back button and img_hand lives inside the hand, so
            // these paths extend the btn_back paths.
            _arr_hand[0] = Root.transform.Find("stage1/btn_back/hand")?.gameObject;
            _arr_hand[1] = Root.transform.Find("stage2/btn_back/hand")?.gameObject;
            _arr_img_hand[0] = Root.transform.Find("stage1/btn_back/hand/img_hand")?.gameObject;
            _arr_img_hand[1] = Root.transform.Find("stage2/btn_back/hand/img_hand")?.gameObject;
            _stage2 = Root.transform.Find("stage2")?.gameObject;
            _img_mask = Root.transform.Find("stage2/img_mask")?.gameObject;
            _layer_lose = Root.transform.Find("stage2/layer_lose")?.gameObject;
            // Slots 0 and 4 are the layer backgrounds and the rest come from rows item0 to item2,
            // matching the eight-slot layout declared with the field.
            _arr_img_bg[0] = Root.transform.Find("stage2/layer_lose/img_bg")?.gameObject;
            _arr_img_bg[1] = Root.transform.Find("stage2/layer_lose/item/item0/img_bg")?.gameObject;
            _arr_img_bg[2] = Root.transform.Find("stage2/layer_lose/item/item1/img_bg")?.gameObject;
            _arr_img_bg[3] = Root.transform.Find("stage2/layer_lose/item/item2/img_bg")?.gameObject;
            _arr_img_bg[4] = Root.transform.Find("stage2/layer_win/img_bg")?.gameObject;
            _arr_img_bg[5] = Root.transform.Find("stage2/layer_win/item/item0/img_bg")?.gameObject;
            _arr_img_bg[6] = Root.transform.Find("stage2/layer_win/item/item1/img_bg")?.gameObject;
            _arr_img_bg[7] = Root.transform.Find("stage2/layer_win/item/item2/img_bg")?.gameObject;
            _arr_item[0] = Root.transform.Find("stage2/layer_lose/item")?.gameObject;
            _arr_item[1] = Root.transform.Find("stage2/layer_win/item")?.gameObject;
            _arr_item0[0] = Root.transform.Find("stage2/layer_lose/item/item0")?.gameObject;
            _arr_item0[1] = Root.transform.Find("stage2/layer_win/item/item0")?.gameObject;
            // For each six-slot array, the three lose rows are filled first and then the three win
            // rows.
            _arr_txt_level[0] = Root.transform.Find("stage2/layer_lose/item/item0/txt_level")?.gameObject;
            _arr_txt_level[1] = Root.transform.Find("stage2/layer_lose/item/item1/txt_level")?.gameObject;
            _arr_txt_level[2] = Root.transform.Find("stage2/layer_lose/item/item2/txt_level")?.gameObject;
            _arr_txt_level[3] = Root.transform.Find("stage2/layer_win/item/item0/txt_level")?.gameObject;
            _arr_txt_level[4] = Root.transform.Find("stage2/layer_win/item/item1/txt_level")?.gameObject;
            _arr_txt_level[5] = Root.transform.Find("stage2/layer_win/item/item2/txt_level")?.gameObject;
            _arr_img_head_bg[0] = Root.transform.Find("stage2/layer_lose/item/item0/img_head_bg")?.gameObject;
            _arr_img_head_bg[1] = Root.transform.Find("stage2/layer_lose/item/item1/img_head_bg")?.gameObject;
            _arr_img_head_bg[2] = Root.transform.Find("stage2/layer_lose/item/item2/img_head_bg")?.gameObject;
            _arr_img_head_bg[3] = Root.transform.Find("stage2/layer_win/item/item0/img_head_bg")?.gameObject;
            _arr_img_head_bg[4] = Root.transform.Find("stage2/layer_win/item/item1/img_head_bg")?.gameObject;
            _arr_img_head_bg[5] = Root.transform.Find("stage2/layer_win/item/item2/img_head_bg")?.gameObject;
            _arr_img_head[0] = Root.transform.Find("stage2/layer_lose/item/item0/img_head")?.gameObject;
            _arr_img_head[1] = Root.transform.Find("stage2/layer_lose/item/item1/img_head")?.gameObject;
            _arr_img_head[2] = Root.transform.Find("stage2/layer_lose/item/item2/img_head")?.gameObject;
            _arr_img_head[3] = Root.transform.Find("stage2/layer_win/item/item0/img_head")?.gameObject;
            _arr_img_head[4] = Root.transform.Find("stage2/layer_win/item/item1/img_head")?.gameObject;
            _arr_img_head[5] = Root.transform.Find("stage2/layer_win/item/item2/img_head")?.gameObject;
            _arr_img_weapon[0] = Root.transform.Find("stage2/layer_lose/item/item0/img_weapon")?.gameObject;
            _arr_img_weapon[1] = Root.transform.Find("stage2/layer_lose/item/item1/img_weapon")?.gameObject;
            _arr_img_weapon[2] = Root.transform.Find("stage2/layer_lose/item/item2/img_weapon")?.gameObject;
            _arr_img_weapon[3] = Root.transform.Find("stage2/layer_win/item/item0/img_weapon")?.gameObject;
            _arr_img_weapon[4] = Root.transform.Find("stage2/layer_win/item/item1/img_weapon")?.gameObject;
            _arr_img_weapon[5] = Root.transform.Find("stage2/layer_win/item/item2/img_weapon")?.gameObject;
            _arr_txt_nickname[0] = Root.transform.Find("stage2/layer_lose/item/item0/txt_nickname")?.gameObject;
            _arr_txt_nickname[1] = Root.transform.Find("stage2/layer_lose/item/item1/txt_nickname")?.gameObject;
            _arr_txt_nickname[2] = Root.transform.Find("stage2/layer_lose/item/item2/txt_nickname")?.gameObject;
            _arr_txt_nickname[3] = Root.transform.Find("stage2/layer_win/item/item0/txt_nickname")?.gameObject;
            _arr_txt_nickname[4] = Root.transform.Find("stage2/layer_win/item/item1/txt_nickname")?.gameObject;
            _arr_txt_nickname[5] = Root.transform.Find("stage2/layer_win/item/item2/txt_nickname")?.gameObject;
            _arr_txt_score[0] = Root.transform.Find("stage2/layer_lose/item/item0/txt_score")?.gameObject;
            _arr_txt_score[1] = Root.transform.Find("stage2/layer_lose/item/item1/txt_score")?.gameObject;
            _arr_txt_score[2] = Root.transform.Find("stage2/layer_lose/item/item2/txt_score")?.gameObject;
            _arr_txt_score[3] = Root.transform.Find("stage2/layer_win/item/item0/txt_score")?.gameObject;
            _arr_txt_score[4] = Root.transform.Find("stage2/layer_win/item/item1/txt_score")?.gameObject;
            _arr_txt_score[5] = Root.transform.Find("stage2/layer_win/item/item2/txt_score")?.gameObject;
            _arr_img_attackKill[0] = Root.transform.Find("stage2/layer_lose/item/item0/img_attackKill")?.gameObject;
            _arr_img_attackKill[1] = Root.transform.Find("stage2/layer_lose/item/item1/img_attackKill")?.gameObject;
            _arr_img_attackKill[2] = Root.transform.Find("stage2/layer_lose/item/item2/img_attackKill")?.gameObject;
            _arr_img_attackKill[3] = Root.transform.Find("stage2/layer_win/item/item0/img_attackKill")?.gameObject;
            _arr_img_attackKill[4] = Root.transform.Find("stage2/layer_win/item/item1/img_attackKill")?.gameObject;
            _arr_img_attackKill[5] = Root.transform.Find("stage2/layer_win/item/item2/img_attackKill")?.gameObject;
            _arr_img_skillKill[0] = Root.transform.Find("stage2/layer_lose/item/item0/img_skillKill")?.gameObject;
            _arr_img_skillKill[1] = Root.transform.Find("stage2/layer_lose/item/item1/img_skillKill")?.gameObject;
            _arr_img_skillKill[2] = Root.transform.Find("stage2/layer_lose/item/item2/img_skillKill")?.gameObject;
            _arr_img_skillKill[3] = Root.transform.Find("stage2/layer_win/item/item0/img_skillKill")?.gameObject;
            _arr_img_skillKill[4] = Root.transform.Find("stage2/layer_win/item/item1/img_skillKill")?.gameObject;
            _arr_img_skillKill[5] = Root.transform.Find("stage2/layer_win/item/item2/img_skillKill")?.gameObject;
            _arr_txt_attackKill[0] = Root.transform.Find("stage2/layer_lose/item/item0/txt_attackKill")?.gameObject;
            _arr_txt_attackKill[1] = Root.transform.Find("stage2/layer_lose/item/item1/txt_attackKill")?.gameObject;
            _arr_txt_attackKill[2] = Root.transform.Find("stage2/layer_lose/item/item2/txt_attackKill")?.gameObject;
            _arr_txt_attackKill[3] = Root.transform.Find("stage2/layer_win/item/item0/txt_attackKill")?.gameObject;
            _arr_txt_attackKill[4] = Root.transform.Find("stage2/layer_win/item/item1/txt_attackKill")?.gameObject;
            _arr_txt_attackKill[5] = Root.transform.Find("stage2/layer_win/item/item2/txt_attackKill")?.gameObject;
            _arr_txt_skillKill[0] = Root.transform.Find("stage2/layer_lose/item/item0/txt_skillKill")?.gameObject;
            _arr_txt_skillKill[1] = Root.transform.Find("stage2/layer_lose/item/item1/txt_skillKill")?.gameObject;
            _arr_txt_skillKill[2] = Root.transform.Find("stage2/layer_lose/item/item2/txt_skillKill")?.gameObject;
            _arr_txt_skillKill[3] = Root.transform.Find("stage2/layer_win/item/item0/txt_skillKill")?.gameObject;
            _arr_txt_skillKill[4] = Root.transform.Find("stage2/layer_win/item/item1/txt_skillKill")?.gameObject;
            _arr_txt_skillKill[5] = Root.transform.Find("stage2/layer_win/item/item2/txt_skillKill")?.gameObject;
            // Rows item1 and item2 are cached after the row contents, but they use the same
            // indexes as _arr_item0, with 0 for lose and 1 for win.
            _arr_item1[0] = Root.transform.Find("stage2/layer_lose/item/item1")?.gameObject;
            _arr_item1[1] = Root.transform.Find("stage2/layer_win/item/item1")?.gameObject;
            _arr_item2[0] = Root.transform.Find("stage2/layer_lose/item/item2")?.gameObject;
            _arr_item2[1] = Root.transform.Find("stage2/layer_win/item/item2")?.gameObject;
            _layer_win = Root.transform.Find("stage2/layer_win")?.gameObject;
            _rimg_role = Root.transform.Find("stage2/rimg_role")?.gameObject;
            _layer_trophy = Root.transform.Find("stage2/layer_trophy")?.gameObject;
            _trophy = Root.transform.Find("stage2/layer_trophy/trophy")?.gameObject;
            // _Text is the node named Text under layer_trophy, a sibling of trophy.
            _Text = Root.transform.Find("stage2/layer_trophy/Text")?.gameObject;
            _txt_addTrophy = Root.transform.Find("stage2/txt_addTrophy")?.gameObject;
            _layer_coin = Root.transform.Find("stage2/layer_coin")?.gameObject;
            _img_coin = Root.transform.Find("stage2/layer_coin/img_coin")?.gameObject;
            // This is the last lookup. Any node added to the prefab needs its own field and Find
            // path here.
            _txt_coin = Root.transform.Find("stage2/layer_coin/txt_coin")?.gameObject;
        }
    }
}
