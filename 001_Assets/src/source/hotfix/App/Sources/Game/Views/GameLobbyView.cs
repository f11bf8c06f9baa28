/*
 * Builds the lobby screen from a UI asset bundle and links the user session and button clicks to
 * the owning GameLobbySystem. OnInitialize must run first: it clones the prefab and caches the
 * user, trophy, resource, map and switch objects by child path. OnInitializeComponent then reads
 * the Text components, wires the fight and name buttons, and creates one MapItem per child of the
 * map-position layer. BindingUserData needs those components to be ready, because it subscribes
 * the text fields to the session values and fills the map items. A map click asks the system to
 * choose that map. The fight button sends the chosen item's map id to DoMatch.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DALRITRO.View;
using DALRITRO.App;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.BundleResource;
using Assets.Target.App.Game.Systems.GameLobby;
using Assets.Target.App.Game.Systems.Session;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Target.App.Game.Views
{
    public class GameLobbyView : UIView
    {
        private GameObject _btn_username_bg;
        private GameObject _txt_name;
        private GameObject _btn_FAQ;
        private GameObject _btn_Feedback;
        private GameObject _btn_trophy_bg;
        private GameObject _txt_trophy;
        private GameObject _txt_mark;
        private GameObject _txt_coin;
        private GameObject _layer_matchMap;
        private GameObject _layer_mapPos;
        private GameObject _btn_fight;
        private GameObject _btn_matchMap;
        private GameObject _btn_selectRole;

        private Text txt_UserName;
        private Text txt_UserMark;
        private Text txt_UserCoin;
        private Text txt_UserTrophy;

        /// <summary>
        /// Holds one entry per child of layer_mapPos, in child order. A list index therefore equals
        /// MapItem.Index and is also the key looked up in the session's map dictionary.
        /// </summary>
        private List<MapItem> mMapItems;
        /// <summary>
        /// Position in mMapItems of the selected map. InitMapComponent resets it to 0, and only
        /// ChangeChooseMap changes it, and only with an index that is in range.
        /// </summary>
        private int mChooseMapIndex;

        public GameLobbyView()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The asset name comes from this bundle path. If loading or cloning gives no Root, the
            // method returns before the lookups, and every widget field stays null.
            AssetPath = "gamelobbywindow/prefab/gamelobbyview.assetbundle";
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

            // Find returns null for a path that does not exist, and ?. keeps the field null
            // instead of throwing here. Code that later uses such a field fails at that point
            // instead.
            _btn_username_bg = Root.transform.Find("layer_user/btn_username_bg")?.gameObject;
            _txt_name = Root.transform.Find("layer_user/txt_name")?.gameObject;
            _btn_FAQ = Root.transform.Find("layer_user/btn_FAQ")?.gameObject;
            _btn_Feedback = Root.transform.Find("layer_user/btn_Feedback")?.gameObject;
            _btn_trophy_bg = Root.transform.Find("layer_trophy/btn_trophy_bg")?.gameObject;
            _txt_trophy = Root.transform.Find("layer_trophy/txt_trophy")?.gameObject;
            _txt_mark = Root.transform.Find("layer_resources/txt_mark")?.gameObject;
            _txt_coin = Root.transform.Find("layer_resources/txt_coin")?.gameObject;
            _layer_matchMap = Root.transform.Find("layer_matchMap")?.gameObject;
            _layer_mapPos = Root.transform.Find("layer_matchMap/layer_map/layer_mapPos")?.gameObject;
            _btn_fight = Root.transform.Find("layer_matchMap/btn_fight")?.gameObject;
            _btn_matchMap = Root.transform.Find("layer_switch/btn_matchMap")?.gameObject;
            _btn_selectRole = Root.transform.Find("layer_switch/btn_selectRole")?.gameObject;

        }

        public int ChooseMapIndex
        {
            get { return mChooseMapIndex; }
        }

        /// <summary>
        /// Runs after OnInitialize has cached the objects. Each of the four text objects must carry
        /// a Text component, or the setters below have nothing to write to.
        /// </summary>
        protected override void OnInitializeComponent()
        {
            txt_UserName = _txt_name.GetComponent<Text>();
            txt_UserMark = _txt_mark.GetComponent<Text>();
            txt_UserCoin = _txt_coin.GetComponent<Text>();
            txt_UserTrophy = _txt_trophy.GetComponent<Text>();

            ListenButtonClick(_btn_fight, OnBtnFight_Clicked);
            ListenButtonClick(_btn_username_bg, OnBtnChangeName_Clicked);
            InitMapComponent(_layer_mapPos);
        }

        /// <summary>
        /// Each MapItem is given its child index, so ShowMapDatas and ChangeChooseMap can address
        /// items by position. For example, with three children, items 0, 1 and 2 are created and
        /// map 0 starts as the choice.
        /// </summary>
        private void InitMapComponent(GameObject layer_mapPos)
        {
            mMapItems = new List<MapItem>();
            mChooseMapIndex = 0;

            Transform mapPos = layer_mapPos.transform;
            for (int i = 0; i < mapPos.childCount;i++)
            {
                GameObject item = mapPos.GetChild(i).gameObject;
                MapItem mapItem = new MapItem(i, item);
                mapItem.ListenClick(OnBtnMapItem_Clicked);
                mMapItems.Add(mapItem);
            }
        }

        /// <summary>
        /// Choosing and locking are tied together: the chosen item is unlocked, and every item that
        /// is not chosen is locked.
        /// </summary>
        private void SetMapChooseState(MapItem item, bool choose)
        {
            item.SetChoose(choose);
            item.SetLock(!choose);
        }

        /// <summary>
        /// The text fields follow the session through the subscriptions. The map dictionary,
        /// however, is read only once here, so later changes to UserMaps do not update the items.
        /// </summary>
        public void BindingUserData(UserSession session)
        {
            session.Nickname.Subscribe(SetUserName);
            session.Score.Subscribe(SetUserCoin);
            session.Rainbow.Subscribe(SetUserMark);
            session.Points.Subscribe(SetUserTrophy);
            ShowMapDatas(session.UserMaps);
        }

        /// <summary>
        /// An index below 0 or at or past the item count is ignored, and the current choice stays.
        /// For example, with three items, ChangeChooseMap(2) unlocks item 2 and locks items 0 and
        /// 1, while ChangeChooseMap(3) does nothing.
        /// </summary>
        public void ChangeChooseMap(int index)
        {
            if (index < 0 || mMapItems.Count <= index)
            {
                return;
            }

            mChooseMapIndex = index;
            for (int i = 0; i < mMapItems.Count;i++)
            {
                MapItem item = mMapItems[i];
                SetMapChooseState(item, index == i);
            }
        }

        public void SetFigthAndMapVisible(bool visible)
        {
            _layer_matchMap.SetActive(visible);
        }

        /// <summary>
        /// Uses each item's list index as the dictionary key. Items with an entry get their data
        /// through ShowDate, and items without one are locked. For example, with keys {0, 1} and
        /// three items, item 2 is locked.
        /// </summary>
        private void ShowMapDatas(ReactiveDictionary<int, UserSession.UserMap> mapData)
        {
            for (int i = 0; i < mMapItems.Count; i++)
            {
                MapItem item = mMapItems[i];
                UserSession.UserMap userMap;
                if (mapData.TryGetValue(i, out userMap))
                {
                    item.ShowDate(userMap);
                }else
                {
                    item.SetLock(true);
                }
            }
        }

        /// <summary>
        /// The view does not change its own selection here; it hands the index to the owning
        /// system. If OwnerSystem is not a GameLobbySystem, the click has no effect.
        /// </summary>
        private void OnBtnMapItem_Clicked(MapItem item)
        {
            GameLobbySystem system = OwnerSystem as GameLobbySystem;
            if (null != system)
            {
                system.ChooseMap(item.Index);
            }
        }

        private void SetUserName(string userName)
        {
            txt_UserName.text = userName;
            SCLogger.Log("set username");
        }

        private void SetUserMark(float mark)
        {
            txt_UserMark.text = mark.ToString();
            SCLogger.Log("set mark");
        }

        private void SetUserCoin(float coin)
        {
            txt_UserCoin.text = coin.ToString();
            SCLogger.Log("set coin");
        }

        private void SetUserTrophy(long trophy)
        {
            txt_UserTrophy.text = trophy.ToString();
            SCLogger.Log("set trophy");
        }

        /// <summary>
        /// Opens the name change through the owning system; if the owner is some other type,
        /// nothing happens.
        /// </summary>
        private void OnBtnChangeName_Clicked(Button button, object[] args)
        {
            GameLobbySystem system = OwnerSystem as GameLobbySystem;
            if (null != system)
            {
                system.ShowChangeName();
            }
        }

        /// <summary>
        /// The bounds check covers an empty map list. With no items, index 0 fails the check, and
        /// only the error below is logged instead of starting a match.
        /// </summary>
        private void OnBtnFight_Clicked(Button button, object[] args)
        {
            GameLobbySystem system = OwnerSystem as GameLobbySystem;
            if (null != system)
            {
                if (mChooseMapIndex >= 0 && mChooseMapIndex < mMapItems.Count)
                {
                    MapItem mapItem = mMapItems[mChooseMapIndex];
                    system.DoMatch(mapItem.MapData.Mapid);
                }else
                {
                    SCLogger.LogError("选择地图索引越界！！！");
                }
            }
        }
    }
}
