// Stand-in for the Unity player loop. The launcher and the tests call Engine.Frame once per frame, as
// Unity's player does: it sends the script messages (Awake, OnEnable, Start, FixedUpdate, Update,
// LateUpdate, OnRenderObject, OnGUI, OnDisable, OnDestroy), runs coroutines and the work that awaits post
// back to the main thread, and destroys what Destroy scheduled, at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Messages reach only behaviours that Enabled has put in the live list and that are active and
    /// enabled when the message goes out, and each gets Start once, before its first other message.
    /// Fixed steps come from an accumulator of frame time: a 0.05 s frame with a 0.02 s fixed step
    /// runs two FixedUpdates and carries about 0.01 s on. A coroutine is a stack of enumerators: a
    /// yielded enumerator is pushed and run at once, and any other value makes it wait for a later
    /// Resume. Destroy requests keep their due time and run in RunDestroys once Time.time reaches
    /// it.
    /// </summary>
    public static class Engine
    {
        static readonly HashSet<Component> s_Awoken = new HashSet<Component>();
        static readonly HashSet<Component> s_Started = new HashSet<Component>();
        static readonly List<Behaviour> s_Live = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_Destroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static float s_FixedAccumulator;

        /// <summary>Called after the script messages of a frame, before OnGUI: the stand-ins that advance with time (tweens, ...) hook here.</summary>
        public static event Action<float> FrameTicked;
        /// <summary>Called when the IMGUI pass of a frame starts, before any OnGUI.</summary>
        public static event Action GUIPassStarting;
        /// <summary>Called when the IMGUI pass of a frame ends.</summary>
        public static event Action GUIPassEnded;

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            UnitySynchronizationContext.InstallOnCurrentThread();
            Time.BeginFrame(deltaTime);
            RunStarts();
            s_FixedAccumulator += deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                Send("FixedUpdate");
                Time.EndFixedStep();
            }
            Input.BeginFrame();
            Send("Update");
            Resume();
            UnitySynchronizationContext.ExecuteTasks();
            Send("LateUpdate");
            if (FrameTicked != null) FrameTicked(deltaTime);
            Send("OnRenderObject");
            if (GUIPassStarting != null) GUIPassStarting();
            Send("OnGUI");
            if (GUIPassEnded != null) GUIPassEnded();
            Input.EndFrame();
            RunDestroys();
        }

        /// <summary>Sends OnApplicationQuit to every live script, as the player does when it closes.</summary>
        public static void Quit() { Send("OnApplicationQuit"); }

        /// <summary>Destroys every object of the scene and forgets all state: a new, empty scene.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.s_Roots.ToArray()) g.DestroyNow();
            GameObject.s_Roots.Clear();
            s_Awoken.Clear(); s_Started.Clear(); s_Live.Clear(); s_Coroutines.Clear(); s_Destroy.Clear();
            s_FixedAccumulator = 0f;
            Time.Reset();
            Input.Reset();
        }

        /// <summary>The live root objects of the scene.</summary>
        public static GameObject[] RootObjects { get { return GameObject.s_Roots.Where(g => !g.m_Destroyed).ToArray(); } }

        internal static void Awaken(Component c)
        {
            if (!s_Awoken.Add(c)) return;
            Behaviour b = c as Behaviour;
            if (b != null && !(c is MonoBehaviour)) return;
            Invoke(c, "Awake", null);
        }
        internal static bool WasAwoken(Component c) { return s_Awoken.Contains(c); }

        internal static void Enabled(Behaviour b)
        {
            if (!s_Live.Contains(b)) s_Live.Add(b);
            Invoke(b, "OnEnable", null);
        }

        internal static void Disabled(Behaviour b)
        {
            s_Live.Remove(b);
            Invoke(b, "OnDisable", null);
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null) StopAllCoroutines(mb);
        }

        internal static void Forget(Component c)
        {
            s_Awoken.Remove(c);
            s_Started.Remove(c);
            Behaviour b = c as Behaviour;
            if (b != null) s_Live.Remove(b);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunStarts()
        {
            foreach (Behaviour b in s_Live.ToArray())
                if (b.isActiveAndEnabled && s_Started.Add(b)) Invoke(b, "Start", null);
        }

        static void Send(string message, object arg = null)
        {
            foreach (Behaviour b in s_Live.ToArray())
            {
                if (!b.isActiveAndEnabled) continue;
                if (message != "OnApplicationQuit" && s_Started.Add(b)) Invoke(b, "Start", null);
                Invoke(b, message, arg);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (s_Methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
            s_Methods[key] = m;
            return m;
        }

        internal static void Invoke(Component target, string name, object arg)
        {
            if (!(target is MonoBehaviour)) return;
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return;
            object result;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null && name == "Start") StartCoroutine((MonoBehaviour)target, routine);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (co.m_Owner == owner) { co.m_Done = true; s_Coroutines.Remove(co); }
        }

        static void Resume()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner == null || !co.m_Owner.isActiveAndEnabled) { s_Coroutines.Remove(co); co.m_Done = true; continue; }
                if (!IsDue(co)) continue;
                Step(co);
            }
        }

        static bool IsDue(Coroutine co)
        {
            object w = co.m_Waiting;
            Coroutine inner = w as Coroutine;
            if (inner != null) return inner.m_Done;
            AsyncOperation op = w as AsyncOperation;
            if (op != null) return op.isDone;
            return true;
        }

        static void Step(Coroutine co)
        {
            while (co.m_Stack.Count > 0)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (!more)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    co.m_Stack.Push((IEnumerator)y);
                    continue;
                }
                co.m_Waiting = y;
                if (top is CustomYieldInstruction) co.m_Waiting = null;
                return;
            }
            Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in s_Destroy.ToArray())
            {
                if (Time.time < d.Value) continue;
                s_Destroy.Remove(d);
                d.Key.DestroyNow();
            }
        }
    }
}
