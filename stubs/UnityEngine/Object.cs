// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour and coroutines. The hierarchy, components, Instantiate (a deep copy), Destroy and the
// script messages work for real; the messages are sent by the frame loop in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId = 1;
        readonly int m_InstanceID = s_NextId++;
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public int GetInstanceID() { return m_InstanceID; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.m_Destroyed, bn = (object)b == null || b.m_Destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : (other == null && this == null); }
        public override int GetHashCode() { return m_InstanceID; }
        public override string ToString() { return string.Format("{0} ({1})", name, GetType().FullName); }

        public static T Instantiate<T>(T original) where T : Object { return (T)CloneObject(original, null, true); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T t = (T)CloneObject(original, null, true);
            Transform tr = t is GameObject ? ((GameObject)(Object)t).transform : (t as Component) != null ? ((Component)(Object)t).transform : null;
            if (tr != null) { tr.position = position; tr.rotation = rotation; }
            return t;
        }

        static Object CloneObject(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.m_Destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = go != null ? go : comp.gameObject;
            GameObject clone = GameObject.CloneTree(source, parent, worldStays);
            clone.name = source.name + "(Clone)";
            if (go != null) return clone;
            int index = source.m_Components.IndexOf(comp);
            return clone.m_Components[index];
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub; Unity uses it to refuse to destroy assets
        /// unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }
        /// <summary>No scene is loaded here, so every object stays anyway.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject root in GameObject.s_Roots.ToArray())
                foreach (GameObject g in root.SelfAndDescendants())
                {
                    if (!g.activeInHierarchy) continue;
                    if (type.IsInstanceOfType(g)) result.Add(g);
                    foreach (Component c in g.m_Components)
                        if (type.IsInstanceOfType(c)) result.Add(c);
                }
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_Transform = (Transform)Activator.CreateInstance(tt, true);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            s_Roots.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        public int layer { get; set; }
        /// <summary>
        /// This stub accepts any string as a tag, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            List<Behaviour> before = HierarchyBehaviours().Where(b => b.isActiveAndEnabled).ToList();
            m_ActiveSelf = value;
            if (value)
            {
                foreach (GameObject g in SelfAndDescendants())
                    if (g.activeInHierarchy)
                        foreach (Component c in g.m_Components.ToArray())
                            Engine.Awaken(c);
                foreach (Behaviour b in HierarchyBehaviours())
                    if (b.isActiveAndEnabled && !before.Contains(b)) Engine.Enabled(b);
            }
            else
            {
                foreach (Behaviour b in before) Engine.Disabled(b);
            }
        }

        List<Behaviour> HierarchyBehaviours()
        {
            return SelfAndDescendants().SelectMany(g => g.m_Components.OfType<Behaviour>()).ToList();
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToArray())
                foreach (GameObject g in child.gameObject.SelfAndDescendants())
                    yield return g;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            Component c;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                // RectTransform replaces the Transform, as in Unity.
                Transform old = m_Transform;
                Transform tr = (Transform)Activator.CreateInstance(componentType, true);
                tr.m_GameObject = this;
                tr.CopyFrom(old);
                m_Components[m_Components.IndexOf(old)] = tr;
                m_Transform = tr;
                return tr;
            }
            c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (activeInHierarchy)
            {
                Engine.Awaken(c);
                Behaviour b = c as Behaviour;
                if (b != null && b.enabled) Engine.Enabled(b);
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed); }
        public Component GetComponent(string type) { return m_Components.FirstOrDefault(c => c.GetType().Name == type && !c.m_Destroyed); }
        public T[] GetComponents<T>() { return m_Components.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(false));
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new Component[0];
            return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.m_Components).Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed).ToArray();
        }


        public static GameObject Find(string name)
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                if (!root.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (root.name == path.Substring(0, slash))
                    {
                        Transform t = root.transform.Find(path.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                    continue;
                }
                GameObject g = root.SelfAndDescendants().FirstOrDefault(x => x.name == name && x.activeInHierarchy);
                if (g != null) return g;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // This stub assigns no mesh and adds a collider only for a cube, capsule or cylinder;
            // Unity also gives a sphere a SphereCollider and a plane or quad a MeshCollider.
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            return go;
        }


        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (Transform child in m_Transform.m_Children.ToArray()) child.gameObject.DestroyNow();
            // the Transform goes last: destroying it first would destroy this object again
            foreach (Component c in m_Components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            if (m_Transform.parent != null) m_Transform.parent.m_Children.Remove(m_Transform);
            s_Roots.Remove(this);
            m_Destroyed = true;
            m_Transform.DestroyNow();
        }

        internal static GameObject CloneTree(GameObject source, Transform parent, bool worldStays)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneNode(source, map);
            // serialized references that point inside the copied tree point to the copies, as in Unity
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Value is Component && !(pair.Value is Transform)) Remap(pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            // messages run once the whole copy stands, parents first
            if (clone.activeInHierarchy)
            {
                foreach (GameObject g in clone.SelfAndDescendants().ToArray())
                    if (g.activeInHierarchy)
                        foreach (Component c in g.m_Components.ToArray()) Engine.Awaken(c);
                foreach (GameObject g in clone.SelfAndDescendants().ToArray())
                    if (g.activeInHierarchy)
                        foreach (Behaviour b in g.m_Components.OfType<Behaviour>().ToArray())
                            if (b.enabled) Engine.Enabled(b);
            }
            return clone;
        }

        static GameObject CloneNode(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(source.name, source.transform.GetType());
            s_Roots.Remove(g);
            s_Roots.Add(g);
            g.m_ActiveSelf = source.m_ActiveSelf;
            g.layer = source.layer;
            g.tag = source.tag;
            g.transform.CopyFrom(source.transform);
            map[source] = g;
            map[source.transform] = g.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform) continue;
                Component copy = c.CloneFor(g);
                g.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject cc = CloneNode(child.gameObject, map);
                s_Roots.Remove(cc);
                cc.transform.m_Parent = g.transform;
                g.transform.m_Children.Add(cc.transform);
            }
            return g;
        }

        static void Remap(Object target, Dictionary<Object, Object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(target);
                    Object o = v as Object;
                    if ((object)o != null && map.TryGetValue(o, out Object m)) f.SetValue(target, m);
                    else if (v is Object[] arr && f.FieldType.IsArray)
                    {
                        Array copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object me)) copy.SetValue(me, i);
                        f.SetValue(target, copy);
                    }
                    else if (v is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        IList copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out Object me) ? me : e);
                        f.SetValue(target, copy);
                    }
                }
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        internal virtual Component CloneFor(GameObject owner)
        {
            // MemberwiseClone copies every field, private and non-serialized ones included, and
            // the copy shares reference-typed values such as plain classes or lists of non-Object
            // items with the original; Remap replaces only fields that hold an Object, or an array
            // or list of them. Unity's Instantiate copies only serialized fields and gives
            // serialized lists and classes their own copies.
            Component c = (Component)MemberwiseClone();
            c.m_GameObject = owner;
            c.m_Destroyed = false;
            c.OnCloned();
            return c;
        }
        internal virtual void OnCloned() { }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (this is Transform && m_GameObject != null && !m_GameObject.m_Destroyed) { m_GameObject.DestroyNow(); return; }
            Behaviour b = this as Behaviour;
            if (b != null && b.isActiveAndEnabled) Engine.Disabled(b);
            if (Engine.WasAwoken(this)) Engine.Invoke(this, "OnDestroy", null);
            Engine.Forget(this);
            m_Destroyed = true;
            if (m_GameObject != null && !(this is Transform)) m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                bool was = isActiveAndEnabled;
                m_Enabled = value;
                if (!was && isActiveAndEnabled) { Engine.Awaken(this); Engine.Enabled(this); }
                else if (was && !isActiveAndEnabled) Engine.Disabled(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy && !m_Destroyed; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Engine.StartCoroutine(this, routine);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
