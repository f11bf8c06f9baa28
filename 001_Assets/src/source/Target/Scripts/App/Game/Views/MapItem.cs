/*
 * Wraps one map entry in the lobby's map list. The constructor looks up the entry's button,
 * images, texts, coin slider and lock overlay by child path, then hooks the background button's
 * click. ShowDate looks up the map's room config and scene config and fills in the thumbnail,
 * localized name and coin progress. ListenClick stores one handler, and each click passes the item
 * to it. The remaining setters switch the selection mark and the lock overlay.
 */
using System;
using DALRITRO.Basic.Config;
using UnityEngine;
using UnityEngine.UI;
using UT_Data;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;
using DALRITRO.View;
using Target.App.Game.SCGenerated;
using DALRITRO.Basic.Logging;
using Assets.Target.App.Game.Systems.Session;
using BundleResource = DALRITRO.Basic.BundleResource;

namespace Target.App.Game.Views
{
    public class MapItem
    {
        private Button btn_BG;
        private Image img_BG;
        private Image img_Choose;
        private Text txt_Timeout;
        private Text txt_MapName;

        private Slider slr_Coin;
        private Image img_Coin;
        private Text txt_Coin;

        private GameObject go_Lock;
        private Text txt_LockMapName;
        private Text txt_LockTimeout;
        
        

        private Action<MapItem> mClickHandler;

        public MapItem(int index,GameObject go)
        {
            this.Index = index;

            this.btn_BG = go.GetComponentByPath<Button>("btn_bg");
            // The background image comes from the button's own object, not from a separate child.
            this.img_BG = this.btn_BG.GetComponent<Image>();
            this.img_Choose = go.GetComponentByPath<Image>("img_choose");
            this.txt_Timeout = go.GetComponentByPath<Text>("txt_timeout");
            this.txt_MapName = go.GetComponentByPath<Text>("txt_mapName");

            this.slr_Coin = go.GetComponentByPath<Slider>("sl_coin");
            this.img_Coin = go.GetComponentByPath<Image>("img_coin");
            this.txt_Coin = go.GetComponentByPath<Text>("txt_coin");

            this.go_Lock = go.transform.Find("img_lock").gameObject;
            // The lock overlay has its own name and timeout texts, looked up under img_lock and
            // kept apart from the unlocked ones.
            this.txt_LockMapName = go_Lock.GetComponentByPath<Text>("txt_mapName");
            this.txt_LockTimeout = go_Lock.GetComponentByPath<Text>("txt_timeout");

            this.btn_BG.onClick.AddListener(OnItemClicked);
        }

        public int Index { get; private set; }
        public UserSession.UserMap MapData { get; private set; }

        /// <summary>
        /// Looks up the DRoom matched by the id predicate, then gets the scene config named by that
        /// room's sceneName.
        /// </summary>
        public void GetMapData(int mapId, out DRoom dRoom, out GameObject sceneConfig)
        {
            dRoom = Data.GetData<DRoom>((data) =>
            {
                var config = data as DRoom;
                return config.id == mapId;
            });
            string sceneName = dRoom.sceneName;
            sceneConfig = BundleResource.Scene.getSceneConfigBySceneId(sceneName);

        }

        public void ShowDate(UserSession.UserMap mapData)
        {
            this.MapData = mapData;
            DRoom robtainedata;
            GameObject sceneConfig;
            GetMapData(mapData.Mapid, out robtainedata, out sceneConfig);
            // Map info is keyed by the looked-up room's id, which matched mapData.Mapid.
            DMapInfo mapInfo = DMapInfo.GetMapInfo(robtainedata.id);
            Sprite sprite = BundleResource.AssetLoader.LoadAsset<Sprite>(ManifestType.ui, mapInfo.thumbnailBundleName, mapInfo.thumbnail);
            this.img_BG.sprite = sprite;
            BlockerBehavior behavior = sceneConfig.GetComponent<BlockerBehavior>();
            // The shown name is the scene config BlockerBehavior's string key passed through
            // Strings.GetString.
            this.txt_MapName.text = Strings.GetString(behavior.mSceneName);

            this.txt_Coin.text = string.Format("{0}/{1}",mapData.Score.ToString(), mapData.MaxScore.ToString());
            // The slider shows the score fraction: Score 30 and MaxScore 120 give the text
            // "30/120" and the value 0.25.
            this.slr_Coin.value = (float)mapData.Score / (float)mapData.MaxScore;
        }

        public void ListenClick(Action<MapItem> call)
        {
            // Replaces any earlier handler, so only one listener is kept.
            this.mClickHandler = call;
        }

        private void OnItemClicked()
        {
            if (this.mClickHandler != null)
                this.mClickHandler.Invoke(this);
        }

        public void SetChoose(bool value)
        {
            this.img_Choose.gameObject.SetActive(value);
        }

        public void SetLockInfo(string mapName,string timeout)
        {
            this.txt_LockMapName.text = mapName;
            this.txt_LockTimeout.text = timeout;
        }

        public void SetLock(bool value)
        {
            this.go_Lock.SetActive(value);
        }
    }
}
