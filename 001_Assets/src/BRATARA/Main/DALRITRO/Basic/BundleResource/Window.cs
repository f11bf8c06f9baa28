/*
 * Builds UI windows from prefabs in asset bundles and ties their buttons, toggles, text fields and
 * images to callbacks and data. A window is made by Create<T> and LoadWindow, which pick a cached
 * or bundled prefab, fall back to a shared common prefab, parent it and register the window as a
 * child of windows. The sealed lifecycle hooks call OnInitialize on create and OnFinalize on
 * destroy; OnFinalize removes every listener this class added and releases the disposables and
 * tweeners. Two dictionary pairs track the wrapper listener and the caller's callback for each
 * Button and Toggle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DALRITRO.UnityExtention;
using DALRITRO.Network.Http;
using DALRITRO.Basic.Logging;
using DALRITRO.App;
using UniRx;

namespace DALRITRO.Basic.BundleResource
{
    public class Window : Agent,ICompositeDisposableProvider,ITweenerKillerProvider
    {
        /// <summary>
        /// The instance is constructed without a GameObject; LoadWindow then attaches one, so the
        /// returned window is already parented and registered.
        /// </summary>
        public static T Create<T>(string windowName, bool hasAsset, GameObject goParent)
            where T : Window, new()
        {
            T result = new T();

            result.LoadWindow(windowName, hasAsset, goParent);

            return result;
        }

        /// <summary>
        /// Write-only: subclasses read the stored module through m_module.
        /// </summary>
        public DALRITRO.App.Module module
        {
            set
            {
                m_module = value;
            }
        }

        protected DALRITRO.App.Module m_module;

        public CompositeDisposable Disposables { get; private set; }
        public TweenerKiller TweenerKiller { get; private set; }


        /// <summary>
        /// Sealed so subclasses hook in through OnInitialize; without a GameObject the initialize
        /// step is skipped and an error is logged, so Disposables and TweenerKiller stay null.
        /// </summary>
        protected sealed override void OnCreate()
        {
            base.OnCreate();

            if (this.gameObject != null)
            {
                OnInitialize();
            }
            else
            {
                SCLogger.LogError("该窗体脚本尚未关联游戏对象");
            }
        }

        /// <summary>
        /// base.OnDestroy runs before OnFinalize, so listener removal and cleanup come after the
        /// base teardown.
        /// </summary>
        protected sealed override void OnDestroy()
        {

            base.OnDestroy();

            if (this.gameObject != null)
            {
                OnFinalize();
            }
            else
            {
                SCLogger.LogError("该窗体脚本尚未关联游戏对象");
            }
        }

        /// <summary>
        /// Subclasses that override this must call the base version, or Disposables and
        /// TweenerKiller stay null.
        /// </summary>
        protected virtual void OnInitialize()
        {
            Disposables = new CompositeDisposable();

            TweenerKiller = new TweenerKiller();
        }

        /// <summary>
        /// The null checks let this run safely when initialization never happened, and nulling the
        /// fields makes a second call a no-op.
        /// </summary>
        protected virtual void OnFinalize()
        {
            DetachButtons();

            DetachToggles();

            if (Disposables != null)
            {
                Disposables.Clear();
                Disposables = null;
            }

            if (TweenerKiller != null)
            {
                TweenerKiller.Kill();
                TweenerKiller = null;
            }
        }


        private void OnExchangeData(int id, object data)
        {
        }

        /// <summary>
        /// Empty override, so windows do no per-frame work unless a subclass overrides it.
        /// </summary>
        protected override void OnUpdate(float deltaTime)
        {
        }

        public virtual void LoadWindow(string windowName, bool hasAsset, GameObject goParent)
        {
            // For windowName "Shop" this gives "shop/prefab/shop" followed by the bundle suffix;
            // the name is lowercased for both the folder and the file.
            string bundleName = string.Format("{0}/prefab/{0}{1}", windowName.ToLower(), UnityExtensionSpec.BUNDLESUFFIX);

            GameObject asset = TCache.Utilize(bundleName);
            // A cached prefab skips all bundle loading, and bCache is passed on to Create so it
            // knows where the asset came from.
            bool bCache = (asset != null);

            if (m_supportCache)
            {
                this.m_bundleName = bundleName;
            }

            // If hasAsset is false, or the window's own bundle fails to load, the generic
            // "uicommon/prefab/window" prefab is used instead.
            if (!bCache)
            {
                if (hasAsset)
                {
                    asset = this.LoadAsset<GameObject>(ManifestType.ui, bundleName);
                    if (asset == null)
                    {
                        asset = this.LoadAsset<GameObject>(ManifestType.ui, "uicommon/prefab/window");
                    }
                }
                else
                {
                    asset = this.LoadAsset<GameObject>(ManifestType.ui, "uicommon/prefab/window");
                }
            }
            this.Create(goParent, asset, windowName, true, false, bCache);

            SetLayer("UI");

            windows.AddChild(this, true);
        }


        // 比较重要的函数！
        public bool AttachButton(GameObject root, string goPath, System.Action<Button, object[]> call, params object[] args)
        {
            // Returns false without attaching anything when no Button is found under root at
            // goPath.
            Button button = this.GetComponent<Button>(root, goPath);

            if (button != null)
            {
                // 一个按钮只挂一个回调,再次挂接时替换先前的
                DetachButton(root, goPath, call);

                // Because DetachButton has just removed any entry for this button, the lookup
                // below always misses. A fresh wrapper is therefore built that captures the new
                // call and args.
                UnityEngine.Events.UnityAction listener;

                if (!m_buttonListeners.TryGetValue(button, out listener))
                {
                    listener = new UnityEngine.Events.UnityAction(
                        delegate()
                        {
                            if (call != null)
                            {
                                call(button, args);
                            }
                        }
                    );

                    m_buttonListeners.Add(button, listener);
                }

                // The exact wrapper instance is kept in m_buttonListeners, because RemoveListener
                // only removes a delegate equal to the one that was added.
                button.onClick.AddListener(listener);

                m_buttonEvents.Add(button, call);

                return true;
            }

            return false;
        }

        public bool AttachButton(string goPath, System.Action<Button, object[]> call, params object[] args)
        {
            return AttachButton(this.gameObject, goPath, call, args);
        }

        /// <summary>
        /// Entries are keyed by the Button component alone, so whatever callback is attached there
        /// is removed.
        /// </summary>
        public void DetachButton(GameObject root, string goPath, System.Action<Button, object[]> call)
        {
            Button button = this.GetComponent<Button>(root, goPath);

            UnityEngine.Events.UnityAction listener;

            if( (button != null) && m_buttonListeners.TryGetValue(button, out listener) )
            {
                button.onClick.RemoveListener(listener);

                m_buttonEvents.Remove(button);

                m_buttonListeners.Remove(button);
            }
        }

        public void DetachButton(string goPath, System.Action<Button, object[]> call)
        {
            DetachButton(this.gameObject, goPath, call);
        }

        public void DetachButtons()
        {
            // Listeners are removed first, and then both dictionaries are cleared, because the
            // loop cannot modify m_buttonEvents while enumerating it.
            foreach (var item in m_buttonEvents)
            {
                UnityEngine.Events.UnityAction listener;

                if (m_buttonListeners.TryGetValue(item.Key, out listener))
                {
                    item.Key.onClick.RemoveListener(listener);
                }
            }

            m_buttonEvents.Clear();

            m_buttonListeners.Clear();
        }



        /// <summary>
        /// Works like AttachButton. The wrapper forwards the toggle's new on/off value to call
        /// along with the toggle and the captured args.
        /// </summary>
        public bool AttachToggle(GameObject root, string goPath, System.Action<Toggle, bool, object[]> call, params object[] args)
        {
            Toggle toggle = this.GetComponent<Toggle>(root, goPath);

            if (toggle != null)
            {
                DetachToggle(root, goPath, call);

                UnityEngine.Events.UnityAction<bool> listener;

                // As with buttons, the prior DetachToggle means this lookup always misses and a
                // new wrapper is created.
                if (!m_toggleListeners.TryGetValue(toggle, out listener))
                {
                    listener = new UnityEngine.Events.UnityAction<bool>(
                        delegate(bool value)
                        {
                            if (call != null)
                            {
                                call(toggle, value, args);
                            }
                        }
                    );

                    m_toggleListeners.Add(toggle, listener);
                }

                toggle.onValueChanged.AddListener(listener);

                m_toggleEvents.Add(toggle, call);

                return true;
            }

            return false;
        }

        public bool AttachToggle(string goPath, System.Action<Toggle, bool, object[]> call, params object[] args)
        {
            return AttachToggle(this.gameObject, goPath,call, args);
        }

        public void DetachToggle(GameObject root, string goPath, System.Action<Toggle, bool, object[]> call)
        {
            Toggle toggle = this.GetComponent<Toggle>(root, goPath);

            UnityEngine.Events.UnityAction<bool>  listener;

            // Only toggles attached through AttachToggle have a stored wrapper, so listeners added
            // elsewhere on the same toggle are left alone.
            if ((toggle != null) && m_toggleListeners.TryGetValue(toggle, out listener))
            {
                toggle.onValueChanged.RemoveListener(listener);

                m_toggleEvents.Remove(toggle);

                m_toggleListeners.Remove(toggle);
            }
        }

        public void DetachToggle(string goPath, System.Action<Toggle, bool, object[]> call)
        {
            DetachToggle(this.gameObject, goPath, call);
        }

        /// <summary>
        /// Called from OnFinalize, so every toggle attached by this window is unhooked when it is
        /// destroyed.
        /// </summary>
        public void DetachToggles()
        {
            foreach (var item in m_toggleEvents)
            {
                UnityEngine.Events.UnityAction<bool> listener;

                if ( m_toggleListeners.TryGetValue(item.Key, out listener) )
                {
                    item.Key.onValueChanged.RemoveListener(listener);
                }
            }

            m_toggleEvents.Clear();

            m_toggleListeners.Clear();
        }


        public void SetText(GameObject goRoot, string goPath, string strText)
        {
            // The component is looked up by type name and cast with as, so a missing object or a
            // different component type makes the call do nothing.
            Text text = GetComponent(goRoot, goPath, "Text") as Text;

            if (text != null)
            {
                text.text = strText;
            }
        }

        public void SetText(string goPath, string strText)
        {
            SetText(this.gameObject, goPath, strText);
        }

        public string GetText(GameObject goRoot, string goPath)
        {
            Text text = GetComponent(goRoot, goPath, "Text") as Text;

            // Null means the Text was not found, which lets callers tell it apart from an empty
            // string.
            return (text != null) ? text.text : null;
        }

        public string GetText(string goPath)
        {
            return GetText(this.gameObject, goPath);
        }

        public void SetInputField(GameObject goRoot, string goPath, string strText)
        {
            InputField input = GetComponent(goRoot, goPath, "InputField") as InputField;

            if (input != null)
            {
                input.text = strText;
            }
        }

        public void SetInputField(string goPath, string strText)
        {
            SetInputField(this.gameObject, goPath, strText);
        }

        public string GetInputField(GameObject goRoot, string goPath)
        {
            InputField input = GetComponent(goRoot, goPath, "InputField") as InputField;

            // As with GetText, null signals a missing InputField rather than empty input.
            return (input != null) ? input.text : null;
        }

        public string GetInputField(string goPath)
        {
            return GetInputField(this.gameObject, goPath);
        }


        public void SetImage(GameObject goRoot, string goPath, string bundleName, string assetName, bool nativeSize = false)
        {
            Image image = GetComponent(goRoot, goPath, "Image") as Image;

            if (image != null)
            {
                // The sprite is loaded from the UI manifest by bundle and asset name each time the
                // image is set.
                Sprite sp = AssetLoader.LoadAsset<Sprite>(ManifestType.ui, bundleName, assetName);

                // On success the image is re-enabled, in case an earlier failed load had hidden
                // it. On failure it is disabled rather than left showing the old sprite.
                if (sp != null)
                {
                    image.enabled = true;

                    image.sprite = sp;

                    if (nativeSize)
                    {
                        // SetNativeSize resizes the image's RectTransform to the sprite's own
                        // pixel dimensions.
                        image.SetNativeSize();
                    }
                }
                else
                {
                    image.enabled = false;
                }
            }
        }

        public void SetImage(string goPath, string bundleName, string assetName, bool nativeSize = false)
        {
            SetImage(this.gameObject, goPath, bundleName, assetName, nativeSize);
        }


        /// <summary>
        /// Holds the wrapper delegates actually registered on onClick, so they can be removed
        /// later.
        /// </summary>
        private Dictionary<Button, UnityEngine.Events.UnityAction> m_buttonListeners = new Dictionary<Button, UnityEngine.Events.UnityAction>();
        /// <summary>
        /// Holds the caller's callbacks. Its keys are what DetachButtons walks to find the buttons
        /// to unhook.
        /// </summary>
        private Dictionary<Button, System.Action<Button, object[]>> m_buttonEvents = new Dictionary<Button, System.Action<Button, object[]>>();

        /// <summary>
        /// Toggle counterpart of m_buttonListeners, holding the bool-taking wrappers registered on
        /// onValueChanged.
        /// </summary>
        private Dictionary<Toggle, UnityEngine.Events.UnityAction<bool>> m_toggleListeners = new Dictionary<Toggle, UnityEngine.Events.UnityAction<bool>>();
        /// <summary>
        /// Toggle counterpart of m_buttonEvents, whose keys drive DetachToggles.
        /// </summary>
        private Dictionary<Toggle, System.Action<Toggle, bool, object[]>> m_toggleEvents = new Dictionary<Toggle, System.Action<Toggle, bool, object[]>>();
    }
}
