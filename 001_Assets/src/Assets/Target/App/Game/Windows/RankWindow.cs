/*
 * Fills a two-tab ranking window: a horizontal strip of title tiles, a vertical list of ranked
 * players, and the player's own rank and points. Initialization measures one temporary tile of
 * each kind to get a per-item pitch, which later sizes each scroll content so every created item
 * fits. On every show the rank module is asked to refresh the title list and request rankings. The
 * public methods RefreshDanItemList, AddRankItem and SetSelfRank build the items, which are kept
 * in two lists and destroyed on finalize. Closing works by unregistering the rank module.
 */
using System.Collections.Generic;
using DALRITRO.Basic.BundleResource;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Assets.Target.App.Game.Modules;

namespace Assets.Target.App.Game.Windows
{
    public class RankWindow : Window
    {
        /// <summary>
        /// Scroll list roots handed to the toggles, so each toggle can show or hide its own list.
        /// </summary>
        private GameObject m_danList;
        private GameObject m_danContent;
        private GameObject m_rankList;
        private GameObject m_rankContent;
        /// <summary>
        /// Every created title and rank item is kept here so OnFinalize can destroy them.
        /// </summary>
        private List<Agent> m_dans = new List<Agent>();
        private List<Agent> m_ranks = new List<Agent>();
        /// <summary>
        /// Pitch of one title tile: its width plus the grid's horizontal spacing. It is multiplied
        /// by the item count to size the content.
        /// </summary>
        private float m_danWidth;
        /// <summary>
        /// Pitch of one rank row: its height plus the grid's vertical spacing.
        /// </summary>
        private float m_rankHeight;
        private RankModule m_mdlRank;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            m_mdlRank = m_module as RankModule;
            m_danList = GetGameObject("client/table/dan/list");
            m_danContent = GetGameObject("client/table/dan/list/Viewport/Content");
            m_rankList = GetGameObject("client/table/rank/list");
            m_rankContent = GetGameObject("client/table/rank/list/Viewport/Content");

            // A throwaway tile is created only to read its rect size and is destroyed right after.
            // Example: a 120-wide tile with spacing 10 gives a pitch of 130.
            var agent = Agent.Create<Agent>(ManifestType.ui, "uicommon/prefab/dan_item.assetbundle", "dan_temp", m_danContent, false, 5, 10f);
            RectTransform rectTransform = agent.GetComponent<RectTransform>();
            GridLayoutGroup group = m_danContent.GetComponent<GridLayoutGroup>();
            m_danWidth = rectTransform.rect.width + group.spacing.x;
            agent.Destroy();
            agent = Agent.Create<Agent>(ManifestType.ui, "uicommon/prefab/rank_item.assetbundle", "rank_temp", m_rankContent, false, 5, 10f);
            rectTransform = agent.GetComponent<RectTransform>();
            group = m_rankContent.GetComponent<GridLayoutGroup>();
            m_rankHeight = rectTransform.rect.height + group.spacing.y;
            agent.Destroy();

            // The list object is passed as the extra argument and comes back as args[0] in the
            // handler, which activates or deactivates it.
            this.AttachToggle("client/table/dan", OnSelectDan, m_danList);
            this.AttachToggle("client/table/rank", OnSelectRank, m_rankList);
            this.AttachButton("client/close", OnClose);
        }

        protected override void OnShow()
        {
            // Data is requested on every show, not only on the first open.
            m_mdlRank.RefreshDanList();
            m_mdlRank.RequestRank();
            base.OnShow();
        }

        protected override void OnHide()
        {
            base.OnHide();
        }

        protected override void OnFinalize()
        {
            // Destroys every item built by the fill methods and empties both lists before the base
            // teardown.
            foreach (var agent in m_ranks)
            {
                agent.Destroy();
            }
            m_ranks.Clear();

            foreach (var agent in m_dans)
            {
                agent.Destroy();
            }
            m_dans.Clear();
            base.OnFinalize();
        }
        
        private void OnSelectDan(Toggle toggle, bool enable, params object[] args)
        {
            GameObject content = args[0] as GameObject;
            content.SetActive(enable);
            // The rule text is shown on every change of the dan toggle, whether it turns on or
            // off. The rank toggle hides it the same way.
            this.ShowNode("client/table/dan/RuleText");
        }

        private void OnSelectRank(Toggle toggle, bool enable, params object[] args)
        {
            GameObject content = args[0] as GameObject;
            content.SetActive(enable);
            this.HideNode("client/table/dan/RuleText");
        }

        private void OnClose(Button button, params object[] args)
        {
            // The window is closed by unregistering its module rather than by hiding itself.
            DALRITRO.App.Module.UnRegisterModule<RankModule>();
        }

        public void RefreshDanItemList(List<UT_Data.DTitle> danList)
        {
            int size = danList.Count;
            // The player's current title. Each tile is compared to it for locking and
            // highlighting.
            var self = DALRITRO.Network.Http.HttpClient.singleton.Session.title;
            for (int i = 0; i < size; i++)
            {
                UT_Data.DTitle item = danList[i];
                // Null entries are skipped, but size still counts them when the content width is
                // set below.
                if (item == null) continue;
                Agent agent = Agent.Create<Agent>(ManifestType.ui, "uicommon/prefab/dan_item.assetbundle", item.nameid, m_danContent, false, 5, 10f);
                SetText(agent.gameObject, "score", string.Format("{0}+", item.score));
                SetImage(agent.gameObject, "item", "rankwindow/res.assetbundle", item.item);
                // A tile is unlocked when its id is at or below the player's title id, or when it
                // has no lock icon. Example: with the player at id 3, tiles 1 to 3 show no lock,
                // and tiles 4 and up show one if an icon is set.
                if (item.id <= self.id || string.IsNullOrEmpty(item.icon))
                {
                    agent.HideNode("locker");
                }
                else
                {
                    agent.ShowNode("locker");
                    SetImage(agent.gameObject, "locker", "rankwindow/res.assetbundle", item.locker, false);
                    SetImage(agent.gameObject, "locker/icon", "rankwindow/res.assetbundle", item.icon);
                }
                Image image = agent.GetComponent<Image>();
                // The player's own tile gets the second color. The != test uses reference equality
                // unless DTitle overloads the operator.
                image.color = item != self ? new Color(0.773f, 0.055f, 0.349f) : new Color(0.882f, 0.725f, 0.078f);
                m_dans.Add(agent);
            }
            RectTransform rectTransform = m_danContent.GetComponent<RectTransform>();
            // Content width is pitch times entries, so 8 titles at 130 give 1040 and the strip
            // scrolls over all tiles.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_danWidth * size);
        }

        public void AddRankItem(int rank, UT_Data.DTitle title, string country, string nickname, long points, bool owner, bool over = false)
        {
            // Items that arrive before the window is created are dropped.
            if (isCreated == false) return;
            Agent agent = Agent.Create<Agent>(ManifestType.ui, "uicommon/prefab/rank_item.assetbundle", nickname, m_rankContent, false, 5, 10f);
            SetText(agent.gameObject, "rank", rank.ToString());
            SetText(agent.gameObject, "Name", nickname);
            SetText(agent.gameObject, "Number", points.ToString());
            SetText(agent.gameObject, "country", country);
            // The country text is filled, but its node is hidden.
            agent.HideNode("country");
            if (title != null)
            {
                SetImage(agent.gameObject, "Image", "rankwindow/res.assetbundle", title.item, false);
            }
            // A null node path sets the image on the row's root, which picks one background for
            // the player's own row and another for everyone else.
            if (owner) SetImage(agent.gameObject, null, "rankwindow/res.assetbundle", "integral_own.png", false);
            else SetImage(agent.gameObject, null, "rankwindow/res.assetbundle", "integral_other.png", false);

            Text text = agent.GetComponent<Text>("rank");
            // Ranks 1 to 3 get a text color separate from all lower ranks.
            text.color = rank <= 3 ? new Color(1.0f, 0.898f, 0.322f) : new Color(0.345f, 0f, 0.141f);
            m_ranks.Add(agent);
            // Only the call flagged as last resizes the content, to pitch times all rows so far:
            // 50 rows at 80 give 4000. If no call passes over, the content keeps its old height.
            if (over)
            {
                RectTransform rectTransform = m_rankContent.GetComponent<RectTransform>();
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_rankHeight * m_ranks.Count);
            }
        }

        public void SetSelfRank(long rank, long points, UT_Data.DTitle title)
        {
            // Any negative rank is shown as the fixed text 200+.
            SetText("client/rank/Value", rank >= 0 ? rank.ToString() : "200+");
            SetText("client/record/Value", points.ToString());
            if (title != null)
            {
                SetImage("client/record/Image", "rankwindow/res.assetbundle", title.item, false);
            }
        }
    }
}
