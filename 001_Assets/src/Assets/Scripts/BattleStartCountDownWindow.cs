/*
 * Full-screen countdown shown before a battle starts. CountdownStart shows the window and stores
 * the seconds and a callback. OnUpdate, subscribed per frame in OnInitializeComponent, subtracts
 * Time.deltaTime and refreshes the number. Once the count reaches -0.5 it invokes the callback
 * once and hides the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DALRITRO.UnityExtention;
namespace Target.App.Game.Views
{
    public class BattleStartCountDownWindow : DALRITRO.View.UIView
    {
        [OpenComponent("img_mask")]
        private GameObject _img_mask;
        [OpenComponent("img_background")]
        private GameObject _img_background;
        [OpenComponent("img_countdown_desc")]
        private GameObject _img_countdown_desc;
        [OpenComponent("text_countdown")]
        private GameObject _text_countdown;
        private Text mTextCountdown;

        private float mCountdownSec;
        /// <summary>
        /// Also acts as the running flag: OnUpdate ticks only while it is non-null, so a null
        /// callback never counts down.
        /// </summary>
        public Action mCountdownCallback;

        public BattleStartCountDownWindow()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            //! 根节点路径
            AssetPath = "battlestartcountdownwindow/prefab/battlestartcountdownwindow.assetbundle";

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

                
                _img_mask = Root.transform.Find( "img_mask" )?.gameObject;
                _img_background = Root.transform.Find( "img_background" )?.gameObject;
                _img_countdown_desc = Root.transform.Find( "img_countdown_desc" )?.gameObject;
                _text_countdown = Root.transform.Find( "text_countdown" )?.gameObject;
        }


        protected override void OnInitializeComponent()
        {
            mTextCountdown = _text_countdown.GetComponent<Text>();
            this.Disposables.Add(UniRx.Observable.EveryUpdate().Subscribe(OnUpdate));


        }
        /// <summary>
        /// The long argument is not used; elapsed time comes from Time.deltaTime.
        /// </summary>
        protected void OnUpdate(long deltaTime)
        {
            if(mCountdownCallback!=null)
            {
                if (mCountdownSec <= -0.5f)
                {
                    mCountdownCallback();
                    // Cleared before Hide so the callback fires only once.
                    mCountdownCallback = null;
                    Hide();
                }
                else
                {
                    mCountdownSec -= Time.deltaTime;
                    SetCountdownSecond(mCountdownSec);
                }
            }
            
        }
        public void CountdownStart(float sec, Action countdownCallback)
        {
            Show();
            mCountdownCallback = countdownCallback;
            // Offset by half a second. For example, sec 3 gives 3.5, which shows 4 for half a
            // second, then 3, 2 and 1 for a second each, then 0 for half a second until -0.5, four
            // seconds in all. Fractions are dropped, so 3.9 behaves like 3.
            mCountdownSec = Mathf.Floor(sec)+0.5f;
        }

        public void SetCountdownSecond(float sec)
        {
            // Rounds up, so 2.3 shows "3".
            mTextCountdown.text = $"{Mathf.CeilToInt(sec)}";
        }
        
    }
}
