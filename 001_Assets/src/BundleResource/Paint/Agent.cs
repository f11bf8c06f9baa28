/*
 * Wraps a Unity GameObject in a handle that the Manager<Agent> singleton tracks by alias name. The
 * object is loaded from an asset bundle, created empty or wrapped as it already exists, and the
 * handle adds placement, visibility, hierarchy and component helpers. The static Create and
 * CreateAsync overloads first return any agent already registered under the alias. Otherwise they
 * load the prefab from TCache or AssetLoader and call the instance Create, which clones or reuses
 * it, parents it, runs OnCreate and attaches it to the manager. Async loads show a capsule
 * placeholder at once, and Complete later swaps it for the real object. Destroy undoes this and
 * hands the instance back to TCache when the cache accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;
using UnityEngine;

using Object = UnityEngine.Object;

namespace DALRITRO.Basic.BundleResource
{
    /// <summary>
    /// Handle around one scene object. Subclasses customise it through the virtual On* hooks, and
    /// the chainable Move, Scale, Rotate and Forward methods all route through those hooks.
    /// </summary>
    public class Agent
    {
        /// <summary>
        /// Constants named after the Blend, Mount and Combine assembly methods below.
        /// </summary>
        public const int blend = 1;
        public const int mount = 2;
        public const int combine = 3;

        /// <summary>
        /// Shared root agents, assigned by Init and null until it runs.
        /// </summary>
        public static Agent windows = null;
        public static Agent scenes = null;
        public static Agent roles = null;
        public static Agent effects = null;
        /// <summary>
        /// Agents that wrap existing GameObjects through AttachGameObject, keyed by that
        /// GameObject. They are kept outside Manager&lt;Agent&gt; and ticked by UpdateGameObject.
        /// </summary>
        private static Dictionary<GameObject, Agent> m_attachBuffer = new Dictionary<GameObject, Agent>();

        /// <summary>
        /// Capsule placeholder that stands in while an async load is pending. It is non-null only
        /// until Create replaces it with the real object.
        /// </summary>
        protected GameObject m_fakerObject;
        protected GameObject m_realObject;
        protected Animator m_animator;
        private AnimatorControllerParameter[] m_animatorParaeters;
        protected AnimationClip m_playClip;
        protected Agent m_Parent;
        private bool m_isCreated;
        /// <summary>
        /// Passed to TCache.Retain in Destroy, together with m_delayTime, when the instance is
        /// returned to the cache. LoadAgent and LoadAgentAsync overwrite both values.
        /// </summary>
        private int m_cacheCapcity = 5;
        private float m_delayTime = 10f;
        private string m_layer = string.Empty;
        /// <summary>
        /// Clips from the animator controller, keyed by clip name. OnCreate fills this, and
        /// OnDestroy clears it.
        /// </summary>
        protected Dictionary<string, AnimationClip> m_animationClips = new Dictionary<string, AnimationClip>();
        protected List<Agent> m_Children = new List<Agent>();
        protected string m_aliasName = string.Empty;
        private string m_typename = string.Empty;
        protected bool m_supportCache = true;
        /// <summary>
        /// Key under which Destroy returns the instance to TCache. It stays empty when
        /// m_supportCache is false.
        /// </summary>
        protected string m_bundleName = string.Empty;

        public string layer
        {
            get { return m_layer; }
        }

        /// <summary>
        /// Prefers the real object and falls back to the placeholder, so every helper below works
        /// on whichever currently exists.
        /// </summary>
        public GameObject gameObject
        {
            get
            {
                if (m_realObject == null)
                    return m_fakerObject;
                return m_realObject;
            }
        }

        public bool isFaker
        {
            get { return m_fakerObject != null; }
        }

        public Transform transform
        {
            get
            {
                if (gameObject != null)
                    return gameObject.transform;
                return null;
            }
        }

        public AnimationClip playClip
        {
            get { return m_playClip; }
        }

        public virtual float speed
        {
            get
            {
                if (m_animator != null)
                    return m_animator.speed;
                return 1f;
            }
            set
            {
                if (m_animator != null && m_animator.speed != value)
                    m_animator.speed = value;
            }
        }

        public bool isCreated
        {
            get { return m_isCreated; }
        }

        public bool isActive
        {
            get { return gameObject != null && gameObject.activeSelf; }
        }

        public string name
        {
            get { return m_aliasName; }
        }

        public string typename
        {
            get { return m_typename; }
        }

        /// <summary>
        /// Projects the world position onto the ground plane: world (3, 1, 7) gives (3, 7).
        /// </summary>
        public Vector2 position2
        {
            get
            {
                if (gameObject != null)
                {
                    var position = gameObject.transform.position;
                    return new Vector2(position.x, position.z);
                }
                return Vector2.zero;
            }
        }

        public Vector3 position3
        {
            get
            {
                if (gameObject != null)
                    return gameObject.transform.position;
                return Vector3.zero;
            }
        }

        /// <summary>
        /// Flattens the transform's forward onto XZ and normalises it. When there is no object it
        /// returns (1, 1), which is not unit length.
        /// </summary>
        public Vector2 forward
        {
            get
            {
                if (gameObject != null)
                {
                    var dir = gameObject.transform.forward;
                    return new Vector2(dir.x, dir.z).normalized;
                }
                return Vector2.one;
            }
        }

        /// <summary>
        /// Terrain height under the agent's XZ position, not the agent's own y.
        /// </summary>
        public float height
        {
            get
            {
                if (gameObject != null)
                {
                    var position = gameObject.transform.position;
                    return GamePlayExtension.GetHeight("ground", position.x, position.z);
                }
                return 0f;
            }
        }

        public Vector3 scale
        {
            get
            {
                if (gameObject != null)
                    return gameObject.transform.localScale;
                return Vector3.one;
            }
        }

        public Vector3 rotate
        {
            get
            {
                if (gameObject != null)
                    return gameObject.transform.localRotation.eulerAngles;
                return Vector3.zero;
            }
        }

        public bool actionLocked { get; private set; }

        /// <summary>
        /// Returns the first renderer found in the hierarchy. Renderer.material gives that renderer
        /// its own material instance, so edits affect only this object. A warning is logged when no
        /// material is found.
        /// </summary>
        public Material material
        {
            get
            {
                var renderer = gameObject.GetComponentInChildren<Renderer>();
                if (renderer != null && renderer.material != null)
                    return renderer.material;
                SCLogger.LogWarning("{0}不存在材质,请注意!", name);
                return null;
            }
        }

        /// <summary>
        /// Must run before any manifest-based load, because it registers the scene, hero, effect
        /// and ui manifests first. The three empty group agents are unmanaged, and windows is
        /// loaded from the ui bundle and moved to x = -100. The camera and light agents are managed
        /// children of scenes, and the light is tilted to (50, -30, 0). The root is kept across
        /// scene loads.
        /// </summary>
        public static void Init(GameObject root)
        {
            AssetLoader.AddManifest(ManifestType.scene);
            AssetLoader.AddManifest(ManifestType.hero);
            AssetLoader.AddManifest(ManifestType.effect);
            AssetLoader.AddManifest(ManifestType.ui);
            scenes = CreateEmpty("场景", root, false);
            roles = CreateEmpty("角色", root, false);
            effects = CreateEmpty("特效", root, false);
            windows = Create<Agent>(ManifestType.ui, "uicommon/prefab/uiwindow", "窗体", root, false, 1, -1f).MoveTo(-100f, 0f);
            Create<Agent>(ManifestType.scene, "scenecommon/prefab/maincamera", "相机", scenes.gameObject, true, 1, -1f);
            Create<Agent>(ManifestType.scene, "scenecommon/prefab/light", "灯光", scenes.gameObject, true, 1, -1f).RotateTo(50f, -30f, 0f);
            Object.DontDestroyOnLoad(root);
        }

        /// <summary>
        /// The `as T` cast yields null when an agent of another type is already registered under
        /// the same alias.
        /// </summary>
        public static T Create<T>(ManifestType manifestType, string bundleName, string aliasName, GameObject goParent = null, bool isManage = true, int cacheCapcity = 1, float delayTime = -1f) where T : Agent, new()
        {
            return Create(typeof(T), manifestType, bundleName, aliasName, goParent, isManage, cacheCapcity, delayTime) as T;
        }

        /// <summary>
        /// Resolves the bundle path, cache capacity and delay from the AssetConfig row with this
        /// id. It returns null when no such row exists.
        /// </summary>
        public static T Create<T>(ManifestType manifestType, int id, string aliasName, GameObject goParent, bool isManage) where T : Agent, new()
        {
            var config = Data.Find<AssetConfig>(id);
            if (config == null)
                return null;
            return Create<T>(manifestType, config.path, aliasName, goParent, isManage, config.cacheCapcity, (float)config.delayTime);
        }

        /// <summary>
        /// Resolves the agent type from its name string, then follows the Type-based path.
        /// </summary>
        public static Agent Create(string typename, ManifestType manifestType, string bundleName, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime)
        {
            var type = TypeExtension.GetTypeByName(typename, "CyneTra");
            return Create(type, manifestType, bundleName, aliasName, goParent, isManage, cacheCapcity, delayTime);
        }

        /// <summary>
        /// Name lookup comes first, so a second call with the same alias returns the existing agent
        /// without loading anything. On a load failure it returns null, and the new instance is
        /// dropped.
        /// </summary>
        protected static Agent Create(Type type, ManifestType manifestType, string bundleName, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime)
        {
            var agent = FindAgent(aliasName);
            if (agent == null)
            {
                agent = Activator.CreateInstance(type) as Agent;
                if (!agent.LoadAgent(manifestType, bundleName, aliasName, goParent, isManage, cacheCapcity, delayTime))
                    return null;
            }
            return agent;
        }

        public static Agent CreateAgent(string bundleName, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime)
        {
            return Create<Agent>(ManifestType.resource, bundleName, aliasName, goParent, isManage, cacheCapcity, delayTime);
        }

        /// <summary>
        /// When the alias already exists, the callback runs synchronously before this returns.
        /// Otherwise the returned agent may still be only a placeholder, and the callback fires
        /// later from Complete.
        /// </summary>
        public static T CreateAsync<T>(ManifestType manifestType, string bundleName, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime, Action<T, object[]> call, params object[] args) where T : Agent, new()
        {
            var agent = FindAgent(aliasName) as T;
            if (agent == null)
            {
                agent = Activator.CreateInstance<T>();
                agent.LoadAgentAsync<T>(manifestType, bundleName, aliasName, goParent, isManage, cacheCapcity, delayTime, call, args);
            }
            else if (call != null)
            {
                call(agent, args);
            }
            return agent;
        }

        public static T CreateAsync<T>(ManifestType manifestType, int id, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime, Action<T, object[]> call, params object[] args) where T : Agent, new()
        {
            var config = Data.Find<AssetConfig>(id);
            if (config == null)
                return null;
            return CreateAsync<T>(manifestType, config.path, aliasName, goParent, isManage, cacheCapcity, delayTime, call, args);
        }

        public static Agent CreateAgentAsync(string bundleName, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime, Action<Agent, object[]> call, params object[] args)
        {
            return CreateAsync<Agent>(ManifestType.resource, bundleName, aliasName, goParent, isManage, cacheCapcity, delayTime, call, args);
        }

        /// <summary>
        /// Builds a bare child GameObject named after the alias, with no bundle behind it. Manager
        /// registration is optional.
        /// </summary>
        public static Agent CreateEmpty(string aliasName, GameObject goParent, bool isManage)
        {
            var agent = FindAgent(aliasName);
            if (agent == null)
            {
                agent = new Agent();
                agent.m_realObject = goParent.CreateChild(aliasName);
                agent.m_aliasName = aliasName;
                agent.OnCreate();
                agent.m_isCreated = true;
                if (isManage)
                    agent.Attach();
            }
            return agent;
        }

        /// <summary>
        /// Returns the same agent for repeated calls with one GameObject. OnCreate runs before the
        /// alias is set, so overrides see an empty name at that point.
        /// </summary>
        public static Agent AttachGameObject(GameObject goTarget)
        {
            Agent agent;
            if (!m_attachBuffer.TryGetValue(goTarget, out agent))
            {
                agent = new Agent();
                agent.m_realObject = goTarget;
                agent.OnCreate();
                agent.m_aliasName = goTarget.name;
                agent.m_isCreated = true;
                m_attachBuffer.Add(goTarget, agent);
            }
            return agent;
        }

        /// <summary>
        /// Removes only the buffer entry, and the wrapped GameObject is left untouched.
        /// </summary>
        public static void DetachGameObject(GameObject goTarget)
        {
            if (m_attachBuffer.ContainsKey(goTarget))
                m_attachBuffer.Remove(goTarget);
        }

        /// <summary>
        /// The dictionary enumerator is invalid once the buffer changes, so OnUpdate overrides must
        /// not add or remove entries through AttachGameObject or DetachGameObject during this loop.
        /// </summary>
        internal static void UpdateGameObject(float deltaTime)
        {
            var iter = m_attachBuffer.Values.GetEnumerator();
            while (iter.MoveNext())
            {
                var agent = iter.Current;
                agent.Update(deltaTime);
            }
            iter.Dispose();
        }
        /// <summary>
        /// Moves every child of `from` under `to`. A direct child of `to` with the same name is
        /// looked up before the move, so the old node is found rather than the new one. Old nodes
        /// are destroyed only after all moves, leaving the incoming node as the only one with that
        /// name.
        /// </summary>
        private void Replace(Transform from, Transform to)
        {
            var exclude = new List<GameObject>();
            //替换骨骼
            var children = from.gameObject.GetChildrenAsList();
            if (null != children)
            {
                for (int i = 0, count = children.Count; i < count; i++)
                {
                    var child = children[i].transform;
                    var goTarget = to.Find(child.name);
                    if (goTarget != null)
                        exclude.Add(goTarget.gameObject);
                    child.SetParent(to);
                }
            }
            //移除被替换的骨骼
            for (int i = 0, count = exclude.Count; i < count; i++)
            {
                var target = exclude[i];
                target.DestroyImmediate();
            }
        }
        /// <summary>
        /// Merges a cloned part prefab into this agent. Each top-level node other than "body" goes
        /// straight under the agent root. The children of "body" are matched by name against paths
        /// from the agent root. Unmatched ones go under the agent's own body node, "Bip001" bones
        /// are merged, and any other match replaces the existing node.
        /// </summary>
        public void Blend(GameObject asset)
        {
            var cloned = asset.Clone(name);
            var children = cloned.transform;
            // ToList takes a snapshot, because reparenting children while enumerating the live
            // transform would skip entries.
            foreach (Transform child in children.Cast<Transform>().ToList())
            {
                if (child.name == "body")
                {
                    var clear = new List<GameObject>();
                    //先替换melee中的骨骼
                    var goTarget = GetGameObject(child.name);
                    //得到模型身体下所有的骨骼 renderer,melee,bone
                    var list = child.gameObject.GetChildrenAsList();
                    if (null != list)
                    {

                        for (int i = 0, count = list.Count; i < count; i++)
                        {
                            var t = list[i].transform;
                            var destGo = GetGameObject(t.name);
                            if (destGo == null)
                            {
                                if (t == null || goTarget == null)
                                {
                                    SCLogger.LogError("<color=#ff00ff>美术资源[{0}]不对!</color>", asset.name);
                                }
                                else
                                {
                                    t.SetParent(goTarget.transform);
                                }
                            }
                            else
                            {//主体替换掉身体中的
                                // The bone root is merged child by child rather than swapped, so
                                // bones that exist only in the agent survive.
                                if (t.name == "Bip001")
                                    Replace(t, destGo.transform);
                                else
                                {
                                    // Takes the place of the matching node under the same parent.
                                    // The old node is queued and destroyed after the loop, so the
                                    // list being walked is not disturbed.
                                    t.SetParent(destGo.transform.parent);
                                    clear.Add(destGo);
                                }
                            }
                        }
                        for (int i = 0, count = clear.Count; i < count; i++)
                        {
                            var target = clear[i];
                            Object.DestroyImmediate(target);
                        }
                    }
                }
                else
                {
                    child.gameObject.SetParent(gameObject);
                }
            }
            // Only the empty clone shell remains at this point, since every useful node has been
            // reparented.
            Object.DestroyImmediate(cloned);
            if (m_animator == null)
            {
                SCLogger.LogError("<color=#ff00ff>美术资源[{0}]不存在动画组件</color>", name);
            }
            else
                m_animator.Rebind();
        }

        /// <summary>
        /// Moves the clone's children under this agent's node at path `name`, then discards the
        /// clone root.
        /// </summary>
        protected void Mount(GameObject asset, string name)
        {
            var cloned = asset.Clone(name);
            var goTarget = GetGameObject(name);
            var transforms = cloned.GetChildrenAsList();
            if (null != transforms)
            {
                for (int i = 0, count = transforms.Count; i < count; i++)
                {
                    var child = transforms[i];
                    child.gameObject.SetParent(goTarget);
                }
            }
            cloned.DestroyImmediate();
        }

        /// <summary>
        /// AttachGameObject is used only to obtain an Agent wrapper for the clone. Detaching it
        /// right afterwards keeps the sub-agent out of UpdateGameObject, while it stays in
        /// m_Children and under this object's transform.
        /// </summary>
        protected void Combine(GameObject asset, string name)
        {
            var cloned = asset.Clone(name);
            var subAgent = AttachGameObject(cloned);
            AddChild(subAgent, true);
            DetachGameObject(cloned);
        }

        protected virtual void OnLoadComplete<T>(Action<T, object[]> call, params object[] args) where T : Agent
        {
            if (null != call)
                call(this as T, args);
        }

        /// <summary>
        /// Runs once the real object exists, never for a placeholder alone. The animator search
        /// includes inactive objects. When several clips share a name, the first one found is kept.
        /// </summary>
        protected virtual void OnCreate()
        {
            m_typename = GetType().Name;
            m_animator = this.gameObject.GetComponentInChildren<Animator>(true);
            if (m_animator != null && m_animator.runtimeAnimatorController != null)
            {
                m_animatorParaeters = m_animator.parameters;
                var animationClips = m_animator.runtimeAnimatorController.animationClips;
                for (int i = 0, count = animationClips.Length; i < count; i++)
                {
                    var iter = animationClips[i];
                    string clipName = iter.name;
                    if (!m_animationClips.ContainsKey(clipName))
                    {
                        m_animationClips.Add(clipName, iter);
                    }
                }
            }
        }
        protected virtual void OnReplaceFaker()
        {
        }
        protected virtual void OnShow()
        {
        }
        protected virtual void OnHide()
        {
        }
        protected virtual void OnUpdate(float deltaTime)
        {
        }
        /// <summary>
        /// 由destroy()调用
        /// </summary>
        protected virtual void OnDestroy()
        {
            m_animator = null;
            m_animationClips.Clear();
        }

        /// <summary>
        /// LayerMask.NameToLayer returns -1 for a name that is not defined in the project.
        /// </summary>
        public void SetLayer(string name)
        {
            m_layer = name;
            SetLayer(transform, LayerMask.NameToLayer(m_layer));
        }
        /// <summary>
        /// Applies the layer recursively to the whole subtree, because Unity layers are not
        /// inherited by children.
        /// </summary>
        private void SetLayer(Transform root, int layer)
        {
            if (root != null)
            {
                root.gameObject.layer = layer;
                foreach (Transform child in root)
                {
                    SetLayer(child, layer);
                }
            }
        }

        protected void SetTag(string tag)
        {
            SetTag(transform, tag);
        }
        /// <summary>
        /// Recursive like SetLayer. Unity rejects tags that are not defined in the tag manager.
        /// </summary>
        private void SetTag(Transform root, string tag)
        {
            if (root != null)
            {
                root.gameObject.tag = tag;
                foreach (Transform child in root)
                {
                    SetTag(child, tag);
                }
            }
        }

        public void SetColor(Color color)
        {
            if (gameObject != null)
            {
                OnSetColor(color);
            }
        }

        /// <summary>
        /// Goes through Renderer.material, so each renderer gets its own material instance instead
        /// of a change to the shared asset.
        /// </summary>
        protected virtual void OnSetColor(Color color)
        {//多个渲染器
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (var iter in renderers)
            {
                iter.material.color = color;
            }
        }

        /// <summary>
        /// Builds either a placeholder (isFaker) or the real object. A cached instance is reused in
        /// place, and a plain asset is cloned. Returns false without side effects when the asset is
        /// null and isFaker is false. Otherwise it returns whether the manager accepted the alias,
        /// and on failure everything is torn down through Destroy.
        /// </summary>
        protected bool Create(GameObject goParent, GameObject goAsset, string aliasName, bool isManage, bool isFaker, bool isCache)
        {
            if (goAsset != null || isFaker)
            {
                m_aliasName = aliasName;
                bool isReplace = false;
                if (isFaker)
                {//占位对象
                    m_fakerObject = goParent.CreateChildPrimitive(PrimitiveType.Capsule, aliasName);
                }
                else
                {//创建实体对象
                    // A cached instance came from TCache already instantiated but deactivated, so
                    // it is renamed and reactivated instead of cloned.
                    if (isCache)
                    {
                        m_realObject = goAsset;
                        m_realObject.name = aliasName;
                        m_realObject.SetActive(true);
                    }
                    else
                    {
                        m_realObject = goAsset.Clone(aliasName);
                    }
                    // This happens when an async load finishes after the placeholder went live.
                    // The real object inherits the placeholder's world pose, so a move made during
                    // loading is kept.
                    if (m_fakerObject != null)
                    {
                        isReplace = true;
                        m_realObject.transform.position = m_fakerObject.transform.position;
                        m_realObject.transform.rotation = m_fakerObject.transform.rotation;
                        m_realObject.transform.localScale = m_fakerObject.transform.localScale;
                        // The placeholder was attached under this alias, so Attach below, which
                        // checks FindAgent(name), needs that registration removed first.
                        Detach();//卸载占位对象
                        m_fakerObject.DestroyImmediate();
                        m_fakerObject = null;
                    }

                    OnCreate();
                }
                // 添加到父节点
                gameObject.SetParent(goParent);
                m_isCreated = true;
                if (isManage)
                {//是否托管 
                    // Attach fails when another agent already holds this alias.
                    m_isCreated = Attach();
                }
                if (m_isCreated)
                {
                    if (isReplace)
                    {
                        OnReplaceFaker();
                    }
                }
                else
                {// 挂载失败，彻底销毁
                    Destroy();
                }
            }
            return m_isCreated;
        }

        /// <summary>
        /// Ticks only agents that are created and whose own GameObject is active.
        /// </summary>
        internal void Update(float deltaTime)
        {
            if (isCreated && isActive)
            {
                OnUpdate(deltaTime);
            }
        }
        //清场
        public void Clean()
        {
            // Destroys each created child through the manager before the list is emptied. Children
            // that were never created are simply dropped.
            foreach (var child in m_Children)
            {
                if (child.isCreated)
                    Manager<Agent>.singleton.Destroy(child);
            }
            m_Children.Clear();
        }
        /// <summary>
        /// Undoes Create in reverse: it unregisters, unlinks from the parent without destroying it,
        /// runs OnDestroy, and then either hands the real object to TCache or destroys it. Returns
        /// false and does nothing when the agent was never created. Children are only forgotten
        /// here, not destroyed.
        /// </summary>
        public bool Destroy()
        {
            if (isCreated)
            {
                Detach();
                m_Parent?.RemoveChild(name, false);
                OnDestroy();
                // When Retain accepts the instance, the reference is cleared, so the destroy on
                // the next line leaves the cached object alone.
                if (m_supportCache && m_realObject != null && TCache.Retain(m_bundleName, m_realObject, m_cacheCapcity, m_delayTime))
                {//缓存
                    m_realObject = null;
                }
                m_realObject.DestroyImmediate();
                m_realObject = null;
                m_fakerObject.DestroyImmediate();
                m_fakerObject = null;
                m_isCreated = false;
                m_Children.Clear();
                return true;
            }
            return false;
        }
        //显示对象
        public void Show()
        {
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                OnShow();
            }
        }
        //显示部分
        public void ShowNode(params string[] paths)
        {
            foreach (var path in paths)
            {
                var node = GetGameObject(path);
                if (null != node)
                {
                    node.SetActive(true);
                }
            }
        }
        //隐藏对象
        public void Hide()
        {
            if (gameObject != null)
            {
                gameObject.SetActive(false);
                OnHide();
            }
        }
        //隐藏部分
        public void HideNode(params string[] paths)
        {
            foreach (var path in paths)
            {
                var node = GetGameObject(path);
                if (null != node)
                {
                    node.SetActive(false);
                }
            }
        }
        //挂载节点管理器
        public bool Attach()
        {
            var goTarget = FindAgent(name);
            if (goTarget == null)
            {
                var length = m_Children.Count;
                for (int i = 0; i < length; i++)
                {
                    var child = m_Children[i];
                    if (child.isCreated)
                        Manager<Agent>.singleton.Attach(child);
                }
                // 挂载节点
                Manager<Agent>.singleton.Attach(this);
                return true;
            }
            return false;
        }
        //卸载节点管理器
        public void Detach()
        {
            var length = m_Children.Count;
            for (int i = 0; i < length; i++)
            {
                var child = m_Children[i];
                if (child.isCreated)
                    Manager<Agent>.singleton.Detach(child);
            }
            // 卸载节点
            Manager<Agent>.singleton.Detach(this);
        }

        protected virtual void OnMove(Vector3 position)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                goAsset.transform.position = position;
            }
        }
        protected virtual void OnScale(Vector3 scale)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                goAsset.transform.localScale = scale;
            }
        }
        protected virtual void OnRotate(Vector3 eulerAngles)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                goAsset.transform.localRotation = Quaternion.Euler(eulerAngles);
            }
        }
        /// <summary>
        /// The input is normalised first, so a zero vector gives magnitude 0 and leaves the facing
        /// unchanged. Unity's Vector3 inequality is approximate, which skips writes that would
        /// change almost nothing.
        /// </summary>
        protected virtual void OnForward(Vector3 forward)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                forward = forward.normalized;
                if (forward.magnitude > 1e-05f && goAsset.transform.forward != forward)
                {
                    goAsset.transform.forward = forward;
                }
            }
        }
        public Agent MoveBy(Vector3 delta)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                OnMove(goAsset.transform.position + delta);
            }
            return this;
        }
        /// <summary>
        /// The 2D delta is treated as (x, z), and that overload snaps y to the ground.
        /// </summary>
        public Agent MoveBy(Vector2 delta) { return MoveBy(delta.x, delta.y); }
        /// <summary>
        /// Moves along the current facing: forward (0, 0, 1) with delta 2 adds (0, 0, 2).
        /// </summary>
        public Agent MoveBy(float delta) { GameObject goAsset = this.gameObject; if (goAsset != null) { OnMove(goAsset.transform.position + goAsset.transform.forward * delta); } return this; }
        public Agent MoveBy(float xDelta, float yDelta, float zDelta)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                OnMove(goAsset.transform.position + new Vector3(xDelta, yDelta, zDelta));
            }
            return this;
        }
        /// <summary>
        /// Offsets on the ground plane, then replaces y with terrain height. From (1, 5, 1) with
        /// (2, 3), x is 3, z is 4 and y is the ground height at (3, 4).
        /// </summary>
        public Agent MoveBy(float xDelta, float zDelta)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                var position = goAsset.transform.position + new Vector3(xDelta, 0, zDelta);
                position.y = GamePlayExtension.GetHeight("ground", position.x, position.z);
                OnMove(position);
            }
            return this;
        }
        public Agent MoveTo(Vector3 position)
        {
            OnMove(position);
            return this;
        }
        public Agent MoveTo(float fX, float fY, float fZ) { return MoveTo(new Vector3(fX, fY, fZ)); }
        /// <summary>
        /// The Vector2 is read as (x, z), and y is set to the ground height there.
        /// </summary>
        public Agent MoveTo(Vector2 position)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                var height = GamePlayExtension.GetHeight("ground", position.x, position.y);
                MoveTo(position.x, height, position.y);
            }
            return this;
        }
        public Agent MoveTo(float fX, float fZ) { return MoveTo(new Vector2(fX, fZ)); }
        /// <summary>
        /// Scaling is additive, not a multiplier: (1, 1, 1) with ScaleBy(0.5f) becomes (1.5, 1.5,
        /// 1.5).
        /// </summary>
        public Agent ScaleBy(Vector3 delta) { GameObject goAsset = this.gameObject; if (goAsset != null) { OnScale(goAsset.transform.localScale + delta); } return this; }
        public Agent ScaleBy(float xDelta, float yDelta, float zDelta)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                OnScale(goAsset.transform.localScale + new Vector3(xDelta, yDelta, zDelta));
            }
            return this;
        }
        public Agent ScaleBy(float delta)
        {
            GameObject goAsset = this.gameObject;
            if (goAsset != null)
            {
                OnScale(goAsset.transform.localScale + new Vector3(delta, delta, delta));
            }
            return this;
        }
        public Agent ScaleTo(Vector3 scale)
        {
            OnScale(scale);
            return this;
        }
        public Agent ScaleTo(float xScale, float yScale, float zScale)
        {
            OnScale(new Vector3(xScale, yScale, zScale));
            return this;
        }
        public Agent ScaleTo(float scale) { OnScale(new Vector3(scale, scale, scale)); return this; }
        /// <summary>
        /// Adds to the current local Euler angles, which Unity reports in the range 0 to 360.
        /// </summary>
        public Agent RotateBy(float x, float y, float z) { OnRotate(rotate + new Vector3(x, y, z)); return this; }
        public Agent RotateTo(float x, float y, float z) { OnRotate(new Vector3(x, y, z)); return this; }
        public Agent Forward(Vector3 forward) { OnForward(forward); return this; }
        public Agent Forward(float x, float y, float z) { return Forward(new Vector3(x, y, z)); }
        /// <summary>
        /// Maps the 2D direction onto the ground plane as (x, 0, y).
        /// </summary>
        public Agent Forward(Vector2 forward) { return Forward(new Vector3(forward.x, 0, forward.y)); }
        public Agent Forward(float x, float z) { return Forward(new Vector3(x, 0, z)); }
        /// <summary>
        /// Turns to face `at`. With isHud true the vertical difference is dropped: from (0, 5, 0)
        /// towards (3, 0, 4) the facing becomes (0.6, 0, 0.8).
        /// </summary>
        public Agent ForwardTo(Vector3 at, bool isHud = true)
        {
            var goAsset = this.gameObject;
            if (goAsset != null)
            {
                //因为目标单位的高度会影响方向的变化，所以谢去Y的值。
                var forward = at - goAsset.transform.position;
                if (isHud) forward.y = 0;
                Forward(forward);
            }
            return this;
        }
        /// <summary>
        /// The target is placed at y 0, and the default isHud flattens the direction anyway.
        /// </summary>
        public Agent ForwardTo(float x, float z) { return ForwardTo(new Vector3(x, 0, z)); }
        public Agent ForwardTo(Vector2 at) { return ForwardTo(new Vector3(at.x, 0, at.y)); }
        /// <summary>
        /// Turns away from `at`, the opposite direction to ForwardTo.
        /// </summary>
        public Agent ForwardFrom(Vector3 at, bool isHud = true)
        {
            var goAsset = this.gameObject;
            if (goAsset != null)
            {
                //因为目标单位的高度会影响方向的变化，所以谢去Y的值。
                var forward = goAsset.transform.position - at;
                if (isHud) forward.y = 0;
                Forward(forward);
            }

            return this;
        }
        public Agent ForwardFrom(float x, float z) { return ForwardFrom(new Vector3(x, 0, z)); }

        /// <summary>
        /// Matches by alias name and returns the first hit. A null name returns null.
        /// </summary>
        public Agent FindChild(string strName)
        {
            Agent goTarget = null;
            if (strName != null)
            {
                //在列表中搜索
                goTarget = m_Children.Find((Agent child) => { return child.name == strName; });
            }
            return goTarget;
        }

        /// <summary>
        /// Rejects a null agent, an agent without a GameObject, or one whose GameObject name
        /// matches an existing child's alias. With makeParent true the child's transform is also
        /// moved under this object.
        /// </summary>
        public bool AddChild(Agent cChild, bool makeParent)
        {
            if (cChild != null && null != cChild.gameObject && FindChild(cChild.gameObject.name) == null)
            {
                if (makeParent)
                {
                    cChild.gameObject.SetParent(gameObject);
                }
                m_Children.Add(cChild);
                cChild.m_Parent = this;
                return true;
            }
            return false;
        }

        //remove child and destory
        public bool RemoveChild(string strName, bool isDestroy = true)
        {
            Agent child = FindChild(strName);
            if (child != null)
            {
                if (isDestroy)
                {
                    Manager<Agent>.singleton.Destroy(child);
                }
                child.m_Parent = null;
                m_Children.Remove(child);
                return true;
            }
            return false;
        }
        //更换父
        public void MakeParent(Agent parent)
        {
            if (m_Parent != null)
                m_Parent.RemoveChild(name, false);
            parent.AddChild(this, true);
        }

        #region 资源加载

        // 加载物体资源
        protected T LoadAsset<T>(ManifestType manifestType, string bundleName) where T : UnityEngine.Object
        {
            // A missing name yields null with no log. The bundle suffix is appended only when it
            // appears nowhere in the name.
            if (string.IsNullOrEmpty(bundleName))
                return null;
            if (bundleName.LastIndexOf(UnityExtensionSpec.BUNDLESUFFIX) == -1)
                bundleName = bundleName + UnityExtensionSpec.BUNDLESUFFIX;
            // 资源名
            string assetName = FileExtension.GetAssetNameFromBundleName(bundleName);
            return AssetLoader.LoadAsset<T>(manifestType, bundleName, assetName);
        }

        // 异步加载物体资源
        protected void LoadAssetAsync<T>(ManifestType manifestType, string bundleName, System.Action<T, object[]> cbComplete, params object[] args) where T : UnityEngine.Object
        {
            // For an empty name it returns without ever invoking cbComplete, so callers relying on
            // the callback get nothing.
            if (string.IsNullOrEmpty(bundleName))
                return;
            if (bundleName.LastIndexOf(UnityExtensionSpec.BUNDLESUFFIX) == -1)
                bundleName = bundleName + UnityExtensionSpec.BUNDLESUFFIX;
            // 资源名
            string assetName = FileExtension.GetAssetNameFromBundleName(bundleName);
            AssetLoader.LoadAssetAsync<T>(manifestType, bundleName, assetName, cbComplete, args);
        }

        /// <summary>
        /// The cache is tried first, and the loaded asset is used only on a miss. isCached tells
        /// Create to reuse the cached instance directly rather than clone it.
        /// </summary>
        protected bool LoadAgent(ManifestType manifestType, string bundleName, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime)
        {
            m_cacheCapcity = cacheCapcity;
            m_delayTime = delayTime;
            var cached = TCache.Utilize(bundleName);
            var isCached = cached != null;

            //支持缓存
            if (m_supportCache)
                m_bundleName = bundleName;
            if (!isCached)
                cached = LoadAsset<GameObject>(manifestType, bundleName);
            if (cached != null)
            {
                if (Create(goParent, cached, aliasName, isManage, false, isCached))
                {
                    return true;
                }
                else
                    return false;
            }
            else
                SCLogger.LogError("当前资源 [{0}] [{1}] 不存在", manifestType, bundleName);
            return false;
        }

        // 异步加载带回调接口的拦截器
        protected void LoadAgentAsync<T>(ManifestType manifestType, string bundleName, string aliasName, GameObject goParent, bool isManage, int cacheCapcity, float delayTime, System.Action<T, object[]> call, params object[] args) where T : Agent, new()
        {
            m_cacheCapcity = cacheCapcity;
            m_delayTime = delayTime;
            var cached = TCache.Utilize(bundleName);

            //支持缓存
            if (m_supportCache)
                m_bundleName = bundleName;
            if (cached != null)
            {
                Complete<T>(cached,aliasName,goParent,isManage,true,call,args);
            }
            else
            {
                this.Create(goParent, null, aliasName, isManage, true, false);
                // These params become the positional args that Complete unpacks by index, and
                // false marks the result as a fresh asset to clone.
                this.LoadAssetAsync<GameObject>(manifestType, bundleName, this.Complete<T>,
                    aliasName, goParent, isManage, false, call, args);
            }
        }

        /// <summary>
        /// Args must arrive in exactly this order, and both LoadAgentAsync paths build them that
        /// way. A null asset does nothing, so the placeholder stays and the callback never fires.
        /// </summary>
        void Complete<T>(GameObject goAsset,params object[] args) where T : Agent
        {
            var aliasName = args[0] as string;
            var goParent = args[1] as GameObject;
            var isManage = (bool) args[2];
            var isCached = (bool)args[3];
            var call = args[4] as System.Action<T, object[]>;
            var createArgs = args[5] as object[];           
            if (goAsset != null && Create(goParent, goAsset, aliasName, isManage, false, isCached))
            {
                OnLoadComplete<T>(call, createArgs);
            }
        }

        #endregion

        #region 查找功能

        /// <summary>
        ///使用名字进行查找节点属性
        /// </summary>
        protected static Agent FindAgent(string name)
        {
            return Manager<Agent>.singleton.Find(name);
        }

        /// <summary>
        /// Selects agents of type T whose ground-plane distance from the center is at most the
        /// range, inclusive.
        /// </summary>
        public static List<T> FindTargets<T>(Vector2 center, float range) where T : Agent
        {
            return Manager<Agent>.singleton.FindAll<T>(role => Vector2.Distance(center, role.position2) <= range);
        }

        // 根据根节点与相对路径查找子节点对象
        public GameObject GetGameObject(GameObject goRoot, string goPath)
        {
            return goRoot.FindChildByPath(goPath);
        }

        // 在自身查找子节点对象
        public GameObject GetGameObject(string goPath)
        {
            return GetGameObject(this.gameObject, goPath);
        }

        // 根据根节点与相对路径查找组件
        public Component GetComponent(GameObject goRoot, string goPath, string cmpType)
        {
            GameObject goTarget = GetGameObject(goRoot, goPath);
            if (goTarget != null)
            {
                return goTarget.GetComponent(cmpType);
            }
            return null;
        }

        // 根据根节点与相对路径查找组件
        public Component AddComponent(GameObject goRoot, string goPath, string cmpType)
        {
            GameObject goTarget = GetGameObject(goRoot, goPath);
            if (goTarget != null)
            {
                //已经添加过的节点可直接返回
                Component comment = goTarget.GetComponent(cmpType);
                if (comment != null)
                    return comment;
                //没有则新建并返回
                var type = TypeExtension.GetTypeByName(cmpType);
                return goTarget.AddComponent(type);
            }
            return null;
        }

        // 根据根节点与相对路径查找组件
        public T GetComponent<T>(GameObject goRoot, string goPath) where T : Component
        {
            GameObject goTarget = GetGameObject(goRoot, goPath);
            if (goTarget != null)
            {
                return goTarget.GetComponent<T>();
            }
            return null;
        }

        // 自身的组件
        public T GetComponent<T>() where T : Component
        {
            return this.gameObject.GetComponent<T>();
        }

        // 在自身查找组件
        public T GetComponent<T>(string goPath) where T : Component
        {
            return GetComponent<T>(this.gameObject, goPath);
        }

        /// <summary>
        /// 根据根节点与相对路径查找组件，如果组件不存在就添加新的
        /// </summary>
        /// <param name="isForce">强制创建对象</param>
        public T AddComponent<T>(GameObject goRoot, string goPath, bool isForce) where T : Component
        {
            GameObject goTarget = GetGameObject(goRoot, goPath);
            if (goTarget != null)
            {
                //已经添加过的节点可直接返回
                T cmpTarget = goTarget.GetComponent<T>();
                if (cmpTarget != null && !isForce)
                    return cmpTarget;
                return goTarget.AddComponent<T>();
            }
            return null;
        }

        /// <summary>
        /// 根据根节点与相对路径查找组件，如果组件不存在就添加新的
        /// </summary>
        public T AddComponent<T>(string goPath, bool isForce) where T : Component
        {
            return AddComponent<T>(this.gameObject, goPath, isForce);
        }

        /// <summary>
        /// 根据相对路径查找组件，如果组件不存在就添加新的
        /// </summary>
        public T AddComponent<T>(bool isForce) where T : Component
        {
            return AddComponent<T>(this.gameObject, null, isForce);
        }

        /// <summary>
        /// 由叶向根得到路径
        /// </summary>
        public string GetPathByGameObject(GameObject goTarget)
        {
            string path = null;
            if (goTarget != null && goTarget.name != name)
            {
                string strParentPath = GetPathByComponment(goTarget.transform.parent);
                if (strParentPath != null)
                {
                    path = string.Format("{0}/{1}", strParentPath, goTarget.name);
                }
                else
                {
                    path = goTarget.name;
                }
            }
            return path;
        }
        public string GetPathByComponment(Component cmpTarget)
        {
            return GetPathByGameObject(cmpTarget.gameObject);
        }
        #endregion

    }

}
