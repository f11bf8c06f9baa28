/*
 * Base class for UI views built through Create, which fixes the lifecycle order. First
 * OnInitialize runs, where a subclass can set Root, and Root is then named and parented. Next come
 * the localization of '@'-prefixed Text labels, OnInitializeComponent, OnLoaded and Show. Close
 * runs OnUnloaded, which kills tweens, clears disposables, removes click listeners from buttons
 * registered through ListenButtonClick, destroys Root and marks the view unloaded. After
 * unloading, the Disposables and TweenerKiller getters return null instead of creating new
 * instances. Show and Hide run their hooks only when visibility actually changes.
 */
using System.Collections.Generic;

using UniRx;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;

namespace DALRITRO.View
{
    public class UIView : ICompositeDisposableProvider, ITweenerKillerProvider
    {

        /// <summary>
        /// Protected, so instances come from subclasses; the new() constraint on Create requires
        /// each subclass to have a public parameterless constructor.
        /// </summary>
        protected UIView() { }

        public static VIEW Create<VIEW>(BaseSystem ownerSystem = null) where VIEW : UIView, new()
        {
            VIEW view = new VIEW();
            view.OwnerSystem = ownerSystem;
            // Must come before localize, because localize returns early while Root is still null.
            view.initialize();
            view.localize();
            view.initializeComponent();
            view.load();
            view.Show();
            return view;
        }

        public string AssetPath { get; protected set; }

        public GameObject Root { get; protected set; }

        public BaseSystem OwnerSystem { get; private set; }

        private HashSet<Button> mListenedButtons;

        private bool mIsVisible;

        private bool mIsUnloaded;

        public bool IsUnloaded
        {
            get { return mIsUnloaded; }
        }

        private CompositeDisposable mCompositeDisposable;

        public CompositeDisposable Disposables
        {
            get
            {
                // Created lazily; once mIsUnloaded is set, the field stays null, so callers get
                // null rather than a fresh container.
                if (!mIsUnloaded && mCompositeDisposable == null) { mCompositeDisposable = new CompositeDisposable(); }
                return mCompositeDisposable;
            }
        }

        private TweenerKiller mTweenerKiller;

        public TweenerKiller TweenerKiller
        {
            get
            {
                // Same rule as Disposables: lazily created, and null after unloading.
                if (!mIsUnloaded && mTweenerKiller == null) { mTweenerKiller = new TweenerKiller(); }
                return mTweenerKiller;
            }
        }

        protected virtual void OnInitialize() { }

        protected virtual void OnInitializeComponent() { }

        protected virtual void OnLoaded() { }

        /// <summary>
        /// An override has to call this base method, or Root is not destroyed and IsUnloaded stays
        /// false.
        /// </summary>
        protected virtual void OnUnloaded()
        {
            if (mTweenerKiller != null)
            {
                mTweenerKiller.Kill();
                mTweenerKiller = null;
            }

            if (mCompositeDisposable != null)
            {
                mCompositeDisposable.Clear();
                mCompositeDisposable = null;
            }

            if (mListenedButtons != null)
            {
                foreach (var button in mListenedButtons)
                {
                    // Clears every listener on each tracked button, including any added outside
                    // ListenButtonClick.
                    button.onClick.RemoveAllListeners();
                }
                mListenedButtons = null;
            }

            if (null != Root)
            {
                Root.DestroyImmediate();
                Root = null;
            }

            mIsUnloaded = true;
        }

        protected virtual void OnShow() { }

        protected virtual void OnHide() { }

        /// <summary>
        /// 本地化
        /// </summary>
        private void localize()
        {
            if (null == Root)
            {
                return;
            }

            Root.ChildrenForeach(child =>
            {
                Text text = child.GetComponent<Text>();
                if (null != text)
                {
                    string str = text.text;
                    // Example: a label reading "@title" is replaced by the string for key "title";
                    // empty text, or text without a leading '@', is left as it is.
                    if (!string.IsNullOrEmpty(str) && str[0] == '@')
                    {
                        text.text = DALRITRO.Localization.LocalizationService.Instance.GetStringByKey(str.Substring(1));
                    }
                }
            }, true);
        }

        private void initialize()
        {
            this.OnInitialize();
            if (null != Root)
            {
                // Root is named after the concrete view type, not the base class.
                Root.name = GetType().Name;
                Root.SetParent(Agent.windows.gameObject);
                Root.SetLayer("UI");
            }
        }

        private void initializeComponent()
        {
            OnInitializeComponent();
        }

        public void Show()
        {
            if (mIsVisible == false)
            {
                this.OnShow();
                if (null != Root)
                {
                    this.Root.SetActive(true);
                }
                mIsVisible = true;
            }
        }

        public void Hide()
        {
            if (mIsVisible)
            {
                this.OnHide();
                if (null != Root)
                {
                    this.Root.SetActive(false);
                }
            }

            // Set even when already hidden; OnHide runs only on an actual change from visible.
            mIsVisible = false;
        }

        private void load()
        {
            this.OnLoaded();
        }

        public void Close()
        {
            this.OnUnloaded();
        }

        protected Button ListenButtonClick(GameObject btnGO, UnityAction<Button, object[]> call, params object[] args)
        {
            Button btn = btnGO.GetComponent<Button>();
            if (null != btn)
            {
                // The closure captures btn and args, so every click passes the same argument array
                // given at registration.
                UnityAction eventAction = () => { call(btn, args); };
                btn.onClick.AddListener(eventAction);

                if (mListenedButtons == null)
                {
                    mListenedButtons = new HashSet<Button>();
                }

                mListenedButtons.Add(btn);
            }
            else
            {
                // When no Button is found, a warning is logged and null is returned.
                SCLogger.LogWarning("没有查找到Button,监听点击事件失败.");
            }

            return btn;
        }

        protected void RemoveButtonClick(GameObject btnGO, UnityAction<Button, object[]> call)
        {
            Button btn = btnGO.GetComponent<Button>();
            if (null != btn)
            {
                // Removes every listener on the button, whichever call was passed.
                btn.onClick.RemoveAllListeners();
                if (mListenedButtons != null)
                {
                    mListenedButtons.Remove(btn);
                }
            }
        }
    }
}
