/*
 * Loads the in-game sync window prefab and caches the objects under Skill1, Skill2 and JMove,
 * together with their nested children, into single fields and fixed-size arrays. Each array
 * collects children with the same name found under different parents, so the index selects the
 * parent. Each array's length equals the number of slots OnInitialize fills for it. Only
 * OnInitialize has code here, and a failed load leaves every field and array slot null.
 */
using UnityEngine;
using DALRITRO.View;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;
using UnityEngine.UI;

namespace Target.App.Game.Views
{
    public class InGameSyncWindow : UIView
    {
        private GameObject _Skill1;
        private GameObject _JFire;
        private GameObject _Skill2;
        private GameObject _fire;
        private GameObject _JMove;

        /// <summary>
        /// In the two-slot arrays, slot 0 comes from under Skill1 and slot 1 from under Skill2. The
        /// exceptions are _arr_base and _arr_touch, whose slot 0 is under Skill1/JFire and slot 1
        /// under JMove.
        /// </summary>
        private GameObject[] _arr_trick = new GameObject[2];
        private GameObject[] _arr_mask = new GameObject[2];
        /// <summary>
        /// The four slots come, in order, from Skill1/trick, Skill1/JFire, Skill2/trick and JMove.
        /// </summary>
        private GameObject[] _arr_halo = new GameObject[4];
        private GameObject[] _arr_spray = new GameObject[2];
        private GameObject[] _arr_shuiwen = new GameObject[2];
        private GameObject[] _arr_highlight = new GameObject[2];
        private GameObject[] _arr_fashedian = new GameObject[2];
        private GameObject[] _arr_gaoliangbaodian = new GameObject[2];
        /// <summary>
        /// The four slots come from Skill1/trick, Skill1/sneak, Skill2/trick and Skill2/sneak, in
        /// that order. _arr_guangquan uses the same order for the children of those objects.
        /// </summary>
        private GameObject[] _arr_circulation = new GameObject[4];
        private GameObject[] _arr_guangquan = new GameObject[4];
        private GameObject[] _arr_sneak = new GameObject[2];
        private GameObject[] _arr_base = new GameObject[2];
        private GameObject[] _arr_touch = new GameObject[2];

        public InGameSyncWindow()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "ingamesyncwindow/prefab/ingamesyncwindow.assetbundle";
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

            // Each path is searched relative to Root through its nested parents. Intermediate
            // objects such as trick, spray and highlight appear in many paths, so renaming one in
            // the prefab leaves several fields null.
            _Skill1 = Root.transform.Find("Skill1")?.gameObject;
            _arr_trick[0] = Root.transform.Find("Skill1/trick")?.gameObject;
            _arr_trick[1] = Root.transform.Find("Skill2/trick")?.gameObject;
            _arr_mask[0] = Root.transform.Find("Skill1/trick/mask")?.gameObject;
            _arr_mask[1] = Root.transform.Find("Skill2/trick/mask")?.gameObject;
            _arr_halo[0] = Root.transform.Find("Skill1/trick/halo")?.gameObject;
            _arr_halo[1] = Root.transform.Find("Skill1/JFire/halo")?.gameObject;
            _arr_halo[2] = Root.transform.Find("Skill2/trick/halo")?.gameObject;
            _arr_halo[3] = Root.transform.Find("JMove/halo")?.gameObject;
            _arr_spray[0] = Root.transform.Find("Skill1/trick/spray")?.gameObject;
            _arr_spray[1] = Root.transform.Find("Skill2/trick/spray")?.gameObject;
            _arr_shuiwen[0] = Root.transform.Find("Skill1/trick/spray/shuiwen")?.gameObject;
            _arr_shuiwen[1] = Root.transform.Find("Skill2/trick/spray/shuiwen")?.gameObject;
            _arr_highlight[0] = Root.transform.Find("Skill1/trick/highlight")?.gameObject;
            _arr_highlight[1] = Root.transform.Find("Skill2/trick/highlight")?.gameObject;
            _arr_fashedian[0] = Root.transform.Find("Skill1/trick/highlight/fashedian")?.gameObject;
            _arr_fashedian[1] = Root.transform.Find("Skill2/trick/highlight/fashedian")?.gameObject;
            _arr_gaoliangbaodian[0] = Root.transform.Find("Skill1/trick/highlight/gaoliangbaodian")?.gameObject;
            _arr_gaoliangbaodian[1] = Root.transform.Find("Skill2/trick/highlight/gaoliangbaodian")?.gameObject;
            _arr_circulation[0] = Root.transform.Find("Skill1/trick/circulation")?.gameObject;
            _arr_circulation[1] = Root.transform.Find("Skill1/sneak/circulation")?.gameObject;
            _arr_circulation[2] = Root.transform.Find("Skill2/trick/circulation")?.gameObject;
            _arr_circulation[3] = Root.transform.Find("Skill2/sneak/circulation")?.gameObject;
            _arr_guangquan[0] = Root.transform.Find("Skill1/trick/circulation/guangquan")?.gameObject;
            _arr_guangquan[1] = Root.transform.Find("Skill1/sneak/circulation/guangquan")?.gameObject;
            _arr_guangquan[2] = Root.transform.Find("Skill2/trick/circulation/guangquan")?.gameObject;
            _arr_guangquan[3] = Root.transform.Find("Skill2/sneak/circulation/guangquan")?.gameObject;
            _arr_sneak[0] = Root.transform.Find("Skill1/sneak")?.gameObject;
            _arr_sneak[1] = Root.transform.Find("Skill2/sneak")?.gameObject;
            _JFire = Root.transform.Find("Skill1/JFire")?.gameObject;
            _arr_base[0] = Root.transform.Find("Skill1/JFire/base")?.gameObject;
            _arr_base[1] = Root.transform.Find("JMove/base")?.gameObject;
            _arr_touch[0] = Root.transform.Find("Skill1/JFire/touch")?.gameObject;
            _arr_touch[1] = Root.transform.Find("JMove/touch")?.gameObject;
            _Skill2 = Root.transform.Find("Skill2")?.gameObject;
            _fire = Root.transform.Find("Skill2/fire")?.gameObject;
            _JMove = Root.transform.Find("JMove")?.gameObject;

        }
    }
}
