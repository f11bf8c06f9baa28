/*
 * Shows a fading countdown overlay near the end of a battle. A caller reports the remaining
 * seconds through SetRemainTime. It ignores repeated values and passes only 60, 59 and anything of
 * 10 or less on to SetCountdown, which queues them. Each frame OnUpdate takes the next queued
 * value only while no animation is running, so two numbers never overlap. Values of 59 or more
 * show the one-minute image; smaller values show one or two digit sprites. Each animation fades
 * alpha from 1 to 0 over one second and then clears m_isPlaying, which releases the next queued
 * value.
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

namespace Target.App.Game.Views
{
    public class BattleEndCountdownWindow : UIView
    {
        public BattleEndCountdownWindow() : base() { }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The prefab is cloned from the loaded asset. If loading fails, Root stays null and
            // the child lookups below are skipped, so the image fields remain null.
            AssetPath = "battleendcountdownwindow/prefab/battleendcountdownwindow.assetbundle";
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

            // The names must match the prefab's direct children; a missing child leaves its field
            // null through the ?. operator.
            _img_60s = this.Root.transform.Find("img_60s")?.gameObject;
            _img_num_ten = this.Root.transform.Find("img_num_ten")?.gameObject;
            _img_num_one = this.Root.transform.Find("img_num_one")?.gameObject;
            _img_num_only_one = this.Root.transform.Find("img_num_only_one")?.gameObject;

        }

        GameObject _img_60s;
        GameObject _img_num_ten;
        GameObject _img_num_one;
        GameObject _img_num_only_one;

        private const string BUNDLE_NAME = "battleendcountdownwindow/res.assetbundle";

        private Image m_img_60s;
        private Image m_img_num_ten;
        private Image m_img_num_one;
        private Image m_img_num_only_one;

        /// <summary>
        /// Holds the seconds waiting to be shown. It is created in OnInitializeComponent, so
        /// SetCountdown drops any value sent before that runs.
        /// </summary>
        private Queue<int> m_countdownQueue;
        private bool m_isPlaying; // 播放动画中
        private int m_lastSec;   // 上一帧是几秒

        protected override void OnInitializeComponent()
        {
            m_img_60s = _img_60s.GetComponent<Image>();
            m_img_num_ten = _img_num_ten.GetComponent<Image>();
            m_img_num_one = _img_num_one.GetComponent<Image>();
            m_img_num_only_one = _img_num_only_one.GetComponent<Image>();

            m_countdownQueue = new Queue<int>();

            Disposables.Add(Observable.EveryUpdate().Subscribe(OnUpdate));
        }

        /// <summary>
        /// m_lastSec starts at 0, so a first call with 0 is ignored. Feeding 61, 60, 59, 58 … 11,
        /// 10 queues only 60, 59 and 10. Both 60 and 59 play the one-minute image, so it plays
        /// twice in a row, one second each.
        /// </summary>
        public void SetRemainTime(int sec)
        {
            if (m_lastSec != sec)
            {
                m_lastSec = sec;

                if(m_lastSec == 59 || m_lastSec == 60 || m_lastSec <= 10)
                {
                    SetCountdown(m_lastSec);
                }
            }
        }

        /// <summary>
        /// Queues any integer without SetRemainTime's filtering.
        /// </summary>
        public void SetCountdown(int sec)
        {
            if (m_countdownQueue == null)
                return;

            m_countdownQueue.Enqueue(sec);
        }

        protected override void OnShow()
        {
            base.OnShow();

            // 初始化倒计时
            _img_60s.gameObject.SetActive(false);
            _img_num_ten.gameObject.SetActive(false);
            _img_num_one.gameObject.SetActive(false);
            _img_num_only_one.gameObject.SetActive(false);
        }

        /// <summary>
        /// m_isPlaying becomes true inside the loop, so at most one value leaves the queue per
        /// frame. Values that arrive faster than one per second are shown late, in arrival order.
        /// </summary>
        private void OnUpdate(long deltaTime)
        {
            while (m_countdownQueue != null && m_countdownQueue.Count > 0 && !m_isPlaying) 
            {
                var sec = m_countdownQueue.Dequeue();
                m_isPlaying = true;
                if (sec >= 59) 
                {
                    PlayCountdown60s(); // 其实1分钟的倒计时只需要出现一次，但考虑到一进战场可能处于掉线或重连状态故做了可重复播放
                }
                else
                {
                    PlayCountdown(sec);
                }
            }
        }

        /// <summary>
        /// The closure keeps the image's RGB and replaces only alpha. The tween moves the local pro
        /// from 1 to 0 over one second, and every tween update writes it as alpha. Completion hides
        /// the image and clears m_isPlaying.
        /// </summary>
        private void PlayCountdown60s()
        {
            // 定义闭包
            Action<float> action60s = delegate (float per)
            {
                m_img_60s.color = new Color(m_img_60s.color.r, m_img_60s.color.g, m_img_60s.color.b, per);
            };

            _img_60s.gameObject.SetActive(true);
            action60s(1);

            float pro = 1f;
            DOTween.To(() => { return pro; }, x => { pro = x; }, 0f, 1f).OnUpdate(() =>
            {
                action60s(pro);
            }).OnComplete(() =>
            {
                action60s(pro);
                _img_60s.gameObject.SetActive(false);
                m_isPlaying = false;
            })
            .BindTweenerLifeCycleTo(this);
        }

        private void PlayCountdown(int sec)
        {
            // For sec = 7, ten = 0 and one = 7, so only the single-digit image shows sprite "7".
            // For sec = 10, ten = 1 and one = 0, so the pair shows "1" and "0". Sprites are looked
            // up in BUNDLE_NAME by the digit as a string.
            var ten = sec / 10;
            var one = sec % 10;
            var isTwoDigit = ten > 0;

            // All three images get the same alpha, including the inactive ones, so the closure
            // does not depend on which layout is active.
            Action<float> actionTenAndOne = delegate (float per)
            {
                m_img_num_ten.color = new Color(m_img_num_ten.color.r, m_img_num_ten.color.g, m_img_num_ten.color.b, per);
                m_img_num_one.color = new Color(m_img_num_one.color.r, m_img_num_one.color.g, m_img_num_one.color.b, per);
                m_img_num_only_one.color = new Color(m_img_num_only_one.color.r, m_img_num_only_one.color.g, m_img_num_only_one.color.b, per);
            };

            var imageTen = AssetLoader.LoadAsset<Sprite>(ManifestType.ui, BUNDLE_NAME, $"{ten}");
            var imageOne = AssetLoader.LoadAsset<Sprite>(ManifestType.ui, BUNDLE_NAME, $"{one}");

            _img_num_ten.gameObject.SetActive(isTwoDigit);
            _img_num_one.gameObject.SetActive(isTwoDigit);
            _img_num_only_one.gameObject.SetActive(!isTwoDigit);

            if (isTwoDigit)
            {
                m_img_num_ten.sprite = imageTen;
                m_img_num_one.sprite = imageOne;
            }
            else
            {
                m_img_num_only_one.sprite = imageOne;
            }
            
            actionTenAndOne(1);
            float pro = 1f;
            DOTween.To(() => { return pro; }, x => { pro = x; }, 0f, 1f).OnUpdate(() =>
            {
                actionTenAndOne(pro);
            }).OnComplete(() =>
            {
                actionTenAndOne(pro);
                // All digit images are hidden at completion, whichever layout was used.
                _img_num_ten.gameObject.SetActive(false);
                _img_num_one.gameObject.SetActive(false);
                _img_num_only_one.gameObject.SetActive(false);
                m_isPlaying = false;
            })
            .BindTweenerLifeCycleTo(this);
        }

    }
}
