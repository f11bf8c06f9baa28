/*
 * Draws a floating HUD bar above each render role. Refresh walks the SyncLogic's RenderObjMgr and
 * keys bars by session ID. The first time a role is seen, its bar is only created, so it is placed
 * and filled from the next Refresh onward. Each bar is placed by projecting the role's position,
 * raised 1 unit, through Camera.main to the screen, then back through the canvas's world camera at
 * the canvas's z depth. The title shows the display name, coloured by faction relative to
 * RenderRole.Self. The hp, mp and pp rows appear only when ShowDebugInfo is set. OnFinalize
 * destroys every bar and empties the dictionary.
 */
using System;
using System.Collections.Generic;
using Assets.Target.App.Game.Battle.Actors.Component;
using Assets.Target.App.Game.Modules;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.States;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Sync.Data;
using DALRITRO.UnityExtention;
using DALRITRO.Sync.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace selritor.sync.window
{
    public class SyncLogicHudWindow : Window
    {
        /// <summary>
        /// Being false, this keeps the hp, mp and pp rows hidden on every bar.
        /// </summary>
        public static readonly bool ShowDebugInfo = false;

        /// <summary>
        /// m_canvas, m_depth and m_worldCamera are captured once in OnInitialize; m_pmm is looked
        /// up lazily in Refresh.
        /// </summary>
        private Canvas m_canvas;
        private float m_depth;
        private Camera m_worldCamera;
        private PaintManagerModule m_pmm;

        /// <summary>
        /// Keyed by session ID; entries are added in CreateHud and removed only by OnFinalize.
        /// </summary>
        private Dictionary<int, HudItem> m_hudDict = new Dictionary<int, HudItem>();
        
        /// <summary>
        /// Caches the bar's child parts by fixed names when it is built; a missing child makes the
        /// constructor throw, because Find then returns null.
        /// </summary>
        public class HudItem
        {
            public HudItem(GameObject gameObject)
            {
                GameObject = gameObject;
                Txt_title = GameObject.transform.Find("txt_title").GetComponent<Text>();
                Bar_hp = GameObject.transform.Find("bar_hp").GetComponent<Image>();
                Bar_mp = GameObject.transform.Find("bar_mp").GetComponent<Image>();
                Bar_pp = GameObject.transform.Find("bar_pp").GetComponent<Image>();
                Txt_hp = GameObject.transform.Find("txt_hp").GetComponent<Text>();
                Txt_mp = GameObject.transform.Find("txt_mp").GetComponent<Text>();
                Txt_pp = GameObject.transform.Find("txt_pp").GetComponent<Text>();
                Go_prompt = GameObject.transform.Find("go_prompt").gameObject;
                Go_bag = GameObject.transform.Find("go_bag").gameObject;
                Bar_progress = GameObject.transform.Find("go_bag/bar_progress").GetComponent<Image>();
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

        protected override void OnInitialize()
        {
            base.OnInitialize();
            {
                m_canvas = Agent.windows.GetComponent<Canvas>();
                RectTransform rectTransform = m_canvas.GetComponent<RectTransform>();

                // Every bar is placed at this z so that it lies in the canvas plane.
                m_depth = rectTransform.anchoredPosition3D.z;
                m_worldCamera = m_canvas.worldCamera;
            }
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
            {
                foreach (var kv in m_hudDict)
                {
                    UnityEngine.Object.Destroy(kv.Value.GameObject);
                }

                m_hudDict.Clear();
            }
        }

        private void CreateHud(int id)
        {
            string key = string.Format("hud_{0}", id);
            Agent agent = Agent.Create<Agent>(ManifestType.ui, "uicommon/prefab/hudbar", key, null, true, 10, 10f);
            if (agent == null)
            {
                return;
            }

            // The loaded agent is copied and then destroyed, so the copy belongs to this window
            // alone.
            GameObject go = UnityEngine.Object.Instantiate(agent.gameObject);
            agent.Destroy();

            {
                // Strips the suffix Unity adds to instantiated copies.
                go.name = go.name.Replace("(Clone)",string.Empty);
                // Passing false keeps the prefab's local transform values under the window.
                go.transform.SetParent(this.transform, false);
            }

            HudItem item = new HudItem(go);
            // Dictionary.Add throws on a duplicate ID; Refresh calls CreateHud only after
            // TryGetValue has failed.
            m_hudDict.Add(id,item);
        }

        private void RefreshHud(RenderRole rRole, HudItem item)
        {
            Vector3 pos = rRole.Position;
            {
                float offsetY = 1f;
                pos.y += offsetY;
            }
            // The world position goes to the screen through Camera.main and comes back through the
            // canvas camera; the two cameras play different roles.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);

            AbilitySystemComponent logicAbilityComponent = null;
            if (rRole.LogicBinding != null)
            {
                logicAbilityComponent = rRole.LogicBinding.AbilitySystem;
            }

            // A negative z means the point is behind the camera, so the bar is hidden rather than
            // drawn at a mirrored spot.
            if (screenPos.z < 0)
            {
                item.GameObject.SetActive(false);
            }
            else if (logicAbilityComponent != null && logicAbilityComponent.IsOwnerDead)
            {
                item.GameObject.SetActive(false);
            }
            else
            {
                item.GameObject.SetActive(true);
                // The z returned here is replaced by the canvas depth, so only x and y come from
                // the projection.
                Vector3 uiPos = m_worldCamera.ScreenToWorldPoint(screenPos);
                uiPos.z = m_depth;
                item.GameObject.transform.position = uiPos;

                SetTitle(rRole, item);
                SetHealth(rRole, item);
                SetMana(rRole, item);
                SetPower(rRole, item);

                bool isShowPrompt = false;
                bool isShowBag = false;
                float progress = 0;
                if (logicAbilityComponent != null)
                {
                    bool isSelf = rRole.LogicBinding != null && rRole.LogicBinding.Session.HasFlag(PlayerSession.Flag.Self);
                    isShowPrompt = isSelf && logicAbilityComponent.Properties[PropertyKey.Mana].Value < logicAbilityComponent.Properties[PropertyKey.LowManaThreshold].Value;
                    isShowBag = isSelf && logicAbilityComponent.States.HasState(StateType.Sneak);
                    // The fill fraction is mana over max mana, so 30 of 120 gives 0.25.
                    progress =(float)(logicAbilityComponent.Properties[PropertyKey.Mana].Value/logicAbilityComponent.Properties[PropertyKey.MaxMana].Value);
                }

                ShowPrompt(rRole, item,isShowPrompt);
                ShowBag(rRole, item,isShowBag,progress);
            }
        }

        public void Refresh(SyncLogic syncLogic)
        {
            if (m_pmm == null)
            {
                m_pmm = DALRITRO.App.Module.FindModule<PaintManagerModule>();
            }
            Action<RenderRole> action = delegate(RenderRole rRole)
            {
                int id = rRole.LogicBinding.Session.ID;
                // A new ID only gets its bar built here; it is placed and filled on the following
                // Refresh.
                if (m_hudDict.TryGetValue(id, out var item))
                {
                    RefreshHud(rRole, item);
                }
                else
                {
                    CreateHud(id);
                }
            };

            syncLogic.RenderObjMgr.Foreach(action);
        }

        private void SetTitle(RenderRole rRole, HudItem item)
        {
            if (rRole == null || item?.Txt_title == null)
            {
                return;
            }
            item.Txt_title.gameObject.SetActive(true);
            item.Txt_title.text = rRole.LogicBinding.Session.DisplayName;

            {
                //敌友归属
                byte? selfFaction = RenderRole.Self?.LogicBinding.Session.Faction;
                // Widening to int? makes a missing Self compare unequal to any faction byte, so
                // titles turn red when there is no local role.
                int? curFaction = selfFaction;
                item.Txt_title.color = (curFaction == rRole.LogicBinding.Session.Faction) ? Color.green : Color.red;
            }
        }

        private void SetHealth(RenderRole rRole, HudItem item)
        {
            if (rRole == null || item?.Bar_hp == null || item?.Txt_hp == null)
            {
                return;
            }

            bool visible = false;
            {
                if (ShowDebugInfo)
                {
                    float hp = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.Health].Value;
                    float hpMax = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.MaxHealth].Value;
                    // A role with 45 of 60 health fills the bar to 0.75 and shows "HP:45.0/60.0".
                    item.Bar_hp.fillAmount = hp / hpMax;
                    item.Txt_hp.text = string.Format("HP:{0:0.0}/{1:0.0}", hp, hpMax);

                    visible = true;
                }
            }

            // Visibility is set even when the debug block is skipped, so the rows are hidden
            // explicitly rather than left in the prefab's state.
            item.Bar_hp.gameObject.SetActive(visible);
            item.Txt_hp.gameObject.SetActive(visible);
        }

        private void SetMana(RenderRole rRole, HudItem item)
        {
            if (rRole == null || item?.Bar_mp == null || item?.Txt_mp == null)
            {
                return;
            }

            bool visible = false;
            {
                if (ShowDebugInfo)
                {
                    float value = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.Mana].Value;
                    float valueMax = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.MaxMana].Value;
                    // Same ratio and one-decimal format as the health row, using mana over max
                    // mana.
                    item.Bar_mp.fillAmount = value / valueMax;
                    item.Txt_mp.text = string.Format("MP:{0:0.0}/{1:0.0}", value, valueMax);

                    visible = true;
                }
            }

            item.Bar_mp.gameObject.SetActive(visible);
            item.Txt_mp.gameObject.SetActive(visible);
        }
        
        private void SetPower(RenderRole rRole, HudItem item)
        {
            if (rRole == null || item?.Bar_pp == null || item?.Txt_pp == null)
            {
                return;
            }

            bool visible = false;
            {
                if (ShowDebugInfo)
                {
                    float value = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.Power].Value;
                    float valueMax = (float)rRole.LogicBinding.AbilitySystem.Properties[PropertyKey.MaxPower].Value;
                    // Power over max power, shown with the "PR:" label.
                    item.Bar_pp.fillAmount = value / valueMax;
                    item.Txt_pp.text = string.Format("PR:{0:0.0}/{1:0.0}", value, valueMax);

                    visible = true;
                }
            }

            item.Bar_pp.gameObject.SetActive(visible);
            item.Txt_pp.gameObject.SetActive(visible);
        }

        private void ShowBag(RenderRole rRole, HudItem item,bool isShow,float progress)
        {
            if (rRole == null || item?.Go_bag == null || item?.Bar_progress == null)
            {
                return;
            }

            isShow = false;

            if (isShow)
            {
                if (m_pmm != null)
                {
                    item.Bar_progress.color = m_pmm.GetColorSchema(rRole.LogicBinding.Session.Faction).Paint;
                }
                item.Bar_progress.fillAmount = progress;
            }

            item.Go_bag.SetActive(isShow);
        }

        private void ShowPrompt(RenderRole rRole, HudItem item,bool isShow)
        {
            if (rRole == null ||  item?.Go_prompt == null)
            {
                return;
            }

            isShow = false;

            item.Go_prompt.SetActive(isShow);
        }
    }
}
