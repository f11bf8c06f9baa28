// Stand-in for the behaviac runtime: Workspace and Config. The workspace runs the project's
// behaviac.BehaviorLoaderImplement (the exported meta) when it starts, and builds the trees the agents load
// from the generated classes behaviac.bt_<tree name> (the C# export, EFF_cs).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace behaviac
{
    public static class Config
    {
        /// <summary>
        /// The stub only stores these flags and does nothing with them, while in behaviac they turn
        /// on logging to a file, flushing that log, and the socket link to the designer.
        /// </summary>
        public static bool IsLogging { get; set; }
        public static bool IsLoggingFlush { get; set; }
        public static bool IsSocketing { get; set; }
    }

    public class Workspace : IDisposable
    {
        public enum EFileFormat
        {
            EFF_cs
        }

        static Workspace ms_current;

        readonly Dictionary<string, BehaviorTree> m_behaviortrees = new Dictionary<string, BehaviorTree>();
        BehaviorLoader m_loader;

        /// <summary>The workspace the agents load their trees from: the last one made.</summary>
        internal static Workspace Current
        {
            get { return ms_current; }
        }

        public Workspace()
        {
            ms_current = this;
        }

        public bool IsInited { get; private set; }
        public bool IsExecAgents { get; set; }
        public EFileFormat FileFormat { get; set; }
        public int FrameSinceStartup { get; set; }
        public double TimeSinceStartup { get; set; }

        /// <summary>Registers the exported meta (BehaviorLoaderImplement.Load) once.</summary>
        public bool TryInit()
        {
            if (IsInited)
            {
                return true;
            }

            Type loaderType = FindType("behaviac.BehaviorLoaderImplement");
            if (loaderType != null)
            {
                m_loader = (BehaviorLoader)Activator.CreateInstance(loaderType);
                if (!m_loader.Load())
                {
                    return false;
                }
            }

            IsInited = true;
            return true;
        }

        public void Cleanup()
        {
            if (m_loader != null)
            {
                m_loader.UnLoad();
                m_loader = null;
            }
            m_behaviortrees.Clear();
            IsInited = false;
        }

        public void Dispose()
        {
            if (ms_current == this)
            {
                ms_current = null;
            }
        }

        /// <summary>The tree of that name, built once from its generated class.</summary>
        internal BehaviorTree Load(string relativePath)
        {
            BehaviorTree bt;
            if (m_behaviortrees.TryGetValue(relativePath, out bt))
            {
                return bt;
            }
            if (!TryInit())
            {
                return null;
            }

            Type builder = FindType("behaviac.bt_" + relativePath.Replace('/', '_'));
            MethodInfo build = builder != null ? builder.GetMethod("build_behavior_tree", BindingFlags.Public | BindingFlags.Static) : null;
            if (build == null)
            {
                Agent.LogMessage(string.Format("Workspace.Load: no generated behaviour tree '{0}'", relativePath));
                return null;
            }

            bt = new BehaviorTree();
            if (!(bool)build.Invoke(null, new object[] { bt }))
            {
                return null;
            }
            m_behaviortrees[relativePath] = bt;
            return bt;
        }

        static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
