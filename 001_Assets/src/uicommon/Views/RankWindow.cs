/*
 * Loads the rankwindow prefab from the ui asset bundle, clones it into Root, and caches named
 * nodes under its client child. The client area holds a table with two parallel tabs, dan and
 * rank, each with a Background and Checkmark, a Label, and a scroll list made of Viewport and
 * Content. Beside the table are a record panel, a separate rank panel and close. Most arrays use
 * index 0 for the dan tab and index 1 for the table's rank tab, and nodes that are not found leave
 * nulls.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;

namespace Target.App.Game.Views
{
    public class RankWindow : UIView
    {
        GameObject _client;
        GameObject _table;
        GameObject _dan;
        GameObject _RuleText;
        /// <summary>
        /// Index 0 is under client/table/dan and index 1 is under client/table/rank.
        /// _arr_Checkmark, _arr_Label, _arr_list, _arr_Viewport and _arr_Content follow the same
        /// split.
        /// </summary>
        GameObject[] _arr_Background = new GameObject[2];
        GameObject[] _arr_Checkmark = new GameObject[2];
        GameObject[] _arr_Label = new GameObject[2];
        GameObject[] _arr_list = new GameObject[2];
        GameObject[] _arr_Viewport = new GameObject[2];
        GameObject[] _arr_Content = new GameObject[2];
        /// <summary>
        /// Holds two different nodes that share the name rank. Index 0 is the tab client/table/rank
        /// and index 1 is the panel client/rank, so this array does not follow the dan/rank split.
        /// </summary>
        GameObject[] _arr_rank = new GameObject[2];
        GameObject _record;
        GameObject _Image;
        /// <summary>
        /// Index 0 is client/record/Value and index 1 is client/rank/Value, which belongs to the
        /// panel rather than the tab.
        /// </summary>
        GameObject[] _arr_Value = new GameObject[2];
        GameObject _Text;
        GameObject _close;

        public RankWindow()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "rankwindow/prefab/rankwindow.assetbundle";
            string assetName = FileExtension.GetAssetNameFromBundleName(AssetPath);
            var asset_rankwindow = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, AssetPath, assetName);
            if (null != asset_rankwindow)
            {
                Root = asset_rankwindow.Clone();
            }
            // Only Root is tested, so if loading fails and Root was not set before, the method
            // returns and every field stays null.
            if (null == Root)
            {
                return;
            }
            _client = Root.transform.Find("client")?.gameObject;
            _table = Root.transform.Find("client/table")?.gameObject;
            _dan = Root.transform.Find("client/table/dan")?.gameObject;
            _RuleText = Root.transform.Find("client/table/dan/RuleText")?.gameObject;
            _arr_Background[0] = Root.transform.Find("client/table/dan/Background")?.gameObject;
            _arr_Background[1] = Root.transform.Find("client/table/rank/Background")?.gameObject;
            _arr_Checkmark[0] = Root.transform.Find("client/table/dan/Background/Checkmark")?.gameObject;
            _arr_Checkmark[1] = Root.transform.Find("client/table/rank/Background/Checkmark")?.gameObject;
            _arr_Label[0] = Root.transform.Find("client/table/dan/Label")?.gameObject;
            _arr_Label[1] = Root.transform.Find("client/table/rank/Label")?.gameObject;
            _arr_list[0] = Root.transform.Find("client/table/dan/list")?.gameObject;
            _arr_list[1] = Root.transform.Find("client/table/rank/list")?.gameObject;
            _arr_Viewport[0] = Root.transform.Find("client/table/dan/list/Viewport")?.gameObject;
            _arr_Viewport[1] = Root.transform.Find("client/table/rank/list/Viewport")?.gameObject;
            _arr_Content[0] = Root.transform.Find("client/table/dan/list/Viewport/Content")?.gameObject;
            _arr_Content[1] = Root.transform.Find("client/table/rank/list/Viewport/Content")?.gameObject;
            _arr_rank[0] = Root.transform.Find("client/table/rank")?.gameObject;
            _arr_rank[1] = Root.transform.Find("client/rank")?.gameObject;
            _record = Root.transform.Find("client/record")?.gameObject;
            _Image = Root.transform.Find("client/record/Image")?.gameObject;
            _arr_Value[0] = Root.transform.Find("client/record/Value")?.gameObject;
            _arr_Value[1] = Root.transform.Find("client/rank/Value")?.gameObject;
            _Text = Root.transform.Find("client/rank/Text")?.gameObject;
            _close = Root.transform.Find("client/close")?.gameObject;
        }
    }
}
