/*
 * Loads the in-game tutorial overlay prefab, clones it into Root, and caches references to its
 * nodes for the rest of the partial class. The tree has two skill groups, Skill1 and Skill2, plus
 * a JMove group, and Skill1 also contains a JFire group. Effect nodes that repeat under several
 * groups are kept in arrays whose index follows the group. If Root is null after loading, nothing
 * is looked up and every field stays null.
 */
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
    public partial class TutorialInGameWindow : UIView
    {
        #region 组件
		private GameObject _Skill1;
		private GameObject _JFire;
		private GameObject _Skill2;
		private GameObject _hand;
		private GameObject _img_hand;
		private GameObject _fire;
		private GameObject _JMove;
		/// <summary>
		/// In the two-element arrays, index 0 is under Skill1 and index 1 under Skill2. The
		/// exceptions are _arr_base and _arr_touch, where index 0 is under Skill1/JFire and index 1
		/// under JMove.
		/// </summary>
		private GameObject[] _arr_trick = new GameObject[ 2 ] ;
		private GameObject[] _arr_mask = new GameObject[ 2 ] ;
		/// <summary>
		/// Halo order is Skill1/trick, Skill1/JFire, Skill2/trick, then JMove.
		/// </summary>
		private GameObject[] _arr_halo = new GameObject[ 4 ] ;
		private GameObject[] _arr_spray = new GameObject[ 2 ] ;
		private GameObject[] _arr_shuiwen = new GameObject[ 2 ] ;
		private GameObject[] _arr_highlight = new GameObject[ 2 ] ;
		private GameObject[] _arr_fashedian = new GameObject[ 2 ] ;
		private GameObject[] _arr_gaoliangbaodian = new GameObject[ 2 ] ;
		/// <summary>
		/// Circulation order is Skill1/trick, Skill1/sneak, Skill2/trick, then Skill2/sneak.
		/// _arr_guangquan uses the same order, and each guangquan[i] is a child of circulation[i].
		/// </summary>
		private GameObject[] _arr_circulation = new GameObject[ 4 ] ;
		private GameObject[] _arr_guangquan = new GameObject[ 4 ] ;
		private GameObject[] _arr_sneak = new GameObject[ 2 ] ;
		private GameObject[] _arr_base = new GameObject[ 2 ] ;
		private GameObject[] _arr_touch = new GameObject[ 2 ] ;

		#endregion

        public TutorialInGameWindow()
        {
            
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            AssetPath = "tutorialingamewindow/prefab/tutorialingamewindow.assetbundle";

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
			
			this._Skill1 = Root.transform.Find("Skill1")?.gameObject;
			this._arr_trick[0] = Root.transform.Find("Skill1/trick")?.gameObject;
			this._arr_trick[1] = Root.transform.Find("Skill2/trick")?.gameObject;
			// mask[i] is a child of trick[i], so both arrays share the same group order.
			this._arr_mask[0] = Root.transform.Find("Skill1/trick/mask")?.gameObject;
			this._arr_mask[1] = Root.transform.Find("Skill2/trick/mask")?.gameObject;
			this._arr_halo[0] = Root.transform.Find("Skill1/trick/halo")?.gameObject;
			this._arr_halo[1] = Root.transform.Find("Skill1/JFire/halo")?.gameObject;
			this._arr_halo[2] = Root.transform.Find("Skill2/trick/halo")?.gameObject;
			this._arr_halo[3] = Root.transform.Find("JMove/halo")?.gameObject;
			this._arr_spray[0] = Root.transform.Find("Skill1/trick/spray")?.gameObject;
			this._arr_spray[1] = Root.transform.Find("Skill2/trick/spray")?.gameObject;
			// These nodes sit three or four levels deep (spray/shuiwen, highlight/fashedian,
			// highlight/gaoliangbaodian), so a rename at any level in between leaves them null.
			this._arr_shuiwen[0] = Root.transform.Find("Skill1/trick/spray/shuiwen")?.gameObject;
			this._arr_shuiwen[1] = Root.transform.Find("Skill2/trick/spray/shuiwen")?.gameObject;
			this._arr_highlight[0] = Root.transform.Find("Skill1/trick/highlight")?.gameObject;
			this._arr_highlight[1] = Root.transform.Find("Skill2/trick/highlight")?.gameObject;
			this._arr_fashedian[0] = Root.transform.Find("Skill1/trick/highlight/fashedian")?.gameObject;
			this._arr_fashedian[1] = Root.transform.Find("Skill2/trick/highlight/fashedian")?.gameObject;
			this._arr_gaoliangbaodian[0] = Root.transform.Find("Skill1/trick/highlight/gaoliangbaodian")?.gameObject;
			this._arr_gaoliangbaodian[1] = Root.transform.Find("Skill2/trick/highlight/gaoliangbaodian")?.gameObject;
			this._arr_circulation[0] = Root.transform.Find("Skill1/trick/circulation")?.gameObject;
			this._arr_circulation[1] = Root.transform.Find("Skill1/sneak/circulation")?.gameObject;
			this._arr_circulation[2] = Root.transform.Find("Skill2/trick/circulation")?.gameObject;
			this._arr_circulation[3] = Root.transform.Find("Skill2/sneak/circulation")?.gameObject;
			this._arr_guangquan[0] = Root.transform.Find("Skill1/trick/circulation/guangquan")?.gameObject;
			this._arr_guangquan[1] = Root.transform.Find("Skill1/sneak/circulation/guangquan")?.gameObject;
			this._arr_guangquan[2] = Root.transform.Find("Skill2/trick/circulation/guangquan")?.gameObject;
			this._arr_guangquan[3] = Root.transform.Find("Skill2/sneak/circulation/guangquan")?.gameObject;
			this._arr_sneak[0] = Root.transform.Find("Skill1/sneak")?.gameObject;
			this._arr_sneak[1] = Root.transform.Find("Skill2/sneak")?.gameObject;
			this._JFire = Root.transform.Find("Skill1/JFire")?.gameObject;
			// base and touch pair the Skill1/JFire group at index 0 with the JMove group at index
			// 1.
			this._arr_base[0] = Root.transform.Find("Skill1/JFire/base")?.gameObject;
			this._arr_base[1] = Root.transform.Find("JMove/base")?.gameObject;
			this._arr_touch[0] = Root.transform.Find("Skill1/JFire/touch")?.gameObject;
			this._arr_touch[1] = Root.transform.Find("JMove/touch")?.gameObject;
			this._Skill2 = Root.transform.Find("Skill2")?.gameObject;
			// hand and img_hand exist only under Skill2/sneak, so they are single fields, not
			// arrays.
			this._hand = Root.transform.Find("Skill2/sneak/hand")?.gameObject;
			this._img_hand = Root.transform.Find("Skill2/sneak/hand/img_hand")?.gameObject;
			// fire is a direct child of Skill2 and is a different node from the JFire group under
			// Skill1.
			this._fire = Root.transform.Find("Skill2/fire")?.gameObject;
			this._JMove = Root.transform.Find("JMove")?.gameObject;
        }
	}
}
