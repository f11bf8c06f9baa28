/*
 * Death overlay for the local role. A per-frame subscription polls the role: when it is dead and
 * the overlay is not already running, it shows the killer's name and a 5-second timer, and once
 * the timer ends it hides again. Joysticks are closed while the overlay is shown and reopened when
 * it hides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using selritor.sync.controllers.game.actors.role;
using UniRx;
using Assets.Target.Common.Controllers.Joystick;
using DALRITRO.UnityExtention;

namespace Target.App.Game.Views
{
    public class DeathViewWindow : DALRITRO.View.UIView
    {
        public DeathViewWindow()
        {
        }
        [OpenComponent("RebornTimmer")]
        private GameObject _RebornTimmer;
        [OpenComponent("Killer")]
        private GameObject _Killer;
        /// <summary>
        /// 0 is the reborn timer's text, 1 the killer's text.
        /// </summary>
        private GameObject[] _arr_Text = new GameObject[2];
        protected Text mRebornTimmer;
        protected Text mKiller;



        /// <summary>
        /// True from showDeathView until the timer runs out. It keeps OnUpdate from restarting the
        /// overlay every frame while the role stays dead.
        /// </summary>
        public bool IsEnabled
        {
            get;
            protected set;
        }
        /// <summary>
        /// Real-time seconds taken from Time.realtimeSinceStartup, so the timer ignores
        /// Time.timeScale.
        /// </summary>
        protected float mStartTime;
        protected float mEndTime;
        protected override void OnInitialize()
        {
            base.OnInitialize();

            //! 根节点路径
            AssetPath = "deathviewwindow/prefab/deathviewwindow.assetbundle";

            //! 资源名
            string name = AssetPath.GetAssetNameFromBundleName();

            //! 绑定资源
            var prefab = DALRITRO.Basic.BundleResource.AssetLoader.LoadAsset<GameObject>(DALRITRO.Basic.BundleResource.ManifestType.ui, AssetPath, name);

            //! 克隆对象
            if (null != prefab)
            {
                Root = prefab.Clone();   
            }


            if (null == Root)
            {
                //! 场景对象
                return;
            }

                
                _RebornTimmer = Root.transform.Find( "RebornTimmer" )?.gameObject;
                _arr_Text[0] = Root.transform.Find( "RebornTimmer/Text" )?.gameObject;
                _arr_Text[1] = Root.transform.Find( "Killer/Text" )?.gameObject;
                _Killer = Root.transform.Find( "Killer" )?.gameObject;
        }


        protected override void OnInitializeComponent()
        {
            base.OnInitializeComponent();
            mRebornTimmer = _RebornTimmer.GetComponentByPath<Text>("Text");
            mKiller = _Killer.GetComponentByPath<Text>("Text");
            this.Disposables.Add(UniRx.Observable.EveryUpdate().Subscribe(OnUpdate));
        }

        protected override void OnShow()
        {
            base.OnShow();
            global::Assets.Target.Common.Controllers.Joystick.Joystick.CloseAll();
        }

        protected override void OnHide()
        {
            base.OnHide();
            global::Assets.Target.Common.Controllers.Joystick.Joystick.OpenAll();
        }

        /// <summary>
        /// Rounds up, so 4.2 seconds left shows "5". The text reads "0" only through the explicit
        /// call made when time runs out.
        /// </summary>
        public void setTimmerText(float lastSec)
        {
            // Guards the case where OnInitializeComponent did not find the text component.
            if (null != mRebornTimmer)
            {
                mRebornTimmer.text = $"{(int)Math.Ceiling(lastSec)}";
            }
        }

        public void setKillerText(string killerName)
        {
            if (null != mKiller)
            {
                // An empty name still shows the label, as "Killed by:".
                mKiller.text = $"Killed by:{killerName}";
                mKiller.gameObject.SetActive(true);
            }
        }

        protected void OnUpdate(long deltaTime)
        {
            // Death is detected by polling each frame. The killer name stays empty when there is
            // no last hitter ability.
            if (LogicRole.Self != null && !IsEnabled && LogicRole.Self.AbilitySystem.IsOwnerDead)
            {
                string killerName = string.Empty;
                if (LogicRole.Self.AbilitySystem.LastHitterAbility != null)
                {
                    killerName = LogicRole.Self.AbilitySystem.LastHitterAbility.Caster.Session.DisplayName;
                }
                // The duration is fixed at 5 seconds. If the role is still dead after it ends, the
                // next frame starts the overlay again.
                showDeathView(5.0f, killerName);
            }
            if (!IsEnabled)
            {
                return;
            }
            float now = Time.realtimeSinceStartup;
            if (now <= mEndTime)
            {
                setTimmerText(mEndTime - now);
            }
            else
            {
                setTimmerText(0.0f);
                Hide();
                // Cleared after Hide so the next death can show the overlay again.
                IsEnabled = false;
            }


        }

        private void showDeathView(float duration, string killer)
        {
            IsEnabled = true;

            mStartTime = Time.realtimeSinceStartup;
            mEndTime = mStartTime + duration;

            setKillerText(killer);
            setTimmerText(duration);
            Show();
        }
    }
}
