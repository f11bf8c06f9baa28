/*
 * Shows an overlay in the local role's faction colour, with a stronger level the lower that role's
 * health is. OnInitialize clones the prefab and finds eleven overlay images. OnInitializeComponent
 * groups them into three level lists, hides all of them and subscribes OnUpdate to every frame.
 * Each frame, OnUpdate turns the health into a percentage and picks a level. ShowLevel then hides
 * all levels, enables and tints the chosen one, and shows the window; at 99 percent or more the
 * window is hidden instead.
 */
using System.Collections.Generic;
using UnityEngine;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.View;
using UniRx;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.FixNum;
using DALRITRO.AbilitySystem.Properties;
using UnityEngine.UI;
using Assets.Target.App.Game.Modules;

namespace Target.App.Game.Views
{
    public class HurtStateWindow : UIView
    {
        private GameObject _Hurtstate_lv1_middle_up;
        private GameObject _Hurtstate_lv1_left;
        private GameObject _Hurtstate_lv1_right;
        private GameObject _Hurtstate_lv3_middle_up;
        private GameObject _Hurtstate_lv3_middle_down;
        private GameObject _Hurtstate_lv3_left;
        private GameObject _Hurtstate_lv3_right;
        private GameObject _Hurtstate_lv2_middle_up;
        private GameObject _Hurtstate_lv2_middle_down;
        private GameObject _Hurtstate_lv2_right;
        private GameObject _Hurtstate_lv2_left;
        private PaintManagerModule mPaintManagerModule;

        /// <summary>
        /// Level 1 holds three images, while levels 2 and 3 hold four each, matching the Add calls
        /// in OnInitializeComponent.
        /// </summary>
        protected List<GameObject> mHurt_lv1 = new List<GameObject>();
        protected List<GameObject> mHurt_lv2 = new List<GameObject>();
        protected List<GameObject> mHurt_lv3 = new List<GameObject>();

        public HurtStateWindow()
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            AssetPath = "hurtstatewindow/prefab/hurtstatewindow.assetbundle";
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

            _Hurtstate_lv1_middle_up = Root.transform.Find("Hurtstate_lv1_middle_up")?.gameObject;
            _Hurtstate_lv1_left = Root.transform.Find("Hurtstate_lv1_left")?.gameObject;
            _Hurtstate_lv1_right = Root.transform.Find("Hurtstate_lv1_right")?.gameObject;
            _Hurtstate_lv3_middle_up = Root.transform.Find("Hurtstate_lv3_middle_up")?.gameObject;
            _Hurtstate_lv3_middle_down = Root.transform.Find("Hurtstate_lv3_middle_down")?.gameObject;
            _Hurtstate_lv3_left = Root.transform.Find("Hurtstate_lv3_left")?.gameObject;
            _Hurtstate_lv3_right = Root.transform.Find("Hurtstate_lv3_right")?.gameObject;
            _Hurtstate_lv2_middle_up = Root.transform.Find("Hurtstate_lv2_middle_up")?.gameObject;
            _Hurtstate_lv2_middle_down = Root.transform.Find("Hurtstate_lv2_middle_down")?.gameObject;
            _Hurtstate_lv2_right = Root.transform.Find("Hurtstate_lv2_right")?.gameObject;
            _Hurtstate_lv2_left = Root.transform.Find("Hurtstate_lv2_left")?.gameObject;

        }

        /// <summary>
        /// Every image in a level is toggled and tinted together, so the order within each list
        /// does not matter. The per-frame subscription is kept in Disposables together with the
        /// view's other subscriptions.
        /// </summary>
        protected override void OnInitializeComponent()
        {
            mHurt_lv1.Add(_Hurtstate_lv1_middle_up);
            mHurt_lv1.Add(_Hurtstate_lv1_left);
            mHurt_lv1.Add(_Hurtstate_lv1_right);

            mHurt_lv2.Add(_Hurtstate_lv2_middle_up);
            mHurt_lv2.Add(_Hurtstate_lv2_middle_down);
            mHurt_lv2.Add(_Hurtstate_lv2_left);
            mHurt_lv2.Add(_Hurtstate_lv2_right);

            mHurt_lv3.Add(_Hurtstate_lv3_middle_up);
            mHurt_lv3.Add(_Hurtstate_lv3_middle_down);
            mHurt_lv3.Add(_Hurtstate_lv3_left);
            mHurt_lv3.Add(_Hurtstate_lv3_right);

            setAllLevelDisable();

            Disposables.Add(Observable.EveryUpdate().Subscribe(OnUpdate));
        }

        protected void setAllLevelDisable()
        {
            setLevelActive(1, false);
            setLevelActive(2, false);
            setLevelActive(3, false);
        }

        /// <summary>
        /// Any level other than 1, 2 or 3 yields an empty list, so setLevelActive and
        /// changeLevelColor do nothing for it.
        /// </summary>
        protected List<GameObject> getLevelItems(int level)
        {
            List<GameObject> items = new List<GameObject>();
            switch (level)
            {
                case 1:
                    items = mHurt_lv1;
                    break;
                case 2:
                    items = mHurt_lv2;
                    break;
                case 3:
                    items = mHurt_lv3;
                    break;
                default:
                    break;
            }
            return items;
        }

        protected void setLevelActive(int level, bool enable)
        {
            List<GameObject> items = getLevelItems(level);
            foreach (var item in items)
            {
                item.SetActive(enable);
            }
        }

        /// <summary>
        /// Disabling every level first means only one level is ever visible. For example, when
        /// health drops from level 1 to level 2, the level-1 images are hidden.
        /// </summary>
        public void ShowLevel(int level, Color color)
        {
            setAllLevelDisable();
            setLevelActive(level, true);
            changeLevelColor(level, color);
            Show();
        }

        /// <summary>
        /// Each item in the level must carry an Image component, because its colour is set
        /// directly.
        /// </summary>
        protected void changeLevelColor(int level, Color color)
        {
            List<GameObject> items = getLevelItems(level);
            foreach (var item in items)
            {
                Image image = item.GetComponent<Image>();
                image.color = color;
            }
        }

        /// <summary>
        /// The module is looked up once and cached. While the lookup returns null, it is tried
        /// again on each call.
        /// </summary>
        protected PaintManagerModule getPaintMgrModule()
        {
            if (mPaintManagerModule == null)
            {
                mPaintManagerModule = DALRITRO.App.Module.FindModule<PaintManagerModule>();
            }
            return mPaintManagerModule;
        }

        /// <summary>
        /// While there is no local role or paint module, nothing runs, so the overlay keeps
        /// whatever state it had last. Any faction value other than Blue is treated as Red.
        /// </summary>
        protected void OnUpdate(long deltaTime)
        {
            if (LogicRole.Self != null && getPaintMgrModule() != null)
            {
                com.selritor.moba.entitys.Faction faction = LogicRole.Self.Session.Faction == (byte)com.selritor.moba.entitys.Faction.Blue ? com.selritor.moba.entitys.Faction.Blue : com.selritor.moba.entitys.Faction.Red;

                var color = mPaintManagerModule.GetFactionColor((byte)faction);
                // Setting alpha to 0.55 replaces the faction colour's own alpha, so the tinted
                // images are partly transparent.
                color.a = 0.55f;
                Fix hpRate = LogicRole.Self.AbilitySystem.Properties[PropertyKey.Health].Value / LogicRole.Self.AbilitySystem.Properties[PropertyKey.MaxHealth].Value;
                // Multiplying by the ratio 100/1 turns the health fraction into a percentage. For
                // example, Health 25 and MaxHealth 100 give 0.25, then 25, which selects level 3;
                // 50 selects level 2, 90 selects level 1, and 99 or more hides the window.
                float percent = (float)(hpRate * Fix.Ratio(100, 1));
                if (percent < 30)
                {
                    ShowLevel(3, color);
                }
                else if (percent < 80)
                {
                    ShowLevel(2, color);
                }
                else if (percent < 99)
                {
                    ShowLevel(1, color);
                }
                else
                {
                    Hide();
                }
            }
        }
    }
}
