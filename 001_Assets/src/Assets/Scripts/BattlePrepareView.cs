/*
 * Shows the pre-battle roster in six head-line slots: three on the left for the local player's
 * faction and three on the right for the other faction. InitUsers wraps each slot object in a
 * RoleInfoItem and hides them all. It then sorts the users so the local player comes first, then
 * teammates, then opponents, and fills friend slots from index 0 and enemy slots from index 3.
 * Each shown item is stored by user id in mUserHeadersMapping, which SetUserHeaderAsLoaded later
 * uses to switch on that player's glow. OnInitialize must have found the six slot objects before
 * InitUsers runs.
 */
using selritor.sync.controllers.game.actors.role;
using com.selritor.moba.entitys;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DALRITRO.UnityExtention;

namespace Target.App.Game.Views
{
    public class BattlePrepareView : DALRITRO.View.UIView
    {
        [OpenComponent("PlayerHeadLineLeft1")]
        private GameObject _PlayerHeadLineLeft1;
        [OpenComponent("PlayerHeadLineLeft2")]
        private GameObject _PlayerHeadLineLeft2;
        [OpenComponent("PlayerHeadLineLeft3")]
        private GameObject _PlayerHeadLineLeft3;
        [OpenComponent("PlayerHeadLineRight1")]
        private GameObject _PlayerHeadLineRight1;
        [OpenComponent("PlayerHeadLineRight2")]
        private GameObject _PlayerHeadLineRight2;
        [OpenComponent("PlayerHeadLineRight3")]
        private GameObject _PlayerHeadLineRight3;
        /// <summary>
        /// Filled only by InitUsers when myself is non-null, and null until then, so
        /// SetUserHeaderAsLoaded needs at least one such call first.
        /// </summary>
        private Dictionary<int, RoleInfoItem> mUserHeadersMapping;
        
        /// <summary>
        /// Wraps one slot object and caches its child Text and Images by path, so later updates
        /// skip the lookups.
        /// </summary>
        public class RoleInfoItem
        {
            private GameObject infoGO;
            private Text mUserName;
            private Image mUserHead;
            private Image mGlow;
            private Image mBG;
            public RoleInfoItem(GameObject go)
            {
                infoGO = go;
                mUserName = go.GetComponentByPath<Text>("Text");
                mUserHead = go.GetComponentByPath<Image>("Image");
                mGlow = go.GetComponentByPath<Image>("img_glow");
                mBG = go.GetComponentByPath<Image>("img_bg");
            }
            /// <summary>
            /// Activates the slot, writes the name and avatar, and clears the glow. It tints the
            /// background by faction only when the paint module is registered; otherwise the
            /// background keeps its earlier color.
            /// </summary>
            public void InitShow(MMO_User user)
            {
                infoGO.SetActive(true);
                mUserName.text = user.DisplayName;
                // The display value is cast to byte, which keeps only its low 8 bits, so for
                // example 258 becomes 2.
                mUserHead.sprite = GetSpriteByAvatarID((byte)user.getDisplay());
                SetUserLoadState(false);
                var panintManager = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.PaintManagerModule>();
                if (panintManager!= null)
                {
                    var color = panintManager.GetEffectColor((byte)user.getFaction());
                    mBG.color = color;
                }
            }
            public void Hide()
            {
                infoGO.SetActive(false);
            }
            private Sprite GetSpriteByAvatarID(int avatarID)
            {
                // The sprite name is built from the ID, so avatar 7 loads "battle_avatar_head_7"
                // from the window's resource bundle.
                var sp = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<Sprite>(DALRITRO.Basic.BundleResource.ManifestType.ui, "batllepreparewindow/res.assetbundle", string.Format("battle_avatar_head_{0}", avatarID));
                return sp;
            }

            /// <summary>
            /// The glow marks a player as loaded: it is off after InitShow and on after
            /// SetUserHeaderAsLoaded.
            /// </summary>
            public void SetUserLoadState(bool load)
            {

                mGlow.gameObject.SetActive(load);
            }
        }
        public BattlePrepareView()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            //! 根节点路径
            AssetPath = "batllepreparewindow/prefab/battleprepareview.assetbundle";

            //! 资源名
            string name = AssetPath.GetAssetNameFromBundleName();

            //! 绑定资源
            var prefab = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, name);

            //! 克隆对象
            if (null != prefab)
            {
                Root = prefab.Clone();   
            }


            // If the prefab failed to load or clone, the slot fields stay unassigned.
            if (null == Root)
            {
                //! 场景对象
                return;
            }

                
                _PlayerHeadLineLeft1 = Root.transform.Find( "PlayerHeadLineLeft1" )?.gameObject;
                _PlayerHeadLineLeft2 = Root.transform.Find( "PlayerHeadLineLeft2" )?.gameObject;
                _PlayerHeadLineLeft3 = Root.transform.Find( "PlayerHeadLineLeft3" )?.gameObject;
                _PlayerHeadLineRight1 = Root.transform.Find( "PlayerHeadLineRight1" )?.gameObject;
                _PlayerHeadLineRight2 = Root.transform.Find( "PlayerHeadLineRight2" )?.gameObject;
                _PlayerHeadLineRight3 = Root.transform.Find( "PlayerHeadLineRight3" )?.gameObject;
        }


        protected override void OnInitializeComponent()
        {


        }
        /// <summary>
        /// Ascending sort key: 0 for the user flagged IsMine, 10 for the same faction, 100 for the
        /// other faction. The values are small, so subtracting two keys in the comparer cannot
        /// overflow.
        /// </summary>
        protected int getMMOUserSortFactor(MMO_User myself, MMO_User target)
        {
            if(target.IsMine)
            {
                return 0;
            }
            else if(target.getFaction()!=myself.getFaction())
            {
                return 100;
            }
            else
            {
                return 10;
            }
        }
        public void InitUsers(List<MMO_User> users, MMO_User myself)
        {
            // New wrappers are made on every call, but they wrap the same six slot objects, so
            // earlier contents are overwritten.
            List<RoleInfoItem> AllItem = new List<RoleInfoItem>();
            AllItem.Add(new RoleInfoItem(_PlayerHeadLineLeft1));
            AllItem.Add(new RoleInfoItem(_PlayerHeadLineLeft2));
            AllItem.Add(new RoleInfoItem(_PlayerHeadLineLeft3));
            AllItem.Add(new RoleInfoItem(_PlayerHeadLineRight1));
            AllItem.Add(new RoleInfoItem(_PlayerHeadLineRight2));
            AllItem.Add(new RoleInfoItem(_PlayerHeadLineRight3));
            foreach(var item in AllItem)
            {
                item.Hide();
            }
            
            if(myself==null)
            {
                return;
            }
            // Sorts the caller's list in place. List.Sort is not stable, so teammates with equal
            // keys may come out in any order.
            users.Sort((MMO_User left, MMO_User right) => { return getMMOUserSortFactor(myself, left) - getMMOUserSortFactor(myself, right); });

            mUserHeadersMapping = new Dictionary<int,RoleInfoItem>();
            int friendindex = 0;
            // With six slots this is 3, so enemies start at the first right slot.
            int enemyindex = AllItem.Count / 2;
            foreach (var user in users)
            {
                int index = 0;
                if (user.getFaction() != myself.getFaction())
                {
                    index = enemyindex++;
                }
                else
                {
                    index = friendindex++;
                }
                // Enemies past the third reach index 6 and get no slot and no mapping entry.
                if (index < AllItem.Count)
                {
                    var item = AllItem[index];
                    item.InitShow(user);
                    // Dictionary.Add throws if two shown users share an id.
                    mUserHeadersMapping.Add(user.getId(), item);

                }   
                
            }
            // Lights the local player's own glow at once.
            SetUserHeaderAsLoaded(myself.getId());
        }

        public void SetUserHeaderAsLoaded(int playerId)
        {
            RoleInfoItem item = null;
            // Ids with no shown slot are ignored.
            if(mUserHeadersMapping.TryGetValue(playerId,out item))
            {
                item.SetUserLoadState(true);
            }

        }

    }
}
