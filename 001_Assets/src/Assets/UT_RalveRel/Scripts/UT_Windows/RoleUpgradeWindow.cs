/*
 * Runs a role upgrade screen with three upgradeable stats (health, attack and the super move) for
 * the profession held by the owning module. On show it builds a display booth whose camera renders
 * only the role layer into the window's raw image. It also fills the description and button labels
 * and updates the per-stat progress bars and can-upgrade markers. Picking a stat opens the upgrade
 * panel and sets State, whose setter refreshes both the main view and that stat's panel. The
 * upgrade button sends the next level to the module and stays disabled until the response
 * callback, which re-reads the session data and asks the lobby window to refresh.
 */
using Assets.Target.App.Game.Battle.Configs;
using Target.App.Game.SCGenerated;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Network.Http;
using System;
using UnityEngine;
using UnityEngine.UI;
using UT_Data;
using UT_Modules;

namespace UT_Windows
{
    public class RoleUpgradeWindow : Window
    {
        /// <summary>
        /// Which stat the panel shows. The order matches the indices 0, 1 and 2 used for the tip
        /// text arrays in RefreshPropertyData.
        /// </summary>
        public enum UpgradeState
        {
            Health ,
            Attack ,
            Power ,
        }

        private const string BUNDLE_NAME = "roleupgradewindow/res.assetbundle";
        private RoleUpgradeModule m_targetModule;
        private RawImage m_rimg_role;
        private Text m_txt_shuoming;

        private Text m_txt_btn_health;
        private Text m_txt_btn_attack;
        private Text m_txt_btn_super;
        private Animator m_ani_health_up;
        private Animator m_ani_attack_up;
        private Animator m_ani_super_up;
        private Image m_img_health_jd;
        private Image m_img_attack_jd;
        private Image m_img_super_jd;

        private GameObject m_go_layer_up;
        private GameObject m_go_arrow_0;
        private GameObject m_go_arrow_1;
        private GameObject m_go_arrow_2;
        private Text m_txt_tip_0;
        private Text m_txt_tip_1;
        private Text m_txt_tip_2;
        private GameObject m_go_layer_up_value;
        private Image m_img_up_icon;
        private Text m_txt_up_des;
        private Text m_txt_up_value;
        private GameObject m_go_layer_full_value;
        private Image m_img_full_icon;
        private Text m_txt_full_des;
        private Text m_txt_full_value;
        private Text m_txt_off_num;
        private Text m_txt_on_num;
        private GameObject m_go_btn_off;
        private Button m_btn_on;

        private UpgradeState m_state;
        /// <summary>
        /// Assigning this, even to the same value, refreshes both the progress markers and the
        /// upgrade panel. Writing m_state directly changes it without a refresh.
        /// </summary>
        private UpgradeState State
        {
            get { return m_state; }
            set
            {
                m_state = value;
                RefreshMainData();
                RefreshPropertyData();
            }
        }

        /// <summary>
        /// The copied booth instance and the role display are owned by this window. Both are
        /// released before a reload and on finalize.
        /// </summary>
        private GameObject m_roleBooth;
        private RoleDisplay m_roleDisplay;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // This is a hard cast: if the owning module is not a RoleUpgradeModule, it throws
            // InvalidCastException.
            m_targetModule = (RoleUpgradeModule)m_module;

            m_rimg_role = GetComponent<RawImage>("rimg_role");

            this.AttachButton("btn_mask", this.OnClick_btn_mask);
            this.AttachButton("btn_back", this.OnClick_btn_back);

            m_txt_shuoming = GetComponent<Text>("img_shuoming/txt_shuoming");
            m_txt_btn_health = GetComponent<Text>("btn_health/txt_name");
            m_txt_btn_attack = GetComponent<Text>("btn_attack/txt_name");
            m_txt_btn_super = GetComponent<Text>("btn_super/txt_name");
            this.AttachButton("btn_health", this.OnClick_btn_health);
            this.AttachButton("btn_attack", this.OnClick_btn_attack);
            this.AttachButton("btn_super", this.OnClick_btn_super);
            m_ani_health_up = GetComponent<Animator>("btn_health/ani_up");
            m_ani_attack_up = GetComponent<Animator>("btn_attack/ani_up");
            m_ani_super_up = GetComponent<Animator>("btn_super/ani_up");
            m_img_health_jd = GetComponent<Image>("btn_health/img_jindu");
            m_img_attack_jd = GetComponent<Image>("btn_attack/img_jindu");
            m_img_super_jd = GetComponent<Image>("btn_super/img_jindu");

            m_go_layer_up = GetGameObject("layer_up");
            m_go_arrow_0 = GetGameObject("layer_up/img_arrow_0");
            m_go_arrow_1 = GetGameObject("layer_up/img_arrow_1");
            m_go_arrow_2 = GetGameObject("layer_up/img_arrow_2");
            m_txt_tip_0 = GetComponent<Text>("layer_up/txt_tip_0");
            m_txt_tip_1 = GetComponent<Text>("layer_up/txt_tip_1");
            m_txt_tip_2 = GetComponent<Text>("layer_up/txt_tip_2");
            string path = "layer_up/layer_up_value";
            m_go_layer_up_value = GetGameObject(path);
            m_img_up_icon = GetComponent<Image>(path + "/img_icon");
            m_txt_up_des = GetComponent<Text>(path + "/txt_des");
            m_txt_up_value = GetComponent<Text>(path + "/txt_value");
            path = "layer_up/layer_full_value";
            m_go_layer_full_value = GetGameObject(path);
            m_img_full_icon = GetComponent<Image>(path + "/img_icon");
            m_txt_full_des = GetComponent<Text>(path + "/txt_des");
            m_txt_full_value = GetComponent<Text>(path + "/txt_value");
            m_txt_off_num = GetComponent<Text>("layer_up/btn_off/txt_num");
            m_txt_on_num = GetComponent<Text>("layer_up/btn_on/txt_num");
            m_go_btn_off = GetGameObject("layer_up/btn_off");
            m_btn_on = GetComponent<Button>("layer_up/btn_on");
            // The on button is both cached, to toggle its interactable flag and visibility, and
            // given a click handler.
            this.AttachButton("layer_up/btn_on", this.OnClick_btn_on);
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();

            // The booth is an instantiated copy, so it is destroyed with Object.Destroy. The
            // display is released through its own method.
            if (m_roleBooth != null)
            {
                UnityEngine.Object.Destroy(m_roleBooth);
                m_roleBooth = null;
            }
            if (m_roleDisplay != null)
            {
                m_roleDisplay.Relese();
                m_roleDisplay = null;
            }
        }

        protected override void OnShow()
        {
            base.OnShow();
            // The booth and role are rebuilt on every show, not only the first time.
            LoadRoleAndBooth();

            string des = string.Empty;
            var roleTxt = DRoleTxt.GetRoleTxt(m_targetModule.Profession);
            if (roleTxt != null)
            {
                // Localized text may hold literal backslash-n pairs, which are turned into real
                // line breaks.
                des = Strings.GetString(roleTxt.roleUpgradeWindow_description).Replace("\\n","\n");
            }
            m_txt_shuoming.text = des;
            m_txt_btn_health.text = Strings.ID_21;
            m_txt_btn_attack.text = Strings.ID_22;
            m_txt_btn_super.text = Strings.ID_23;

            // The upgrade panel starts hidden, so only the main data is refreshed here. The panel
            // is filled when a stat is picked.
            m_go_layer_up.SetActive(false);
            RefreshMainData();
        }

        private void LoadRoleAndBooth()
        {
            // 清理上次展台
            if (m_roleBooth != null)
            {
                UnityEngine.Object.Destroy(m_roleBooth);
                m_roleBooth = null;
            }

            // 加载展台
            Agent boothRes = Agent.Create<Agent>(ManifestType.hero, "herocommon/prefab/herobooth", 
                "Role升级展台", Agent.roles.gameObject, true, 1, -1f);
            // If the booth cannot be loaded, no camera or role display is set up, and any previous
            // role display is left in place.
            if (boothRes == null)
            {
                return;
            }
            // The loaded agent serves only as a template. A copy is instantiated and the agent
            // destroyed, so the window owns a plain GameObject it can destroy itself.
            m_roleBooth = UnityEngine.Object.Instantiate(boothRes.gameObject);
            boothRes.Destroy();
            // worldPositionStays false keeps the copy's local position, rotation and scale
            // relative to the roles root.
            m_roleBooth.transform.SetParent(Agent.roles.transform, false);

            var camera = m_roleBooth.transform.Find("Camera")?.GetComponent<Camera>();
            if (camera == null)
            {
                return;
            }
            // The shift builds a mask with only the role layer set: if that layer is index 8, the
            // mask is 256, so the camera draws nothing else.
            camera.cullingMask = 1 << LayerMask.NameToLayer("role");
            // The camera renders into the raw image's texture, which the as-cast yields only when
            // it is a RenderTexture.
            camera.targetTexture = m_rimg_role.texture as RenderTexture;

            // 加载Role
            if (m_roleDisplay != null)
            {
                m_roleDisplay.Relese();
                m_roleDisplay = null;
            }
            // Any earlier display is released just above before this one is made, so only one role
            // model exists at a time.
            m_roleDisplay = new RoleDisplay();
            m_roleDisplay.Init(null, HeroConfigManager.Instance.GetHeroNameById(m_targetModule.Profession));
            // The root is reset to the world origin with no rotation and unit scale.
            m_roleDisplay.Root.transform.position = Vector3.zero;
            m_roleDisplay.Root.transform.localRotation = Quaternion.Euler(Vector3.zero);
            m_roleDisplay.Root.transform.localScale = Vector3.one;
        }

        // 点击遮罩
        private void OnClick_btn_mask(Button button, params object[] args)
        {
            // Tapping outside closes the upgrade panel only. State keeps its last value.
            m_go_layer_up.SetActive(false);
        }

        // 点击返回按钮
        private void OnClick_btn_back(Button button, params object[] args)
        {
            // Going back unregisters the module instead of hiding the window.
            DALRITRO.App.Module.UnRegisterModule<RoleUpgradeModule>();
        }

        // 点击血量升级
        private void OnClick_btn_health(Button button, params object[] args)
        {
            // The panel is shown first, then the single matching arrow. Setting State last fills
            // the panel for health.
            m_go_layer_up.SetActive(true);
            m_go_arrow_0.SetActive(true);
            m_go_arrow_1.SetActive(false);
            m_go_arrow_2.SetActive(false);
            State = UpgradeState.Health;
        }

        // 点击攻击升级
        private void OnClick_btn_attack(Button button, params object[] args)
        {
            m_go_layer_up.SetActive(true);
            m_go_arrow_0.SetActive(false);
            m_go_arrow_1.SetActive(true);
            m_go_arrow_2.SetActive(false);
            State = UpgradeState.Attack;
        }

        // 点击大招升级
        private void OnClick_btn_super(Button button, params object[] args)
        {
            m_go_layer_up.SetActive(true);
            m_go_arrow_0.SetActive(false);
            m_go_arrow_1.SetActive(false);
            m_go_arrow_2.SetActive(true);
            State = UpgradeState.Power;
        }

        // 点击升级按钮
        private void OnClick_btn_on(Button button, params object[] args)
        {
            // The target level is one above the chosen stat's current level, so AttackLevel 4
            // sends 5.
            HttpSession.UserRole item = HttpClient.singleton.Session.GetUserRole(m_targetModule.Profession);
            if (item == null)
            {
                // Without role data nothing is sent, and the button stays enabled.
                return;
            }
            int lv = 0;
            switch (State)
            {
                case UpgradeState.Health:
                    {
                        lv = item.LifeLevel + 1;
                        break;
                    }
                case UpgradeState.Attack:
                    {
                        lv = item.AttackLevel + 1;
                        break;
                    }
                case UpgradeState.Power:
                    {
                        lv = item.PowerLevel + 1;
                        break;
                    }
            }

            m_targetModule.RequestRoleUpgrade(item.Id, State, lv, OnResponse);
            // The button stays disabled until OnResponse re-enables it, so a second request cannot
            // be sent while one is pending.
            m_btn_on.interactable = false;
        }

        private void OnResponse()
        {
            // Re-enables the button that OnClick_btn_on disabled.
            m_btn_on.interactable = true;

            // 播放升级动画
            if (m_roleDisplay != null)
            {
                // Plays the Win animation as upgrade feedback.
                m_roleDisplay.AnimState = RoleAnimState.Win;
            }

            // Both refreshes re-read the session's role and currency, so the new levels, costs and
            // markers appear.
            RefreshMainData();
            RefreshPropertyData();

            // The lobby window is refreshed only while the lobby module is registered.
            GameLobbyModule mdlLobby = DALRITRO.App.Module.FindModule<GameLobbyModule>();
            if (mdlLobby != null)
                mdlLobby.targetWindow.RefreshUI();
        }

        /// <summary>
        /// This is static so other code can check a stat without this window. It returns true only
        /// when role and grow data exist, the level is below its maximum, and the currency is at
        /// least the next level's cost. Example: LifeLevel 4, max 10, next cost 300 and Rainbow 250
        /// give false.
        /// </summary>
        public static bool CheckCanUpgrade(UpgradeState state, int profession)
        {
            HttpSession.UserRole item = HttpClient.singleton.Session.GetUserRole(profession);
            if (item == null)
            {
                return false;
            }
            DRoleGrow drItemAry = DRoleGrow.GetRoleGrow(profession);
            if (drItemAry == null)
            {
                return false;
            }

            float rainbow = HttpClient.singleton.Session.Rainbow;
            bool bl = false;
            switch (state)
            {
                case UpgradeState.Health:
                    {
                        // The cost is read for level+1 even at the max level. The level test then
                        // makes the result false regardless.
                        float cost = drItemAry.GetLifeGrowCost(item.LifeLevel + 1);
                        bl = item.LifeLevel < drItemAry.LifeGrowMaxLevel && rainbow >= cost;
                        break;
                    }
                case UpgradeState.Attack:
                    {
                        float cost = drItemAry.GetAttackGrowCost(item.AttackLevel + 1);
                        bl = item.AttackLevel < drItemAry.AttackGrowMaxLevel && rainbow >= cost;
                        break;
                    }
                case UpgradeState.Power:
                    {
                        float cost = drItemAry.GetPowerGrowCost(item.PowerLevel + 1);
                        bl = item.PowerLevel < drItemAry.PowerGrowMaxLevel && rainbow >= cost;
                        break;
                    }
            }
            return bl;
        }

        private void RefreshMainData()
        {
            HttpSession.UserRole item = HttpClient.singleton.Session.GetUserRole(m_targetModule.Profession);
            if (item == null)
            {
                return;
            }
            DRoleGrow drItemAry = DRoleGrow.GetRoleGrow(m_targetModule.Profession);
            if (drItemAry == null)
            {
                return;
            }

            // Each stat's marker animation is active only when that stat can be upgraded right
            // now.
            m_ani_health_up.gameObject.SetActive(CheckCanUpgrade(UpgradeState.Health, m_targetModule.Profession));
            m_ani_attack_up.gameObject.SetActive(CheckCanUpgrade(UpgradeState.Attack, m_targetModule.Profession));
            m_ani_super_up.gameObject.SetActive(CheckCanUpgrade(UpgradeState.Power, m_targetModule.Profession));

            // Progress runs from 0 at level 1 to 1 at the max level: fill is (level-1)/(max-1), so
            // level 4 of 10 gives 3/9, about 0.33. The float cast avoids integer division, which
            // would give 0 below the max.
            m_img_health_jd.fillAmount = (float)(item.LifeLevel - 1) / (drItemAry.LifeGrowMaxLevel - 1);
            m_img_attack_jd.fillAmount = (float)(item.AttackLevel - 1) / (drItemAry.AttackGrowMaxLevel - 1);
            m_img_super_jd.fillAmount = (float)(item.PowerLevel - 1) / (drItemAry.PowerGrowMaxLevel - 1);
        }

        private void RefreshPropertyData()
        {
            HttpSession.UserRole item = HttpClient.singleton.Session.GetUserRole(m_targetModule.Profession);
            if (item == null)
            {
                return;
            }
            DRoleGrow drItemAry = DRoleGrow.GetRoleGrow(m_targetModule.Profession);
            if (drItemAry == null)
            {
                return;
            }
            // All three data sources must exist. If any is missing, the panel keeps its previous
            // contents.
            DRoleTxt drItemAry2 = DRoleTxt.GetRoleTxt(m_targetModule.Profession);
            if (drItemAry2 == null)
            {
                return;
            }

            bool bl = false;
            float curValue = 0;
            float nextValue = 0;
            switch (State)
            {
                case UpgradeState.Health:
                    {
                        // Each case sets the icon and label on both the increase and full views,
                        // because only one of them is shown below.
                        Sprite icon = AssetLoader.LoadAsset<Sprite>(
                            ManifestType.ui, BUNDLE_NAME, "image_hp");
                        m_img_up_icon.sprite = icon;
                        m_img_full_icon.sprite = icon;
                        m_txt_up_des.text = Strings.ID_49;
                        m_txt_full_des.text = Strings.ID_49;

                        // bl is true while the stat is below its max level. curValue and nextValue
                        // are its grow values at the current and next level.
                        bl = item.LifeLevel < drItemAry.LifeGrowMaxLevel;
                        curValue = drItemAry.GetLifeGrow(item.LifeLevel);
                        nextValue = drItemAry.GetLifeGrow(item.LifeLevel + 1);

                        // Tip arrays are indexed 0 for health, 1 for attack and 2 for power. The
                        // first and third tips take the current and next level as format argument
                        // {0}.
                        string temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_0_array[0]);
                        m_txt_tip_0.text = string.Format(temp, item.LifeLevel);
                        temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_1_array[0]).Replace("\\n", "\n");
                        m_txt_tip_1.text = temp;
                        // The next-level tip is shown only while a next level exists.
                        m_txt_tip_2.gameObject.SetActive(bl);
                        temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_2_array[0]);
                        m_txt_tip_2.text = string.Format(temp, item.LifeLevel + 1);

                        // The same next-level cost is shown on both the disabled and the enabled
                        // upgrade button.
                        float cost = drItemAry.GetLifeGrowCost(item.LifeLevel + 1);
                        m_txt_off_num.text = cost.ToString();
                        m_txt_on_num.text = cost.ToString();
                        break;
                    }
                case UpgradeState.Attack:
                    {
                        Sprite icon = AssetLoader.LoadAsset<Sprite>(
                            ManifestType.ui, BUNDLE_NAME, "image_attack");
                        m_img_up_icon.sprite = icon;
                        m_img_full_icon.sprite = icon;
                        m_txt_up_des.text = Strings.ID_50;
                        m_txt_full_des.text = Strings.ID_50;

                        bl = item.AttackLevel < drItemAry.AttackGrowMaxLevel;
                        curValue = drItemAry.GetAttackGrow(item.AttackLevel);
                        nextValue = drItemAry.GetAttackGrow(item.AttackLevel + 1);

                        string temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_0_array[1]);
                        m_txt_tip_0.text = string.Format(temp, item.AttackLevel);
                        temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_1_array[1]).Replace("\\n", "\n");
                        m_txt_tip_1.text = temp;
                        m_txt_tip_2.gameObject.SetActive(bl);
                        temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_2_array[1]);
                        m_txt_tip_2.text = string.Format(temp, item.AttackLevel + 1);

                        float cost = drItemAry.GetAttackGrowCost(item.AttackLevel + 1);
                        m_txt_off_num.text = cost.ToString();
                        m_txt_on_num.text = cost.ToString();
                        break;
                    }
                case UpgradeState.Power:
                    {
                        Sprite icon = AssetLoader.LoadAsset<Sprite>(
                            ManifestType.ui, BUNDLE_NAME, "image_supper");
                        m_img_up_icon.sprite = icon;
                        m_img_full_icon.sprite = icon;
                        m_txt_up_des.text = Strings.ID_51;
                        m_txt_full_des.text = Strings.ID_51;

                        bl = item.PowerLevel < drItemAry.PowerGrowMaxLevel;
                        curValue = drItemAry.GetPowerGrow(item.PowerLevel);
                        nextValue = drItemAry.GetPowerGrow(item.PowerLevel + 1);

                        string temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_0_array[2]);
                        m_txt_tip_0.text = string.Format(temp, item.PowerLevel);
                        temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_1_array[2]).Replace("\\n", "\n");
                        m_txt_tip_1.text = temp;
                        m_txt_tip_2.gameObject.SetActive(bl);
                        temp = Strings.GetString(drItemAry2.RoleUpgradeWindow_tip_2_array[2]);
                        m_txt_tip_2.text = string.Format(temp, item.PowerLevel + 1);

                        float cost = drItemAry.GetPowerGrowCost(item.PowerLevel + 1);
                        m_txt_off_num.text = cost.ToString();
                        m_txt_on_num.text = cost.ToString();
                        break;
                    }
            }

            // Exactly one of the two value views is visible: the increase view below max, the full
            // view at max.
            m_go_layer_up_value.SetActive(bl);
            m_go_layer_full_value.SetActive(!bl);

            if (bl)
            {
                // The gain follows the current value inside a color tag, with an explicit plus for
                // zero or positive gains. Going from 100 to 120 shows 100 then +20, and a drop to
                // 90 shows -10.
                float addValue = nextValue - curValue;
                string str = addValue >= 0 ? string.Format("+{0}", addValue) : addValue.ToString();
                m_txt_up_value.text = string.Format("{0}<color=#FFF92BFF>{1}</color>", curValue, str);
            }
            else
            {
                m_txt_full_value.text = curValue.ToString();
            }

            // 判断是否可升级
            bool bl2 = CheckCanUpgrade(State, m_targetModule.Profession);
            // Below max, the off button shows when the player cannot upgrade and the on button
            // when they can. At max both are hidden.
            m_go_btn_off.SetActive(bl && !bl2);
            m_btn_on.gameObject.SetActive(bl && bl2);
        }
    }
}
