/*
 * Draws a minimap with role markers. Init loads the current map's sprites and sizes every layer to
 * the native size of the build sprite. It aims a newly created orthographic camera at the
 * RawImage's render texture and turns the map 180 degrees for the Red faction. Once Init has set
 * m_syncLogic, OnUpdate calls UpdateRoleSpot every frame. That method places one marker per
 * rendered role by mapping world X/Z into UI coordinates, creates markers for new roles and flags
 * markers for roles no longer seen. Flagged markers are destroyed after the scan through
 * m_removeQueue. OnUnloaded destroys the camera and all markers.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Basic.BundleResource;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using UniRx;
using DALRITRO.UnityExtention;
using DALRITRO.View;
using DALRITRO.Sync.Controllers;
using DALRITRO.Network;
using selritor.sync.controllers.game.actors.role;
using selritor.sync.controllers.game;
using DALRITRO.Basic.FixNum;
using Es.InkPainter;
using DG.Tweening.Core;
using Assets.Target.Common.Tools;
using com.selritor.moba.entitys;

namespace Target.App.Game.Views
{
    public class BattleMapWindow : UIView
    {
        public BattleMapWindow() : base() { }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "battlemapwindow/prefab/battlemapwindow.assetbundle";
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

            // Terrain, render image, build, role markers and frame are all children of
            // rt_rotation. Rotating that one transform therefore turns the whole map together with
            // its markers.
            _PanelBlocker = this.Root.transform.Find("PanelBlocker")?.gameObject;
            _img_mask = this.Root.transform.Find("PanelBlocker/img_mask")?.gameObject;
            _rt_rotation = this.Root.transform.Find("PanelBlocker/img_mask/rt_rotation")?.gameObject;
            _img_terrain = this.Root.transform.Find("PanelBlocker/img_mask/rt_rotation/img_terrain")?.gameObject;
            _rimg = this.Root.transform.Find("PanelBlocker/img_mask/rt_rotation/rimg")?.gameObject;
            _img_build = this.Root.transform.Find("PanelBlocker/img_mask/rt_rotation/img_build")?.gameObject;
            _RoleParent = this.Root.transform.Find("PanelBlocker/img_mask/rt_rotation/RoleParent")?.gameObject;
            _img_role = this.Root.transform.Find("PanelBlocker/img_mask/rt_rotation/RoleParent/img_role")?.gameObject;
            _img_frame = this.Root.transform.Find("PanelBlocker/img_mask/rt_rotation/img_frame")?.gameObject;

        }

        GameObject _PanelBlocker;
        GameObject _img_mask;
        GameObject _rt_rotation;
        GameObject _img_terrain;
        GameObject _rimg;
        GameObject _img_build;
        GameObject _RoleParent;
        GameObject _img_role;
        GameObject _img_frame;

        private const string BUNDLE_NAME = "battlemapwindow/res.assetbundle";

        // 允许被启用
        public bool IsEnabled { get; private set; }
        public BattleMapWindow mainWindow { 
            get { 
                return m_targetWindow;
            } 
        }

        private BattleMapWindow m_targetWindow;

        private Image m_img_mask;
        private RectTransform m_rt_rotation;
        private Image m_img_terrain;
        private Image m_img_build;
        private RawImage m_rimg;
        private Transform m_roleParent;
        private Image m_img_role;
        private Image m_img_frame;

        private GameObject m_go_mapCamera;
        private SyncLogic m_syncLogic;

        /// <summary>
        /// x holds the minimum and y the maximum world X. m_worldRangeZ does the same for world Z.
        /// Both come from the map info in Init.
        /// </summary>
        private FixVec2 m_worldRangeX;
        private FixVec2 m_worldRangeZ;
        /// <summary>
        /// The pixel size of the build sprite after SetNativeSize. The terrain, mask, render image
        /// and frame are all resized to match it.
        /// </summary>
        private Vector2 m_uiMapSize;

        /// <summary>
        /// UseMark is a per-frame "seen" flag. UpdateRoleSpot sets it for each role it visits and
        /// clears it again in its sweep.
        /// </summary>
        public class SpotItem
        {
            public Image Img
            {
                get;
                set;
            }

            public bool UseMark
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Collects marker ids while m_roleSpotDict is being enumerated. Removing entries during
        /// that foreach would throw, so OnUpdate removes them afterwards.
        /// </summary>
        private Queue<int> m_removeQueue = new Queue<int>();
        private Dictionary<int, SpotItem> m_roleSpotDict = new Dictionary<int, SpotItem>();

        protected override void OnInitializeComponent()
        {
            IsEnabled = false;
            m_img_mask = _img_mask.GetComponent<Image>();
            m_rt_rotation = _rt_rotation.transform as RectTransform;
            m_img_terrain = _img_terrain.GetComponent<Image>();
            m_img_build = _img_build.GetComponent<Image>();
            m_rimg = _rimg.GetComponent<RawImage>();
            m_roleParent = _RoleParent.transform;
            m_img_role = _img_role.GetComponent<Image>();
            _img_role.SetActive(false);
            m_img_frame = _img_frame.GetComponent<Image>();

            Disposables.Add(Observable.EveryUpdate().Subscribe(OnUpdate));
        }

        // the room's self player: in the systems architecture (opened by BattleSystem) that of BattleSystem's agent
        MMO_User PlayerSelf
        {
            get { BattleSystem battleSystem = OwnerSystem as BattleSystem; return battleSystem != null ? battleSystem.m_BattleRoomAgent.PlayerSelf : BattleRoomAgent.singleton.PlayerSelf; }
        }

        /// <summary>
        /// The map id comes from the session system's battle when a BattleSystem owns the window,
        /// and otherwise from BattleRoomAgent's config.
        /// </summary>
        public void Init(SyncLogic syncLogic)
        {
            BattleSystem battleSystem = OwnerSystem as BattleSystem;
            int MapId = battleSystem != null ? battleSystem.Manager.Acquire<Assets.Target.App.Game.Systems.Session.SessionSystem>().Battle.Mapid : BattleRoomAgent.singleton.Config.Mapid;
            UT_Data.DMapInfo info = UT_Data.DMapInfo.GetMapInfo(MapId);
            SetUISprite(m_img_build, info.miniMapBundleName, info.miniMapBuild);
            m_img_build.SetNativeSize();
            // After SetNativeSize, sizeDelta equals the sprite's pixel size, and that size becomes
            // the shared UI map size.
            m_uiMapSize = m_img_build.rectTransform.sizeDelta;

            SetUISprite(m_img_terrain, info.miniMapBundleName, info.miniMapTerrain);
            m_img_terrain.rectTransform.sizeDelta = m_uiMapSize;

            m_img_mask.rectTransform.sizeDelta = m_uiMapSize;
            m_rimg.rectTransform.sizeDelta = m_uiMapSize;
            m_img_frame.rectTransform.sizeDelta = m_uiMapSize;

            m_worldRangeX = info.worldRangeX.ToFix();
            m_worldRangeZ = info.worldRangeZ.ToFix();

            var cam = GetMapCamera();
            if (cam != null)
            {
                // The camera renders into the texture already assigned to the RawImage, so the
                // RawImage shows what the camera sees.
                cam.targetTexture = m_rimg.mainTexture as RenderTexture;
            }

            if (PlayerSelf != null && PlayerSelf.getFaction() == Faction.Red)
            {
                // Markers are children of rt_rotation, so their positions turn with the map for
                // Red players.
                m_rt_rotation.rotation = Quaternion.Euler(0, 0, 180);
            }

            // m_syncLogic is assigned last. UpdateRoleSpot returns early while it is null, so no
            // markers are drawn before the map is set up.
            m_syncLogic = syncLogic;
            IsEnabled = true;
        }

        /// <summary>
        /// 世界坐标转0~1规格化坐标
        /// </summary>
        private FixVec2 WorldPos2NormalizedPos(FixVec2 worldPos, FixVec2 worldRangeX, FixVec2 worldRangeZ)
        {
            var rangeX_min = worldRangeX.x;
            var rangeX_max = worldRangeX.y;
            var rangeZ_min = worldRangeZ.x;
            var rangeZ_max = worldRangeZ.y;

            // Each axis is scaled linearly to 0..1. With X range (-50, 50), world X 0 gives 0.5
            // and world X 50 gives 1.
            var normalX = (worldPos.X - rangeX_min) / (rangeX_max - rangeX_min);
            var normalY = (worldPos.Y - rangeZ_min) / (rangeZ_max - rangeZ_min);
            return new FixVec2(normalX, normalY);
        }

        /// <summary>
        /// 世界坐标转UI坐标（轴心在中心）
        /// </summary>
        public Vector2 WorldPos2UIPos(Vector2 worldPos, FixVec2 worldRangeX, FixVec2 worldRangeZ, Vector2 uiSize)
        {
            var normalPos = WorldPos2NormalizedPos(worldPos.ToFix(), worldRangeX, worldRangeZ);
            var normalPosNoneFix = normalPos.ToNoneFix();

            // The axes are swapped: normalized Z drives UI X, and normalized X drives UI Y,
            // inverted, around a centre pivot. With uiSize (200, 100) and normalized (0.25, 0.75),
            // uiPosX = 0.75*200 - 100 = 50 and uiPosZ = (0.25*100 - 50) * -1 = 25.
            var uiPosX = normalPosNoneFix.y * uiSize.x - uiSize.x / 2;

            var uiPosZ = (normalPosNoneFix.x * uiSize.y - uiSize.y / 2) * -1; // -1是纵轴翻转

            return new Vector2(uiPosX, uiPosZ);
        }

        public void OnPaintEvent(FixVec2 normalizePos, Brush brush)
        {
        }

        /// <summary>
        /// Destroys the camera and every marker image and empties both collections, so a later Init
        /// starts from nothing.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            if (null != m_go_mapCamera)
            {
                GameObject.Destroy(m_go_mapCamera);
                m_go_mapCamera = null;
            }
            m_removeQueue.Clear();
            foreach (var spotItem in m_roleSpotDict)
            {
                if(null != spotItem.Value.Img)
                {
                    GameObject.Destroy(spotItem.Value.Img.gameObject);
                }
            }
            m_roleSpotDict.Clear();
        }

        /// <summary>
        /// UpdateRoleSpot runs first and queues the ids of unseen roles, and this loop destroys
        /// those markers in the same frame. Each id is queued at most once per sweep because
        /// dictionary keys are unique.
        /// </summary>
        protected void OnUpdate(long deltaTime)
        {
            UpdateRoleSpot();

            while (m_removeQueue.Count > 0)
            {
                var id = m_removeQueue.Dequeue();

                var t = m_roleSpotDict[id].Img.gameObject;
                GameObject.Destroy(t);
                m_roleSpotDict.Remove(id);
            }
        }

        protected override void OnShow()
        {
            base.OnShow();
            // In DebugToggles.SimpleMode the whole map stays hidden, although the per-frame
            // updates still run.
            if (DebugToggles.SimpleMode)
            {
                Root.SetActive(false);
            }
        }

        private void SetUISprite(Image img, string bundleName, string assetName)
        {
            var sprite = AssetLoader.LoadAsset<Sprite>(ManifestType.ui, bundleName, assetName);
            img.sprite = sprite;
        }

        /// <summary>
        /// Destroys any previous camera object before making a new one, so repeated Init calls
        /// leave one camera. The loaded agent is copied with Instantiate and the agent is then
        /// destroyed, so only the copy stays under the scenes root. The method returns null if the
        /// agent or its Camera component is missing.
        /// </summary>
        private Camera GetMapCamera()
        {
            if (m_go_mapCamera != null)
            {
                GameObject.Destroy(m_go_mapCamera);
                m_go_mapCamera = null;
            }

            var t = Agent.Create<Agent>(ManifestType.scene, "scenecommon/prefab/battlemapcamera", "正交相机小地图", DALRITRO.Basic.BundleResource.Agent.scenes.gameObject, true);
            if (t == null)
            {
                return null;
            }
            m_go_mapCamera = UnityEngine.Object.Instantiate(t.gameObject);
            t.Destroy();
            m_go_mapCamera.transform.SetParent(DALRITRO.Basic.BundleResource.Agent.scenes.transform, false);
            m_go_mapCamera.transform.position = new Vector3(24.4f, 30, 42);     // 兼容变形坐标系
            m_go_mapCamera.transform.rotation = Quaternion.Euler(90f, 0, 90); // 兼容变形坐标系
            var cam = m_go_mapCamera.GetComponent<Camera>();
            if (cam == null)
            {
                return null;
            }
            else
            {
                return cam;
            }
        }

        /// <summary>
        /// Each marker is a clone of the hidden template m_img_role, parented under RoleParent. The
        /// player's own id gets "self", the same faction gets "teammate", and anything else gets
        /// "enemy", visible only in debug builds. UseMark starts true so the new marker survives
        /// this frame's sweep. Its position is set on the next frame that visits the role.
        /// </summary>
        private void CreateSpotItem(int id, byte myFaction, byte roleFaction)
        {
            bool isSameEteam = myFaction == roleFaction;
            //编辑器模式下显示敌方小地图，方便资源替换
            bool isDebugBuild = Debug.isDebugBuild;

            var t_img = (Image)GameObject.Instantiate(m_img_role);
            t_img.rectTransform.SetParent(m_roleParent, false);

            if (RenderRole.Self.LogicBinding.Session.ID == id)
            {
                t_img.gameObject.SetActive(true);
                SetUISprite(t_img, BUNDLE_NAME, "self");
            }
            else if (isSameEteam)
            {
                t_img.gameObject.SetActive(true);
                SetUISprite(t_img, BUNDLE_NAME, "teammate");
            }
            else
            {
                t_img.gameObject.SetActive(isDebugBuild);
                SetUISprite(t_img, BUNDLE_NAME, "enemy");
            }

            var newItem = new SpotItem();
            newItem.Img = t_img;
            newItem.UseMark = true;
            m_roleSpotDict.Add(id, newItem);
        }

        private void UpdateRoleSpot()
        {
            if (m_syncLogic == null)
            {
                return;
            }

            // Outside playback, both PlayerSelf and RenderRole.Self must exist, because the
            // faction filter and CreateSpotItem read RenderRole.Self.
            if (m_syncLogic.Mode != SyncLogic.GameMode.Playback)
            {
                //非回放模式下视野信息还未初始化，禁止调用
                if (PlayerSelf == null || RenderRole.Self == null)
                {
                    return;
                }
            }

            m_syncLogic.RenderObjMgr.Foreach<RenderRole>(delegate (RenderRole rRole)
            {
                // 观战模式下显示4角色
                if (m_syncLogic.Mode != SyncLogic.GameMode.Playback && RenderRole.Self.LogicBinding.Session.Faction != rRole.LogicBinding.Session.Faction)
                {
                    return;
                }

                var id = rRole.LogicBinding.Session.ID;
                SpotItem spot;
                if (m_roleSpotDict.TryGetValue(id, out spot))
                {
                    var rolePos = new Vector2(rRole.Position.x, rRole.Position.z);
                    var uiPos = WorldPos2UIPos(rolePos, m_worldRangeX, m_worldRangeZ, m_uiMapSize);
                    spot.Img.rectTransform.anchoredPosition = uiPos;
                    spot.UseMark = true;//判断角色是否存在视野中
                }
                else
                {
                    CreateSpotItem(id, RenderRole.Self.LogicBinding.Session.Faction, rRole.LogicBinding.Session.Faction);
                }
            });

            //判断角色是否存在
            foreach (var spotItem in m_roleSpotDict)
            {
                if (spotItem.Value.UseMark == false)
                {
                    m_removeQueue.Enqueue(spotItem.Key);
                }

                spotItem.Value.UseMark = false;
            }
        }

    }
}
