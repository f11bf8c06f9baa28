/*
 * Draws a floating HUD bar above each rendered role in a synced match. Each Refresh call walks the
 * sync logic's render roles. The first time a session ID is seen, it creates a bar from the hudbar
 * prefab; on later calls it moves that bar to the role's on-screen position and updates its name,
 * stat bars and status objects. Bars sit under this view's root and are kept in a dictionary by
 * session ID until the view unloads, when all of them are destroyed. A bar's position goes from
 * the main camera's screen space back into the canvas world camera at the canvas depth.
 */
using System;
using System.Collections.Generic;
using selritor.sync.controllers.game.actors.role;
using SC;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.States;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Sync;
using DALRITRO.Sync.Data;
using DALRITRO.UnityExtention;
using DALRITRO.View;
using UnityEngine;
using UnityEngine.UI;
using Assets.Target.App.Game.Battle.Actors.Component;
using Assets.Target.App.Game.Modules;
using BundleResource = DALRITRO.Basic.BundleResource;

namespace Target.App.Game.Views
{
	public class SyncLogicHudView : UIView
	{
		/// <summary>
		/// While false, the health, mana and power bars and texts stay hidden and their values are
		/// not read.
		/// </summary>
		public static readonly bool ShowDebugInfo = false;

		Canvas m_canvas;

        //Canvas中的Image离相机的距离
        float m_depth;

        //Canvas的 worldCamera
        Camera m_worldCamera;

        //业务模块
        PaintManagerModule m_pmm;
        
        //所有角色的上的血量条
        Dictionary<int, HudItem> m_hudDict = new Dictionary<int, HudItem>();

        public SyncLogicHudView():base()
        {

        }

        protected override void OnInitialize()
		{
			// The root is a bare object with a RectTransform, and the bars created later are
			// parented to it.
			Root = new GameObject("SyncLogicHudView");
			var rt = Root.AddComponent<RectTransform>();
		}

		/// <summary>
		/// Caches the windows canvas, its z offset and its world camera, which RefreshHud uses to
		/// place each bar.
		/// </summary>
		protected override void OnInitializeComponent()
		{
			base.OnInitializeComponent();

            //先获取Canvas
            m_canvas = BundleResource.Agent.windows.GetComponent<Canvas>();

            RectTransform rtsm = m_canvas.GetComponent<RectTransform>();
            //获取SyncLogicHudView到Canvas的距离
            m_depth = rtsm.anchoredPosition3D.z;

            m_worldCamera = m_canvas.worldCamera;
		}
        /// <summary>
        /// Destroys every bar object and empties the dictionary, so a later Refresh builds them
        /// again from scratch.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            foreach (var item in m_hudDict)
            {
                //这里销毁每个角色身上的HUD
                UnityEngine.Object.Destroy(item.Value.GameObject);
            }
            m_hudDict.Clear();

        }

        private void CreateHud(int id)
        {
            // Each role gets its own agent name built from its ID, for example hud_7.
            var bundleTarget = string.Format("hud_{0}", id);
            var agent =  BundleResource.Agent.Create<BundleResource.Agent>(BundleResource.ManifestType.ui, "uicommon/prefab/hudbar",
                bundleTarget, null, true, 10, 10f);

            // If loading fails nothing is added, so the next Refresh tries again for this ID.
            if (agent == null)
                return;
            //这里是对象的克隆，把包里的prefab实例化，并指定parent
            var obj = UnityEngine.Object.Instantiate(agent.gameObject);
            // Once its prefab has been cloned, the agent is destroyed and only the clone is kept.
            agent.Destroy();
            obj.name = obj.name.Replace("(Clone)", string.Empty);
            obj.transform.SetParent(Root.transform, false);
            //这里是把每个hud的UI数据展示
            var item = new HudItem(obj);
            // Add is reached only for IDs not yet in the dictionary, because Refresh checks
            // TryGetValue first.
            m_hudDict.Add(id, item);

        }
        private void RefreshHud(RenderRole rRole, HudItem item)
        {
            Vector3 position = rRole.Position; //得到的是虚拟坐标
            // Raises the anchor point one unit above the role's position.
            float height = 1f;

            position.y = position.y + height;
            Vector3 target = Camera.main.WorldToScreenPoint(position);// 世界坐标转换屏幕坐标
            AbilitySystemComponent asc = null; //ability system component 技能系统
            if(rRole.LogicBinding != null)
            {
                asc = rRole.LogicBinding.AbilitySystem;//技能系统
            }

            // A negative z means the point is behind the camera, so the bar is hidden for this
            // call instead of being placed.
            if (target.z < 0)
            {
                item.GameObject.SetActive(false);
                return;
            }

            // A dead owner also hides the bar; roles without a logic binding skip this check.
            if(asc != null && asc.IsOwnerDead)
            {
                item.GameObject.SetActive(false);
                return;
            }

            item.GameObject.SetActive(true);

            // The screen point goes back into the canvas camera's world space, and z is replaced
            // with the canvas depth so the bar sits on the canvas plane.
            Vector3 pos = m_worldCamera.ScreenToWorldPoint(target);
            pos.z = m_depth;
            item.GameObject.transform.position = pos;

            SetTitle(rRole, item);//设置名称
            SetHealth(rRole, item);//血量
            SetMana(rRole, item);//蓝量
            SetPower(rRole, item);//权力

            //背包
            bool showPrompt = false;
            bool showBag = false;
            float bagProgress = 0f;
            if(asc != null)
            {
                // The prompt and bag flags can only turn on for the local player's own role; for
                // every other role they stay false.
                var isSelf = rRole.LogicBinding != null && rRole.LogicBinding.Session.HasFlag(PlayerSession.Flag.Self);
                showPrompt = isSelf && (asc.Properties[PropertyKey.Mana].Value < asc.Properties[PropertyKey.LowManaThreshold].Value);
                showBag = isSelf && (asc.States.HasState(StateType.Sneak));
                // Mana divided by max mana, so 30 of 120 gives 0.25.
                bagProgress = (float)(asc.Properties[PropertyKey.Mana].Value / asc.Properties[PropertyKey.MaxMana].Value);
            }
            ShowPrompt(rRole, item, showPrompt);
            ShowBag(rRole, item, showBag, bagProgress);

        }

        /// <summary>
        /// The module lookup is retried on each call until it succeeds, and then it is cached.
        /// </summary>
        public void Refresh(DALRITRO.Sync.Controllers.SyncLogic syncLogic)
        {
            if (m_pmm == null)
                m_pmm = DALRITRO.App.Module.FindModule<PaintManagerModule>();

            //获取实时状态
            syncLogic.RenderObjMgr.Foreach<RenderRole>((RenderRole rRole) => {
                // Bars are keyed by session ID, not by render object, so a role keeps its bar for
                // as long as its session ID stays the same.
                var pid = rRole.LogicBinding.Session.ID;
                HudItem item = null;
                //找这个角色是否存在，不存在创建
                if (m_hudDict.TryGetValue(pid, out item))
                {
                    RefreshHud(rRole, item);
                }
                else
                {
                    // A newly created bar is first positioned on the following Refresh call.
                    CreateHud(pid);
                }
            });
        }

		//设置昵称以及颜色
		void SetTitle(RenderRole rRole, HudItem item)
		{
			if (rRole == null || item?.Txt_title == null)
				return;

	        item.Txt_title.gameObject.SetActive(true);
	        item.Txt_title.text = rRole.LogicBinding.Session.DisplayName;
	        // Green when the role shares the local player's faction, red otherwise.
	        item.Txt_title.color = RenderRole.Self?.LogicBinding.Session.Faction == rRole.LogicBinding.Session.Faction ? Color.green : Color.red;
		}

		//UI血量跟随角色
		void SetHealth(RenderRole rRole, HudItem item)
        {
            if (rRole == null || item?.Bar_hp == null || item?.Txt_hp == null)
                return;

            var show = false;
            //这里是显示血量的数值
            if (ShowDebugInfo)
            {
                var hp = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.Health].Value;
                var maxHp = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.MaxHealth].Value;
                // Fill is current over max, so 45 of 60 gives 0.75 and the text HP:45.0/60.0.
                item.Bar_hp.fillAmount = hp / maxHp;
                item.Txt_hp.text = string.Format("HP:{0:0.0}/{1:0.0}", hp, maxHp);
                show = true;
            }

            // The bar and its text are shown together, and only when the debug values were
            // written.
            item.Bar_hp.gameObject.SetActive(show);
            item.Txt_hp.gameObject.SetActive(show);
        }

        void SetMana(RenderRole rRole, HudItem item)
        {
            if (rRole == null || item?.Bar_mp == null || item?.Txt_mp == null)
                return;

            var show = false;
            //这里是显示蓝量的数值
            if (ShowDebugInfo)
            {
                var mp = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.Mana].Value;
                var maxMp = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.MaxMana].Value;
                item.Bar_mp.fillAmount = mp / maxMp;
                item.Txt_mp.text = string.Format("MP:{0:0.0}/{1:0.0}", mp, maxMp);
                show = true;
            }

            item.Bar_mp.gameObject.SetActive(show);
            item.Txt_mp.gameObject.SetActive(show);
        }
        void SetPower(RenderRole rRole, HudItem item)
        {
            if (rRole == null || item?.Bar_pp == null || item?.Txt_pp == null)
                return;

            var show = false;
            //这里是显示权力的数值
            if (ShowDebugInfo)
            {
                var pp = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.Power].Value;
                var maxPp = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.MaxPower].Value;
                item.Bar_pp.fillAmount = pp / maxPp;
                item.Txt_pp.text = string.Format("PR:{0:0.0}/{1:0.0}", pp, maxPp);
                show = true;
            }

            item.Bar_pp.gameObject.SetActive(show);
            item.Txt_pp.gameObject.SetActive(show);
        }
        void ShowBag(RenderRole rRole, HudItem item, bool isShow, float progress)
        {
            if (rRole == null || item?.Go_bag == null || item?.Bar_progress == null)
                return;
            isShow = false;
            if (isShow)
            {
                if (m_pmm != null)
                    item.Bar_progress.color = m_pmm.GetColorSchema(rRole.LogicBinding.Session.Faction).Paint;

                item.Bar_progress.fillAmount = progress;
            }
            item.Go_bag.SetActive(isShow);
        }
        void ShowPrompt(RenderRole rRole, HudItem item, bool isShow)
        {
            if (rRole == null || item?.Go_prompt == null)
                return;
            isShow = false;
            item.Go_prompt.SetActive(isShow);
        }
        

        /// <summary>
        /// Holds the child components of one HUD bar, found once by fixed child names under the bar
        /// object so that refreshes do not search for them again.
        /// </summary>
        public class HudItem
        {
            public HudItem(GameObject gameObject)
            {
                GameObject = gameObject;
                Txt_title = gameObject.transform.Find("txt_title").GetComponent<Text>();
                Bar_hp = gameObject.transform.Find("bar_hp").GetComponent<Image>();
                Bar_mp = gameObject.transform.Find("bar_mp").GetComponent<Image>();
                Bar_pp = gameObject.transform.Find("bar_pp").GetComponent<Image>();
                Txt_hp = gameObject.transform.Find("txt_hp").GetComponent<Text>();
                Txt_mp = gameObject.transform.Find("txt_mp").GetComponent<Text>();
                Txt_pp = gameObject.transform.Find("txt_pp").GetComponent<Text>();
                Go_prompt = (gameObject.transform.Find("go_prompt") as Transform).gameObject;
                Go_bag = gameObject.transform.Find("go_bag").gameObject;
                Bar_progress = gameObject.transform.Find("go_bag/bar_progress").GetComponent<Image>();
            }

            public GameObject GameObject { get; }
            public Text Txt_title { get; }
            public Image Bar_hp { get; }
            public Image Bar_mp { get; }
            public Image Bar_pp { get; }
            public Text Txt_hp { get; }
            public Text Txt_mp { get; }
            public Text Txt_pp { get; }
            public GameObject Go_prompt { get; }
            public GameObject Go_bag { get; }
            public Image Bar_progress { get; }
        }
    }

}
