/*
 * Keeps one instance per Module subclass in a static list, and gives each module an optional
 * window built from the WindowAttribute on its class. RegisterModule creates and registers a
 * module, builds its window and calls OnLoad once, then shows or hides it on every call. Update
 * drives all registered modules each frame. UnRegisterModule and Clean take modules out, run
 * OnUnload and tear down their windows. The window is held as object and is either a
 * BundleResource Window or a UIView, so Show, Hide and Unload branch on its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;
using DALRITRO.View;

namespace DALRITRO.App
{
    /// <summary>
    /// 模块窗体: 注册模块时按此创建窗体
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class WindowAttribute : Attribute
    {
        public Type WindowType { get; private set; }

        /// <summary>
        /// 窗体是否有自己的资源包, 否则使用通用窗体
        /// </summary>
        public bool HasAsset { get; private set; }

        public WindowAttribute(Type windowType, bool hasAsset)
        {
            WindowType = windowType;
            HasAsset = hasAsset;
        }
    }

    /// <summary>
    /// 模块: 每种模块一个实例, 持有一个窗体
    /// </summary>
    public abstract class Module
    {
        #region Static Members

        static readonly List<Module> s_modules = new List<Module>();

        /// <summary>
        /// Repeat calls for a type that is already registered return the same instance and only
        /// apply the show flag. OnLoad runs after the window has been built, so an override of
        /// OnLoad can already reach m_window.
        /// </summary>
        public static T RegisterModule<T>(bool show = false) where T : Module, new()
        {
            T module = FindModule<T>();
            if (module == null)
            {
                module = new T();
                s_modules.Add(module);

                // The lookup is inherited, so a subclass without its own attribute uses the
                // nearest base class's one. With no attribute at all, m_window stays null, and
                // Show and Hide then do nothing.
                WindowAttribute attr = typeof(T).GetCustomAttribute<WindowAttribute>(true);
                if (attr != null)
                {
                    module.m_window = CreateWindow(attr, module);
                }

                CriticalEvent.Trace(CriticalEventType.Module, "RegisterModule:" + typeof(T).Name);
                module.OnLoad();
            }

            if (show)
            {
                module.Show();
            }
            else
            {
                module.Hide();
            }
            return module;
        }

        /// <summary>
        /// Does nothing when no module of exactly type T is registered.
        /// </summary>
        public static void UnRegisterModule<T>() where T : Module
        {
            T module = FindModule<T>();
            if (module != null)
            {
                module.Unload();
            }
        }

        /// <summary>
        /// 创建模块窗体: BundleResource.Window 按窗体名载入(载入前先关联模块), UIView 由 UIView.Create 创建
        /// </summary>
        static object CreateWindow(WindowAttribute attr, Module module)
        {
            if (typeof(UIView).IsAssignableFrom(attr.WindowType))
            {
                // UIView.Create is generic, so reflection closes it over the attribute's window
                // type. The single null argument sits where BaseSystem.CreateView passes its
                // system.
                MethodInfo create = typeof(UIView).GetMethod("Create").MakeGenericMethod(attr.WindowType);
                return create.Invoke(null, new object[] { null });
            }

            Window window = (Window)Activator.CreateInstance(attr.WindowType);
            window.module = module;
            window.LoadWindow(attr.WindowType.Name, attr.HasAsset, null);
            return window;
        }

        public static T FindModule<T>() where T : Module
        {
            foreach (Module module in s_modules)
            {
                // The match is on the exact type, so a registered subclass of T is not returned
                // for T.
                if (module.GetType() == typeof(T))
                {
                    return (T)module;
                }
            }
            return null;
        }

        public static void Update(float deltaTime)
        {
            // Iterates over a snapshot, so an OnUpdate that registers or unregisters modules does
            // not break the loop. The Contains check skips a module that was unloaded earlier in
            // the same pass.
            foreach (Module module in s_modules.ToArray())
            {
                if (s_modules.Contains(module))
                {
                    module.OnUpdate(deltaTime);
                }
            }
        }

        /// <summary>
        /// 卸载全部模块, 后注册的先卸载
        /// </summary>
        public static void Clean()
        {
            // Unload removes the module from s_modules, so each pass shrinks the list. A module
            // registered during another module's OnUnload is also unloaded before the loop ends.
            while (s_modules.Count > 0)
            {
                s_modules[s_modules.Count - 1].Unload();
            }
        }

        public static List<string> DumpAllRunningModuleDump()
        {
            List<string> result = new List<string>();
            foreach (Module module in s_modules)
            {
                // Each entry is the module's full type name plus its window's type name, or "none"
                // when m_window is null.
                result.Add(string.Format("{0} window:{1}", module.GetType().FullName, module.m_window != null ? module.m_window.GetType().Name : "none"));
            }
            return result;
        }

        #endregion

        /// <summary>
        /// 模块窗体: BundleResource.Window 或 UIView
        /// </summary>
        protected object m_window;

        public string name
        {
            get { return GetType().Name; }
        }

        public void Show()
        {
            if (m_window is Window)
            {
                ((Window)m_window).Show();
            }
            else if (m_window is UIView)
            {
                ((UIView)m_window).Show();
            }
        }

        public void Hide()
        {
            if (m_window is Window)
            {
                ((Window)m_window).Hide();
            }
            else if (m_window is UIView)
            {
                ((UIView)m_window).Hide();
            }
        }

        /// <summary>
        /// The module leaves the list before OnUnload runs, so FindModule called from inside
        /// OnUnload no longer sees it. The window is destroyed or closed only after OnUnload, and
        /// is then dropped.
        /// </summary>
        void Unload()
        {
            s_modules.Remove(this);
            CriticalEvent.Trace(CriticalEventType.Module, "UnRegisterModule:" + GetType().Name);
            OnUnload();
            if (m_window is Window)
            {
                ((Window)m_window).Destroy();
            }
            else if (m_window is UIView)
            {
                ((UIView)m_window).Close();
            }
            m_window = null;
        }

        protected virtual void OnLoad()
        {
        }

        protected virtual void OnUnload()
        {
        }

        protected virtual void OnUpdate(float deltaTime)
        {
        }
    }
}
