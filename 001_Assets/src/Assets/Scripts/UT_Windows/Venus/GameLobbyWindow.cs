/*
 * Runs a lobby screen built from seven panel objects. Each panel binds to child nodes of one
 * window by path and reads player data from the HTTP session. The window creates all panels once
 * in OnInitialize, then passes each lifecycle call (show, hide, update, finalize) to them in a
 * fixed order. RefreshUI copies changed session values back into the panels. LayerSwitch flips
 * between a match view and a role/box view; the match view renders a 3D role into a RawImage and
 * shows two map slots with countdowns and server polling. Panels reach each other through the
 * shared window reference, which is how LayerSwitch drives the other panels' Visible setters.
 */
using Assets.Target.App.Game.Battle.Configs;
using selritor.sync.controllers.game;
using selritor.sync.controllers.game.actors.role;
using DG.Tweening;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Trackers;
using DALRITRO.Network;
using DALRITRO.Network.Http;
using DALRITRO.View;
using System;
using System.Collections.Generic;
using Target.App.Game.SCGenerated;
using Target.App.Game.Views;
using UnityEngine;
using UnityEngine.UI;
using CyneTra;
using UT_Data;
using UT_Modules;
using Window = DALRITRO.Basic.BundleResource.Window;

namespace UT_Windows
{
    /// <summary>
    /// Lobby window that owns seven panels. Each panel is a nested LayerBase subclass holding the
    /// module and window it was built with.
    /// </summary>
    public class GameLobbyWindow : Window
    {
        /// <summary>
        /// Panel fields are public so sibling panels can reach each other, for example LayerSwitch
        /// setting layerMatchMap.Visible. They stay null until OnInitialize runs.
        /// </summary>
        public LayerUser layerUser;
        public LayerTrophy layerTrophy;
        public LayerResources layerResources;
        public LayerSwitch layerSwitch;
        public LayerMatchMap layerMatchMap;
        public LayerSelectRole layerSelectRole;
        public LayerBox layerBox;

        #region func

        /// <summary>
        /// Panel constructors look up nodes and attach button handlers straight away, so they run
        /// after base.OnInitialize. Their order does not matter here, because no constructor reads
        /// another panel.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            layerUser = new LayerUser(m_module, this);
            layerTrophy = new LayerTrophy(m_module, this);
            layerResources = new LayerResources(m_module, this);
            layerSwitch = new LayerSwitch(m_module, this);
            layerMatchMap = new LayerMatchMap(m_module, this);
            layerSelectRole = new LayerSelectRole(m_module, this);
            layerBox = new LayerBox(m_module, this);
        }

        /// <summary>
        /// Only LayerMatchMap and LayerSelectRole do work here. The match panel destroys its role
        /// booth and role display and turns the scene light back on; the role panel drops its item
        /// list.
        /// </summary>
        protected override void OnFinalize()
        {
            base.OnFinalize();

            layerUser.OnFinalize();
            layerTrophy.OnFinalize();
            layerResources.OnFinalize();
            layerSwitch.OnFinalize();
            layerMatchMap.OnFinalize();
            layerSelectRole.OnFinalize();
            layerBox.OnFinalize();
        }

        /// <summary>
        /// Order matters: layerSwitch.OnShow selects the match view, which sets the visibility of
        /// layerMatchMap, layerSelectRole and layerBox before their own OnShow runs. In SimpleMode
        /// those later OnShow calls hide their panels again.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();

            layerUser.OnShow();
            layerTrophy.OnShow();
            layerResources.OnShow();
            layerSwitch.OnShow();
            layerMatchMap.OnShow();
            layerSelectRole.OnShow();
            layerBox.OnShow();

            BgmPlayer.Instance.Stop();
            BgmPlayer.Instance.Play("main_bgm");
        }

        protected override void OnHide()
        {
            base.OnHide();

            layerUser.OnHide();
            layerTrophy.OnHide();
            layerResources.OnHide();
            layerSwitch.OnHide();
            layerMatchMap.OnHide();
            layerSelectRole.OnHide();
            layerBox.OnHide();
        }

        /// <summary>
        /// LayerMatchMap is the only panel that overrides OnUpdate. It uses the tick to drive the
        /// countdowns of its two map slots.
        /// </summary>
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            layerUser.OnUpdate(deltaTime);
            layerTrophy.OnUpdate(deltaTime);
            layerResources.OnUpdate(deltaTime);
            layerSwitch.OnUpdate(deltaTime);
            layerMatchMap.OnUpdate(deltaTime);
            layerSelectRole.OnUpdate(deltaTime);
            layerBox.OnUpdate(deltaTime);
        }

        /// <summary>
        /// Copies session-backed values into the panels after data changes. The match panel is not
        /// touched here; its slots update through DoRequestUserMap responses and their own timers.
        /// </summary>
        public void RefreshUI()
        {
            layerUser.UpdateNickname();
            layerTrophy.UpdatePoints();
            layerResources.UpdateResources();
            layerSwitch.UpdateTip();
            layerSelectRole.RefreshUI();
            layerBox.RefreshUI();
        }

        #endregion

        /// <summary>
        /// Finds the scene light by GameObject name on every call. If the object or its Light
        /// component is missing, nothing happens. The match panel turns the light off while its
        /// role booth is shown and back on when hidden or finalized.
        /// </summary>
        private void EnableEnvironmentLight(bool enable)
        {
            Light light = GameObject.Find("灯光")?.GetComponent<Light>();
            if (light != null)
            {
                light.enabled = enable;
            }
        }

        #region layers

        /// <summary>
        /// Base class for panels. It stores the module and window cast to their lobby types, so
        /// building a panel with any other Module or Window throws InvalidCastException. Lifecycle
        /// methods do nothing by default.
        /// </summary>
        public class LayerBase
        {
            public GameLobbyModule targetModule;
            public GameLobbyWindow targetWindow;

            public LayerBase(Module module, Window window)
            {
                targetModule = (GameLobbyModule)module;
                targetWindow = (GameLobbyWindow)window;
            }

            #region func

            public virtual void OnFinalize() { }
            public virtual void OnShow() { }
            public virtual void OnHide() { }
            public virtual void OnUpdate(float deltaTime) { }

            #endregion

            /// <summary>
            /// Attaches the click handler and sets the starting active state in one call. If
            /// GetGameObject finds no node, only the attach runs and the node's visibility is left
            /// as it was.
            /// </summary>
            protected void InitButton(string path, bool visible, Action<Button, object[]> call)
            {
                targetWindow.AttachButton(path, call);

                GameObject target = targetWindow.GetGameObject(path);
                if (null != target)
                {
                    target.SetActive(visible);
                }
            }
        }

        // 顶
        public class LayerUser : LayerBase
        {
            /// <summary>
            /// In SimpleMode the name background gets no click handler and the FAQ button is
            /// hidden. The Feedback and Facebook login buttons always get handlers but start
            /// hidden.
            /// </summary>
            public LayerUser(Module module, Window window) : base(module, window)
            {
                if (!Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    targetWindow.AttachButton("layer_user/btn_bg", OnClick_btn_bg);
                }
                InitButton("layer_user/btn_FAQ", !Assets.Target.Common.Tools.DebugToggles.SimpleMode, OnClick_btn_FAQ);
                InitButton("layer_user/btn_Feedback", false, OnClick_btn_Feedback);
                InitButton("layer_user/btn_FacebookLogin", false, OnClick_btn_FacebookLogin);
            }

            public override void OnShow()
            {
                base.OnShow();
                UpdateNickname();
            }

            #region UI Events

            /// <summary>
            /// Opens the module's rename flow. The nickname text is redrawn by UpdateNickname on
            /// show or through the window's RefreshUI.
            /// </summary>
            private void OnClick_btn_bg(Button button, params object[] args)
            {
                targetModule.ShowChangeName();
            }

            /// <summary>
            /// Both help calls pass the module's name as the tag.
            /// </summary>
            private void OnClick_btn_FAQ(Button button, params object[] args)
            {
                Assets.Target.App.Game.Utils.HelpShiftHelper.Instance.ShowFAQWithTag(targetModule.name);
            }

            private void OnClick_btn_Feedback(Button button, params object[] args)
            {
                Assets.Target.App.Game.Utils.HelpShiftHelper.Instance.ShowConversationWithTag(targetModule.name);
            }

            private void OnClick_btn_FacebookLogin(Button button, params object[] args)
            {
                Assets.Target.App.Game.Network.FacebookAgent.singleton.Login();
            }

            #endregion

            #region func

            public void UpdateNickname()
            {
                // Reads the nickname straight from the current HTTP session, so the text is only
                // as fresh as that session object.
                targetWindow.SetText("layer_user/txt_name", HttpClient.singleton.Session.Nickname);
            }

            #endregion
        }

        // 排名
        public class LayerTrophy : LayerBase
        {
            public LayerTrophy(Module module, Window window) : base(module, window)
            {
                targetWindow.AttachButton("layer_trophy/btn_bg", OnClick_btn_bg);
            }

            public override void OnShow()
            {
                base.OnShow();

                // SimpleMode hides the whole trophy panel, but UpdatePoints below still writes
                // into its hidden children.
                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    targetWindow.transform.Find("layer_trophy").gameObject.SetActive(false);
                }

                UpdatePoints();
            }

            #region UI Event

            private void OnClick_btn_bg(Button button, params object[] args)
            {
                targetModule.ShowRank();
            }

            #endregion

            public void UpdatePoints()
            {
                // Draws the point total, then loads the sprite named by Session.title.item from
                // the rank window bundle into the trophy image.
                targetWindow.SetText("layer_trophy/txt_trophy", HttpClient.singleton.Session.Points.ToString());
                targetWindow.SetImage("layer_trophy/img_trophy", "rankwindow/res.assetbundle", HttpClient.singleton.Session.title.item, false);
            }
        }

        // 资源
        public class LayerResources : LayerBase
        {
            public LayerResources(Module module, Window window) : base(module, window) { }

            public override void OnShow()
            {
                base.OnShow();

                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    targetWindow.transform.Find("layer_resources").gameObject.SetActive(false);
                }

                UpdateResources();
            }

            /// <summary>
            /// txt_mark shows Session.Rainbow and txt_coin shows Session.Score. Score is the same
            /// value that LayerBox and UpdateTip compare against 100.
            /// </summary>
            public void UpdateResources()
            {
                targetWindow.SetText("layer_resources/txt_mark", HttpClient.singleton.Session.Rainbow.ToString());
                targetWindow.SetText("layer_resources/txt_coin", HttpClient.singleton.Session.Score.ToString());
            }
        }

        // 开关
        public class LayerSwitch : LayerBase
        {
            /// <summary>
            /// Cached once in the constructor: the transforms of the two tab buttons, used to
            /// shrink the inactive tab, plus the badge and hand hint on the role tab.
            /// </summary>
            private RectTransform m_rt_matchMap;
            private RectTransform m_rt_selectRole;
            private GameObject m_go_img_tip;
            private Text m_txt_tip;

            private GameObject m_go_hand;

            public LayerSwitch(Module module, Window window) : base(module, window)
            {
                string subPath = null;

                subPath = "layer_switch/btn_matchMap";
                m_rt_matchMap = targetWindow.GetComponent<RectTransform>(subPath);
                targetWindow.AttachButton(subPath, OnClick_btn_matchMap);

                subPath = "layer_switch/btn_selectRole";
                m_rt_selectRole = targetWindow.GetComponent<RectTransform>(subPath);
                targetWindow.AttachButton(subPath, OnClick_btn_selectRole);

                subPath = "layer_switch/btn_selectRole/img_tip";
                m_go_img_tip = targetWindow.GetGameObject(subPath);
                subPath = "layer_switch/btn_selectRole/img_tip/txt_tip";
                m_txt_tip = targetWindow.GetComponent<Text>(subPath);

                subPath = "layer_switch/btn_selectRole/hand";
                m_go_hand = targetWindow.GetGameObject(subPath);
            }

            /// <summary>
            /// Every show resets the lobby to the match view, whichever tab was active when it was
            /// hidden.
            /// </summary>
            public override void OnShow()
            {
                base.OnShow();

                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    targetWindow.transform.Find("layer_switch").gameObject.SetActive(false);
                }

                // Calls the parameterless overload. The Button overload below only forwards to it,
                // so a click and this reset follow one path.
                OnClick_btn_matchMap();
            }

            #region UI Event

            /// <summary>
            /// The active tab is drawn at full scale and the other at 0.8 on x and y. Visibility is
            /// set before UpdateTip because the hand hint reads layerSelectRole.Visible.
            /// </summary>
            private void OnClick_btn_matchMap()
            {
                Vector3 smallScale = new Vector3(0.8f, 0.8f, 1);
                m_rt_matchMap.localScale = Vector3.one;
                m_rt_selectRole.localScale = smallScale;

                // Setting this to true is costly: it rebuilds the role booth and role display and
                // requests map data. Every switch back to the match tab repeats that work.
                targetWindow.layerMatchMap.Visible = true;
                targetWindow.layerSelectRole.Visible = false;
                targetWindow.layerBox.Visible = false;
                UpdateTip();
            }

            private void OnClick_btn_matchMap(Button button, params object[] args)
            {
                OnClick_btn_matchMap();
            }

            /// <summary>
            /// Mirror of the match tab. The role list and box panel are shown together, and their
            /// Visible setters refresh them from the session.
            /// </summary>
            private void OnClick_btn_selectRole(Button button, params object[] args)
            {
                Vector3 smallScale = new Vector3(0.8f, 0.8f, 1);
                m_rt_matchMap.localScale = smallScale;
                m_rt_selectRole.localScale = Vector3.one;

                targetWindow.layerMatchMap.Visible = false;
                targetWindow.layerSelectRole.Visible = true;
                targetWindow.layerBox.Visible = true;
                UpdateTip();
            }

            #endregion

            /// <summary>
            /// Badge count ranges from 0 to 2. It adds one if any owned role can raise health,
            /// attack or power (the loop stops at the first such role), and one if Score is at
            /// least 100. For example, two upgradable roles and Score 150 give 2, not 3.
            /// </summary>
            public void UpdateTip()
            {
                int counter = 0;
                foreach (var userRole in HttpClient.singleton.Session.UserRoles.Values)
                {
                    bool bh = RoleUpgradeWindow.CheckCanUpgrade(RoleUpgradeWindow.UpgradeState.Health, userRole.Roleid);
                    bool ba = RoleUpgradeWindow.CheckCanUpgrade(RoleUpgradeWindow.UpgradeState.Attack, userRole.Roleid);
                    bool bp = RoleUpgradeWindow.CheckCanUpgrade(RoleUpgradeWindow.UpgradeState.Power, userRole.Roleid);
                    if (bh || ba || bp)
                    {
                        counter++;
                        break;
                    }
                }
                if (HttpClient.singleton.Session.Score >= 100)
                {
                    counter++;
                }

                // The badge is hidden at zero, so a "0" is never seen.
                m_go_img_tip.SetActive(counter > 0);
                m_txt_tip.text = counter.ToString();

                // The hand hint shows only when all three hold: the player can afford a box (Score
                // ≥ 100), has never opened one (LayerBox sets UnpackBox to 1), and the role tab is
                // not already open.
                m_go_hand.SetActive(HttpClient.singleton.Session.Score >= 100 && PlayerPrefsHelper.UnpackBox <= 0 && !targetWindow.layerSelectRole.Visible);
            }
        }

        // 方圆
        public class LayerMatchMap : LayerBase
        {
            private const string ROLE_PATH = "layer_matchMap/layer_role/";
            private const string MAP_PATH = "layer_matchMap/layer_map/";

            private GameObject m_gameObject;
            private RawImage m_rimg_role;
            private Button m_btn_fight;
            /// <summary>
            /// Two map slots. Slot 0 starts chosen and is never locked; slot 1 can be time-locked
            /// after registration.
            /// </summary>
            private MapPos[] m_posArray;

            /// <summary>
            /// Clone of the booth prefab holding the render camera. This panel owns it and destroys
            /// it on hide, on finalize, or before building a new one.
            /// </summary>
            private GameObject m_roleBooth;

            private RoleDisplay m_roleDisplay;
            /// <summary>
            /// True when the session has no role for the current Profession. In that state the
            /// fight button shows an alert instead of matching.
            /// </summary>
            private bool m_roleLock;

            public LayerMatchMap(Module module, Window window) : base(module, window)
            {
                m_gameObject = targetWindow.GetGameObject("layer_matchMap");

                m_rimg_role = targetWindow.GetComponent<RawImage>(ROLE_PATH + "rimg_role");
                targetWindow.AttachButton(ROLE_PATH + "btn_roleSwitch", OnClick_btn_roleSwitch);
                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    targetWindow.transform.Find(ROLE_PATH + "btn_roleSwitch").gameObject.SetActive(false);
                }

                m_btn_fight = targetWindow.GetComponent<Button>("layer_matchMap/btn_fight");
                targetWindow.AttachButton("layer_matchMap/btn_fight", OnClick_btn_fight);

                // Builds exactly two slots, using the array index as the slot id. ChoosePosId
                // starts at 0, which matches slot 0 being marked chosen.
                m_posArray = new MapPos[2];
                for (int index = 0; index < m_posArray.Length; index++)
                {
                    m_posArray[index] = new MapPos(this, index, OnChoosePos);
                    m_posArray[index].IsChoose = index == 0;
                }

                // SimpleMode hides the map area, but the slots are still built and keep updating.
                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    targetWindow.transform.Find(MAP_PATH).gameObject.SetActive(false);
                }
            }

            #region variables

            /// <summary>
            /// Profession shown in the booth; the role switch toggles it between 1 and 2.
            /// ChoosePosId and ChooseMapId hold the chosen slot index and its map id, kept in step
            /// by OnChoosePos and OnResponseUserMap.
            /// </summary>
            public int Profession { get; private set; }
            public int ChoosePosId { get; private set; }
            public int ChooseMapId { get; private set; }

            public bool Visible
            {
                get { return m_gameObject.activeSelf; }
                set
                {
                    bool visible = value;
                    m_gameObject.SetActive(visible);
                    // Show order: light off, booth camera built, then role display placed so the
                    // camera exists to render it; the profile update and map request follow.
                    if (visible)
                    {
                        targetWindow.EnableEnvironmentLight(false);

                        LoadRoleCamera();

                        // Defaults to 2, but a nonzero Profession in the battle room session
                        // overrides it. A manual switch made before hiding is not kept across
                        // shows.
                        Profession = 2;
                        if (BattleRoomAgent.singleton.Session.Profession != 0)
                        {
                            Profession = BattleRoomAgent.singleton.Session.Profession;
                        }
                        ChangeRole(Profession);

                        targetModule.DoUpdateUserProfile();

                        // Draws the cached UserMaps at once, then requests fresh maps with no
                        // delay; the module passes OnResponseUserMap as the callback that redraws
                        // them.
                        OnResponseUserMap();
                        DoRequestUserMap(0f);
                    }
                    else
                    {
                        // Hiding releases the booth and role display. LoadRoleCamera and
                        // ChangeRole build new ones on the next show.
                        if (m_roleBooth != null)
                        {
                            GameObject.Destroy(m_roleBooth);
                            m_roleBooth = null;
                        }

                        if (m_roleDisplay != null)
                        {
                            m_roleDisplay.Relese();
                            m_roleDisplay = null;
                        }

                        targetWindow.EnableEnvironmentLight(true);
                    }
                }
            }

            #endregion

            #region func

            /// <summary>
            /// Setting m_posArray to null makes TraversePos do nothing from now on, so later
            /// updates or map responses leave the slots untouched.
            /// </summary>
            public override void OnFinalize()
            {
                base.OnFinalize();

                m_posArray = null;

                if (m_roleBooth != null)
                {
                    GameObject.Destroy(m_roleBooth);
                    m_roleBooth = null;
                }

                if (m_roleDisplay != null)
                {
                    m_roleDisplay.Relese();
                    m_roleDisplay = null;
                }

                targetWindow.EnableEnvironmentLight(true);
            }

            public override void OnUpdate(float deltaTime)
            {
                base.OnUpdate(deltaTime);

                TraversePos((pos, index) =>
                {
                    pos.Update(deltaTime);
                });
            }

            #endregion

            #region pos

            /// <summary>
            /// Calls the action with each slot and its index. Does nothing if the action is null or
            /// the slots were dropped in OnFinalize.
            /// </summary>
            private void TraversePos(Action<MapPos, int> action)
            {
                if (action == null || m_posArray == null) { return; }
                for (int i = 0; i < m_posArray.Length; i++)
                {
                    action(m_posArray[i], i);
                }
            }

            /// <summary>
            /// Called by a slot click with the slot index and map id. Logs the choice, stores both
            /// values, and moves the highlight so exactly one slot is marked chosen.
            /// </summary>
            private void OnChoosePos(int id, int mapid)
            {
                GMTracker.Create(GMTracker.CategoryType.Battle)
                    .AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_INPUT_CLICK)
                    .AppendSegment("choosePos")
                    .AppendSegment(id.ToString())
                    .Send();

                ChoosePosId = id;
                ChooseMapId = mapid;

                TraversePos((pos, index) =>
                {
                    pos.IsChoose = ChoosePosId == index;
                });
            }

            #endregion

            #region net

            /// <summary>
            /// A positive delay uses a DOTween tween of a dummy float from 0 to delay over delay
            /// seconds, purely as a timer; the request fires on completion. BindTweenerLifeCycleTo
            /// ties the tween to the window. A zero or negative delay requests at once.
            /// </summary>
            private void DoRequestUserMap(float delay)
            {
                if (delay > 0)
                {
                    float pro = 0f;
                    DOTween.To(() => { return pro; }, x => { pro = x; }, delay, delay).OnComplete(() =>
                    {
                        targetModule.DoRequestUserMap(OnResponseUserMap);

                    }).BindTweenerLifeCycleTo(targetWindow);
                }
                else
                {
                    targetModule.DoRequestUserMap(OnResponseUserMap);
                }
            }

            /// <summary>
            /// Applies session map data in stages: lock states first, then a null check, then two
            /// checks that can schedule a retry in 3 seconds and return before any slot data is
            /// set, and finally per-slot assignment.
            /// </summary>
            private void OnResponseUserMap()
            {
                {
                    // Slot 1 stays locked for 8 hours after registration. Example: registered at
                    // 10:00, now 15:00, so unlock time is 18:00; the span is positive and slot 1
                    // is locked with 3 hours left.
                    DateTime regTime = TimeHelper.Timestamp2DateTime(HttpClient.singleton.Session.Regtime);
                    DateTime unlockTime = regTime.AddHours(8);
                    TimeSpan span = TimeHelper.ReduceUtcNow(unlockTime);
                    bool isLock = span.Ticks > 0;

                    TraversePos((pos, index) =>
                    {
                        if (index == 0)
                        {
                            // Slot 0 is always unlocked; only later slots get the unlock time.
                            pos.SetLock(false);
                        }
                        else
                        {
                            pos.SetLock(isLock, unlockTime);
                        }
                    });
                }

                // With no map array, every slot's data is cleared and no retry is scheduled.
                HttpSession.UserMap[] dataArray = HttpClient.singleton.Session.UserMaps;
                if (dataArray == null)
                {
                    TraversePos((pos, index) =>
                    {
                        pos.SetData(null);
                    });
                    return;
                }

                {
                    // Unlocked slots are counted after the SetLock calls above. While slot 1 is
                    // locked, one map is enough; once it unlocks, two are needed, and fewer
                    // triggers a retry in 3 seconds.
                    int unlockCounter = 0;
                    TraversePos((pos, index) =>
                    {
                        if (pos.IsLock == false)
                        {
                            unlockCounter++;
                        }
                    });

                    if (dataArray.Length < unlockCounter)
                    {
                        DoRequestUserMap(3);
                        return;
                    }
                }

                // If any map's EndTime has already passed, that data is not shown and the server
                // is asked again after 3 seconds. An EndTime of 0 skips this check.
                for (int i = 0; i < dataArray.Length; i++)
                {
                    HttpSession.UserMap userMap = dataArray[i];
                    if (userMap.EndTime > 0)
                    {
                        DateTime refreshTime = TimeHelper.Timestamp2DateTime(userMap.EndTime);
                        if (TimeHelper.ReduceUtcNow(refreshTime).Ticks <= 0)
                        {
                            DoRequestUserMap(3);
                            return;
                        }
                    }
                }

                // Maps are matched to slots by their Pos field, not by array order, and null
                // entries are skipped. A slot with no match gets null data. The chosen slot's map
                // id is refreshed here, so ChooseMapId follows server changes.
                TraversePos((pos, index) =>
                {
                    HttpSession.UserMap userMap = null;
                    for (int di = 0; di < dataArray.Length; di++)
                    {
                        if (dataArray[di] != null && dataArray[di].Pos == index)
                        {
                            userMap = dataArray[di];
                            break;
                        }
                    }
                    pos.SetData(userMap);
                    if (userMap != null && index == ChoosePosId) ChooseMapId = userMap.Mapid;
                });
            }

            #endregion

            #region role

            /// <summary>
            /// Any previous booth is destroyed first, so repeated shows keep at most one.
            /// </summary>
            private void LoadRoleCamera()
            {
                if (m_roleBooth != null)
                {
                    GameObject.Destroy(m_roleBooth);
                    m_roleBooth = null;
                }


                // The booth prefab from the hero manifest is created through an Agent, cloned, and
                // the agent destroyed at once. That leaves m_roleBooth as the only copy this panel
                // owns.
                Agent agent = Agent.Create<Agent>(
                    ManifestType.hero,
                    "herocommon/prefab/herobooth",
                    "Role展台",
                    Agent.roles.gameObject,
                    true,
                    1);

                m_roleBooth = GameObject.Instantiate(agent.gameObject);
                agent.Destroy();

                // Parented under Agent.roles without keeping world position, so the prefab's local
                // layout holds.
                m_roleBooth.transform.SetParent(Agent.roles.transform, false);

                var camera = m_roleBooth.transform.Find("Camera").GetComponent<Camera>();
                // The booth camera renders only the "role" layer, into the RawImage's texture. If
                // that texture is not a RenderTexture, the as cast gives null and the camera
                // renders to the screen instead.
                camera.cullingMask = 1 << LayerMask.NameToLayer("role");

                camera.targetTexture = m_rimg_role.texture as RenderTexture;
            }

            /// <summary>
            /// Swaps the displayed role. Releases the old display, builds a new one by hero name
            /// for the profession at the origin, and greys it with a lock icon if the player does
            /// not own that role.
            /// </summary>
            private void ChangeRole(int profession)
            {
                if (m_roleDisplay != null)
                {
                    m_roleDisplay.Relese();
                    m_roleDisplay = null;
                }

                var useRole = HttpClient.singleton.Session.GetUserRole(profession);
                m_roleLock = useRole == null;

                m_roleDisplay = new RoleDisplay();
                m_roleDisplay.Init(null, HeroConfigManager.Instance.GetHeroNameById(profession));
                m_roleDisplay.Root.transform.position = Vector3.zero;
                m_roleDisplay.Root.transform.localRotation = Quaternion.Euler(Vector3.zero);
                m_roleDisplay.Root.transform.localScale = Vector3.one;

                // Sets the RawImage material's _IsGray float to 1 for a locked role and 0
                // otherwise.
                m_rimg_role.material.SetFloat("_IsGray", m_roleLock ? 1 : 0);
                if (m_roleLock)
                {
                    targetWindow.ShowNode("layer_matchMap/layer_role/rimg_role/img_lock");
                }
                else
                {
                    targetWindow.HideNode("layer_matchMap/layer_role/rimg_role/img_lock");
                }
            }

            #endregion

            #region UI Event

            /// <summary>
            /// Logs the click, then toggles 1 to 2 and 2 to 1; any other value becomes 1. The
            /// display is rebuilt each time.
            /// </summary>
            private void OnClick_btn_roleSwitch(Button button, params object[] args)
            {
                GMTracker.Create(GMTracker.CategoryType.Battle)
                    .AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_INPUT_CLICK)
                    .AppendSegment("roleSwitch")
                    .Send();

                if (Profession == 1)
                {
                    Profession = 2;
                }
                else
                {
                    Profession = 1;
                }

                ChangeRole(Profession);
            }

            /// <summary>
            /// A locked role shows an alert instead of matching. Otherwise the match is requested
            /// and the fight button disabled, so a second tap cannot request again. It stays off
            /// until SetFightButtonEnable(true) is called.
            /// </summary>
            private void OnClick_btn_fight(Button button, params object[] args)
            {
                if (m_roleLock)
                {
					GMTracker.Create(GMTracker.CategoryType.Battle)
						.AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_INPUT_CLICK)
						.AppendSegment("matchRoleLock")
						.Send();

					AlertWindow alert = UIView.Create<AlertWindow>();
                    alert.SetButtonText(AlertWindow.AlertButton.Positive, "Okay");
                    alert.ShowAlert("Please select other Graffiti Stars to get more spray cans to unlock this Star.");
                }
                else
                {
					GMTracker.Create(GMTracker.CategoryType.Battle)
						.AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_INPUT_CLICK)
						.AppendSegment("match")
						.Send();

					targetModule.DoMatch();
                    SetFightButtonEnable(false);
                }
            }

            #endregion

            /// <summary>
            /// Toggles the Button component's enabled flag; the GameObject stays visible either
            /// way.
            /// </summary>
            public void SetFightButtonEnable(bool enabled)
            {
                m_btn_fight.enabled = enabled;
            }

            #region MapPos

            // 地图选择
            public class MapPos
            {
                /// <summary>
                /// Formatted with the slot id and a child name. For example, id 1 and "btn_bg" give
                /// ".../layer_mapPos/pos_1/btn_bg".
                /// </summary>
                private const string PATH = "layer_matchMap/layer_map/layer_mapPos/pos_{0}/{1}";
                private LayerMatchMap m_layer;
                private int m_id;
                private Action<int, int> m_onChoose;
                /// <summary>
                /// Map shown in this slot, or null when the server sent none for its position.
                /// Clicks and the refresh countdown do nothing while it is null.
                /// </summary>
                private HttpSession.UserMap m_userMap;

                private Image m_img_bg;
                private GameObject m_go_choose;
                private Text m_txt_timeout;
                private Text m_txt_mapName;
                private Slider m_sl_coin;
                private Text m_txt_coin;
                private GameObject m_go_lock;
                private Animator m_ar_lock;
                private Text m_txt_mapName_lock;
                private Text m_txt_timeout_lock;

                /// <summary>
                /// Unlock moment; set only when SetLock locks with a time.
                /// </summary>
                private DateTime m_unlockTime = default(DateTime);

                public MapPos(LayerMatchMap layer, int id, Action<int, int> onChoose)
                {
                    m_layer = layer;
                    m_id = id;
                    m_onChoose = onChoose;

                    string subPath = null;

                    subPath = string.Format(PATH, m_id, "btn_bg");
                    m_img_bg = m_layer.targetWindow.GetComponent<Image>(subPath);
                    m_layer.targetWindow.AttachButton(subPath, OnClick_btn_bg);
                    subPath = string.Format(PATH, m_id, "img_choose");
                    m_go_choose = m_layer.targetWindow.GetGameObject(subPath);

                    subPath = string.Format(PATH, m_id, "txt_timeout");
                    m_txt_timeout = m_layer.targetWindow.GetComponent<Text>(subPath);

                    subPath = string.Format(PATH, m_id, "txt_mapName");
                    m_txt_mapName = m_layer.targetWindow.GetComponent<Text>(subPath);

                    subPath = string.Format(PATH, m_id, "sl_coin");
                    m_sl_coin = m_layer.targetWindow.GetComponent<Slider>(subPath);
                    subPath = string.Format(PATH, m_id, "txt_coin");
                    m_txt_coin = m_layer.targetWindow.GetComponent<Text>(subPath);

                    subPath = string.Format(PATH, m_id, "img_lock");
                    m_go_lock = m_layer.targetWindow.GetGameObject(subPath);
                    // The lock overlay's GameObject and its Animator share one node; Update plays
                    // the unlock clips on that Animator.
                    m_ar_lock = m_layer.targetWindow.GetComponent<Animator>(subPath);
                    subPath = string.Format(PATH, m_id, "img_lock/txt_mapName");
                    m_txt_mapName_lock = m_layer.targetWindow.GetComponent<Text>(subPath);
                    subPath = string.Format(PATH, m_id, "img_lock/txt_timeout");
                    m_txt_timeout_lock = m_layer.targetWindow.GetComponent<Text>(subPath);
                }

                #region variables

                /// <summary>
                /// OnResponseUserMap reads IsLock to count unlocked slots. Update clears it when
                /// the lock countdown ends.
                /// </summary>
                public bool IsLock { get; private set; }

                private bool m_IsChoose;
                /// <summary>
                /// Setting the flag also shows or hides the highlight, so the two always match.
                /// </summary>
                public bool IsChoose
                {
                    get { return m_IsChoose; }
                    set
                    {
                        m_IsChoose = value;
                        m_go_choose.SetActive(m_IsChoose);
                    }
                }

                #endregion

                #region UI Event

                /// <summary>
                /// Fires only for a slot that is not already chosen and has map data, so tapping
                /// the active slot or an empty one does nothing.
                /// </summary>
                private void OnClick_btn_bg(Button button, params object[] args)
                {
                    if (IsChoose != true && m_onChoose != null && m_userMap != null)
                    {
                        m_onChoose(m_id, m_userMap.Mapid);
                    }
                }

                #endregion

                #region func

                /// <summary>
                /// Null data only clears the stored map; the icon, texts and slider keep whatever
                /// was drawn before.
                /// </summary>
                public void SetData(HttpSession.UserMap data)
                {
                    m_userMap = data;
                    if (m_userMap != null)
                    {
                        DRoom mapData;
                        GameObject mapObject;
                        // Fetches the room data and scene object for the map id. The icon path
                        // comes from DMapInfo and the display name from the object's
                        // BlockerBehavior.
                        m_layer.targetModule.GetMapData(m_userMap.Mapid, out mapData, out mapObject);

                        DMapInfo mapInfo = DMapInfo.GetMapInfo(mapData.id);
                        Sprite icon = AssetLoader.LoadAsset<Sprite>(ManifestType.ui, mapInfo.thumbnailBundleName, mapInfo.thumbnail);
                        m_img_bg.sprite = icon;

                        BlockerBehavior blocker = mapObject.GetComponent<BlockerBehavior>();

                        m_txt_mapName.text = Strings.GetString(blocker.mSceneName);
                        // The lock overlay always shows this fixed label; the real name sits on
                        // the unlocked text.
                        m_txt_mapName_lock.text = "New Map";
                        // Slider fill is Score divided by MaxScore. For example, 30 of 120 gives
                        // 0.25 and the text "30/120".
                        m_sl_coin.value = (float)m_userMap.Score / (float)m_userMap.MaxScore;
                        m_txt_coin.text = string.Format("{0}/{1}", m_userMap.Score, m_userMap.MaxScore);

                        // m_waitRefresh is armed only when the end time is still ahead, so Update
                        // sends one request when this countdown reaches zero.
                        m_refreshTime = TimeHelper.Timestamp2DateTime(m_userMap.EndTime);
                        if (TimeHelper.ReduceUtcNow(m_refreshTime).Ticks > 0)
                        {
                            m_waitRefresh = true;
                        }

                        // 记录地图更新时间
                        var LocalNotificationMoudle = Module.FindModule<LocalNotificationModule>();
                        // Every slot with data overwrites these notification fields, so after a
                        // full pass the values from the last such slot remain.
                        LocalNotificationMoudle.refreshMapTime = TimeHelper.Timestamp2DateTime(m_userMap.EndTime);
                        LocalNotificationMoudle.remainingCoins = m_userMap.MaxScore - m_userMap.Score;
                    }
                }

                /// <summary>
                /// Unlocking ignores unlockTime. Locking without one keeps the previous
                /// m_unlockTime.
                /// </summary>
                public void SetLock(bool isLock, DateTime? unlockTime = null)
                {
                    IsLock = isLock;
                    m_go_lock.SetActive(IsLock);

                    if (IsLock)
                    {
                        if (unlockTime != null)
                        {
                            m_unlockTime = (DateTime)unlockTime;
                        }
                    }
                }

                private DateTime m_refreshTime = default(DateTime);
                private bool m_waitRefresh;

                /// <summary>
                /// Called every frame from LayerMatchMap.OnUpdate. Runs two independent timers: the
                /// lock countdown and the map refresh countdown.
                /// </summary>
                public void Update(float deltaTime)
                {
                    if (IsLock)
                    {
                        TimeSpan timeSpan = TimeHelper.ReduceUtcNow(m_unlockTime);
                        if (timeSpan.Ticks > 0)
                        {
                            // Remaining ticks are formatted through a DateTime, so hours wrap at
                            // 24: a span of 25 hours reads 01:00:00.
                            DateTime dt = new DateTime(timeSpan.Ticks);
                            m_txt_timeout_lock.text = dt.ToString("HH:mm:ss");
                        }
                        else
                        {
                            // IsLock is cleared before the animation, so this branch runs once
                            // rather than every frame while the clip plays.
                            IsLock = false;
                            m_ar_lock.Play("map_unlock");
                            float unlockDuration = DUIAnimation.GetDuration("img_mapUnknow", "map_unlock");
                            float pro = 0f;
                            // Dummy tween lasting the unlock clip's length. On completion it
                            // switches to the idle clip, hides the lock overlay, and asks the
                            // server for maps so the newly opened slot gets data.
                            DOTween.To(() => { return pro; }, x => { pro = x; }, unlockDuration, unlockDuration).OnComplete(() =>
                            {
                                m_ar_lock.Play("map_unlock_idle");
                                SetLock(false);

                                m_layer.DoRequestUserMap(0);

                            }).BindTweenerLifeCycleTo(m_layer.targetWindow);
                        }
                    }

                    if (m_userMap != null)
                    {
                        // Same wrapped display as the lock timer, counting down to the map's
                        // EndTime.
                        TimeSpan timeSpan = TimeHelper.ReduceUtcNow(m_refreshTime);
                        if (timeSpan.Ticks > 0)
                        {
                            DateTime dt = new DateTime(timeSpan.Ticks);
                            m_txt_timeout.text = dt.ToString("HH:mm:ss");
                        }
                        else if (m_waitRefresh)
                        {
                            // Cleared before the request, so it fires once instead of every frame.
                            // Only a later SetData with a future end time arms it again.
                            m_waitRefresh = false;
                            m_layer.DoRequestUserMap(0);
                        }
                    }
                }

                #endregion
            }

            #endregion
        }

        // 角色升级
        public class LayerSelectRole : LayerBase
        {
            private GameObject m_gameObject;
            /// <summary>
            /// One item per portrait in the scroll view, built once in the constructor.
            /// </summary>
            private List<RoleItem> m_itemList;

            public LayerSelectRole(Module module, Window window) : base(module, window)
            {
                m_gameObject = targetWindow.GetGameObject("layer_selectRole");
                m_itemList = new List<RoleItem>();
                RoleItem roleItem = null;
                // Two fixed items: item_0 shows profession 2 and item_1 shows profession 1.
                roleItem = new RoleItem(targetModule, targetWindow, index: 0, profession: 2);
                m_itemList.Add(roleItem);
                roleItem = new RoleItem(targetModule, targetWindow, index: 1, profession: 1);
                m_itemList.Add(roleItem);
            }

            #region variables

            /// <summary>
            /// Showing refreshes every item from the session at once.
            /// </summary>
            public bool Visible
            {
                get { return m_gameObject.activeSelf; }
                set
                {
                    bool visible = value;
                    m_gameObject.SetActive(visible);
                    if (visible)
                    {
                        RefreshUI();
                    }
                }
            }

            #endregion

            #region func

            public override void OnFinalize()
            {
                base.OnFinalize();

                // The list is set to null after clearing, so RefreshUI must not run after
                // finalize.
                if (m_itemList != null)
                {
                    m_itemList.Clear();
                    m_itemList = null;
                }
            }

            public override void OnShow()
            {
                base.OnShow();

                // SimpleMode forces the panel hidden on every show.
                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    m_gameObject.SetActive(false);
                }
            }

            #endregion

            public void RefreshUI()
            {
                foreach (var item in m_itemList)
                {
                    item.RefreshItem();
                }
            }

            /// <summary>
            /// One role portrait. The portrait's lock state and upgrade hint are recomputed from
            /// the session on each RefreshItem.
            /// </summary>
            public class RoleItem
            {
                private const string PATH = "layer_selectRole/sv_role/item_{0}/{1}";

                private GameLobbyModule m_targetModule;
                private GameLobbyWindow m_targetWindow;

                private Image m_img_bg;
                private Image m_img_gray;
                private GameObject m_go_lock;
                private Animator ani_upgrade;

                int m_index;
                int m_profession;
                bool m_isLock;

                public RoleItem(GameLobbyModule module, GameLobbyWindow window, int index, int profession)
                {
                    this.m_targetModule = module;
                    this.m_targetWindow = window;
                    this.m_index = index;
                    this.m_profession = profession;

                    string subPath = null;

                    subPath = string.Format(PATH, m_index, "btn_bg");
                    m_targetWindow.AttachButton(subPath, OnClick_btn_bg);

                    m_img_bg = m_targetWindow.GetComponent<Image>(subPath);

                    subPath = string.Format(PATH, m_index, "img_gray");
                    m_img_gray = m_targetWindow.GetComponent<Image>(subPath);

                    subPath = string.Format(PATH, m_index, "img_lock");
                    m_go_lock = m_targetWindow.GetGameObject(subPath);

                    subPath = string.Format(PATH, m_index, "ani_upgrade");
                    ani_upgrade = m_targetWindow.GetComponent<Animator>(subPath);
                }

                #region UI Event

                /// <summary>
                /// Does nothing while the role is locked. Otherwise it registers RoleUpgradeModule
                /// and initializes it with this item's profession.
                /// </summary>
                private void OnClick_btn_bg(Button button, params object[] args)
                {
                    if (m_isLock)
                    {
                        return;
                    }

                    var roleUpgrade = Module.RegisterModule<RoleUpgradeModule>(false);
                    roleUpgrade.Init(m_profession);
                }

                #endregion

                /// <summary>
                /// The role is locked when the session has no role for the profession. A locked
                /// role shows a grey image and lock icon instead of the normal background. The
                /// upgrade animation appears only for an owned role with at least one upgradable
                /// stat.
                /// </summary>
                public void RefreshItem()
                {
                    var useRole = HttpClient.singleton.Session.GetUserRole(m_profession);
                    m_isLock = useRole == null;

                    m_img_bg.gameObject.SetActive(!m_isLock);
                    m_img_gray.gameObject.SetActive(m_isLock);

                    m_go_lock.gameObject.SetActive(m_isLock);

                    var bh = RoleUpgradeWindow.CheckCanUpgrade(RoleUpgradeWindow.UpgradeState.Health, m_profession);
                    var ba = RoleUpgradeWindow.CheckCanUpgrade(RoleUpgradeWindow.UpgradeState.Attack, m_profession);
                    var bp = RoleUpgradeWindow.CheckCanUpgrade(RoleUpgradeWindow.UpgradeState.Power, m_profession);
                    ani_upgrade.gameObject.SetActive(m_isLock == false && (bh || ba || bp));
                }
            }
        }

        // 幸运宝箱
        public class LayerBox : LayerBase
        {
            /// <summary>
            /// Score needed to open a box. LayerSwitch.UpdateTip checks the same amount as the
            /// literal 100.
            /// </summary>
            public const int COST_COIN = 100;

            private GameObject m_gameObject;
            private GameObject m_go_btn_unlock;
            private GameObject m_go_img_lock;
            private GameObject m_go_txt_coin_unlock;
            private GameObject m_go_txt_coin_lock;

            private GameObject m_go_hand;

            public LayerBox(Module module, Window window) : base(module, window)
            {
                m_gameObject = targetWindow.GetGameObject("layer_box");
                m_go_btn_unlock = targetWindow.GetGameObject("layer_box/btn_unpack/btn_unlock");
                m_go_img_lock = targetWindow.GetGameObject("layer_box/btn_unpack/img_lock");
                m_go_txt_coin_unlock = targetWindow.GetGameObject("layer_box/btn_unpack/txt_coin_unlock");
                m_go_txt_coin_lock = targetWindow.GetGameObject("layer_box/btn_unpack/txt_coin_lock");

                // The exclamation button opens BoxExplainWindow; only btn_unlock opens a box, so
                // the locked state has no click path.
                targetWindow.AttachButton("layer_box/btn_exclamation", OnClick_btn_exclamation);
                targetWindow.AttachButton("layer_box/btn_unpack/btn_unlock", OnClick_btn_unpack);

                m_go_hand = targetWindow.GetGameObject("layer_box/btn_unpack/hand");
            }

            #region variables

            public bool Visible
            {
                get { return m_gameObject.activeSelf; }
                set
                {
                    bool visible = value;
                    m_gameObject.SetActive(visible);
                    if (visible)
                    {
                        RefreshUI();
                    }
                }
            }

            #endregion

            public override void OnShow()
            {
                base.OnShow();

                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode)
                {
                    m_gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// With Score at 100 or more, the unlock button and its coin text show and the lock
            /// image hides; below 100 the reverse. For example, Score 99 shows the lock image and
            /// lock text.
            /// </summary>
            public void RefreshUI()
            {
                bool enable = HttpClient.singleton.Session.Score >= COST_COIN;
                m_go_btn_unlock.SetActive(enable);
                m_go_img_lock.SetActive(!enable);
                m_go_txt_coin_unlock.SetActive(enable);
                m_go_txt_coin_lock.SetActive(!enable);

                // The hand hint also needs UnpackBox ≤ 0, so it appears only until the first box
                // is opened.
                m_go_hand.SetActive(enable && PlayerPrefsHelper.UnpackBox <= 0);
            }

            #region UI Event

            private void OnClick_btn_exclamation(Button button, params object[] args)
            {
                UIView.Create<BoxExplainWindow>(null);
            }

            private void OnClick_btn_unpack(Button button, params object[] args)
            {
                // Storing 1 hides the hand hints both here and in LayerSwitch.UpdateTip, since
                // both show only while UnpackBox ≤ 0. Opening the box itself is left to
                // UnpackBoxModule.
                PlayerPrefsHelper.UnpackBox = 1;

                m_go_hand.SetActive(false);

                Module.RegisterModule<UnpackBoxModule>(true);
            }

            #endregion
        }

        #endregion
    }
}
