/*
 * Holds the render-side state of a displayed actor and pushes it to a Unity object in batches.
 * Property setters store a value and set a bit in a dirty mask only when the value really changes.
 * Once per render frame, TickRenderFrame runs the subclass tick and then PostPropertyUpdate, which
 * passes the accumulated mask to OnPropertyChanged and clears it. Initialize calls the
 * OnInitialize hook to build Root, falls back to a cube primitive when that hook fails, then
 * collects renderers and calls OnPostInitialize, so subclasses can rely on Renderers being filled
 * there. Relese runs the subclass hook before it destroys material instances and Root.
 */
using UnityEngine;

namespace selritor.sync.controllers.game.actors
{
    public class BaseDisplay
    {
        /// <summary>
        /// Each member is a separate bit, so several changes combine in one mask. All is -1, which
        /// sets every bit, including bits that no member names.
        /// </summary>
        [System.Flags]
        public enum PropertyType
        {
            None = 0,
            Position = 1 << 0,
            MoveForward = 1 << 1,
            FaceForward = 1 << 2,
            MoveActived = 1 << 3,
            All = -1,
        }
        private Vector3 m_Position;
        private Vector2 m_MoveForward;
        private Vector2 m_FaceForward;
        private bool m_MoveActived;
        private DisplayColorSchema m_DisplayColorSchema;
        /// <summary>
        /// Starts as All so the first PostPropertyUpdate pushes every property to the view, even
        /// properties that were never assigned.
        /// </summary>
        private PropertyType m_PropertyDirtyFlag = PropertyType.All;
        /// <summary>
        /// 强行拿到立即更新视图
        /// </summary>
        public Vector3 InstantPosition
        {
            set
            {
                // Going through Position keeps the stored value and the dirty bit consistent, so
                // the later batched update writes this same position again rather than an older
                // one.
                Position = value;
                if (Root != null)
                {
                    Root.transform.position = value;
                }
            }
        }
        public Vector3 Position
        {
            get => m_Position;
            set
            {
                // Equal values leave the mask untouched, so assigning the same value every frame
                // causes no OnPropertyChanged work. Unity compares vectors approximately, so a
                // change too tiny to count as different sets no bit either.
                if (m_Position != value)
                {
                    m_Position = value;
                    m_PropertyDirtyFlag |= PropertyType.Position;
                }
            }
        }
        public Vector2 MoveForward
        {
            get => m_MoveForward;
            set
            {
                if (m_MoveForward != value)
                {
                    m_MoveForward = value;
                    m_PropertyDirtyFlag |= PropertyType.MoveForward;
                }
            }
        }
        public Vector2 FaceForward
        {
            get => m_FaceForward;
            set
            {
                if (m_FaceForward != value)
                {
                    m_FaceForward = value;
                    m_PropertyDirtyFlag |= PropertyType.FaceForward;
                }
            }
        }
        public bool MoveActived
        {
            get => m_MoveActived;
            set
            {
                if (m_MoveActived != value)
                {
                    m_MoveActived = value;
                    m_PropertyDirtyFlag |= PropertyType.MoveActived;
                }
            }
        }
        /// <summary>
        /// Lets callers force properties to be re-applied on the next PostPropertyUpdate without
        /// changing their values.
        /// </summary>
        public void AppendDirtyFlag(PropertyType flag)
        {
            m_PropertyDirtyFlag |= flag;
        }
        /// <summary>
        /// Removes only the given bits. For example, clearing Position from Position|FaceForward
        /// leaves FaceForward pending.
        /// </summary>
        public void ClearDirtyFlag(PropertyType flag)
        {
            m_PropertyDirtyFlag &= ~flag;
        }
        /// <summary>
        /// The mask is reset after the callback. Any bits that setters raise while
        /// OnPropertyChanged runs are cleared by that reset, so they are not applied on the next
        /// frame either.
        /// </summary>
        public void PostPropertyUpdate()
        {
            if (m_PropertyDirtyFlag != PropertyType.None)
            {
                OnPropertyChanged(m_PropertyDirtyFlag);
            }
            m_PropertyDirtyFlag = PropertyType.None;
        }
        /// <summary>
        /// Reflects only OnInitialize's result, so it stays false while the cube fallback is in
        /// use.
        /// </summary>
        public bool IsInitialized { private set; get; }
        public GameObject Root { protected set; get; }
        public Renderer[] Renderers { protected set; get; }
        /// <summary>
        /// Collects every Renderer under Root, including Root's own. It runs after Root exists and
        /// before OnPostInitialize.
        /// </summary>
        private void FindRenderers()
        {
            if (Root == null)
            {
                return;
            }
            Renderers = Root.transform.GetComponentsInChildren<Renderer>();
        }
        public bool Initialize()
        {
            IsInitialized = OnInitialize();
            if (!IsInitialized)
            {
                // A failed load still leaves a visible placeholder, so OnPostInitialize and later
                // calls that touch Root have an object to work on.
                Root = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            FindRenderers();
            OnPostInitialize();
            return IsInitialized;
        }
        public void Relese()
        {
            // The hook runs first, while Root and Renderers still exist, so subclasses can release
            // whatever hangs off them.
            OnRelese();
            if (Renderers != null)
            {
                foreach (var render in Renderers)
                {
                    if (render != null)
                    {
                        // Reading materials yields the renderer's own material instances. These
                        // are destroyed explicitly because destroying Root does not free them.
                        foreach (var m in render.materials)
                        {
                            if (m != null)
                            {
                                Object.Destroy(m);
                            }
                        }
                    }
                }
                Renderers = null;
            }
            if (Root != null)
            {
                Object.Destroy(Root);
                Root = null;
            }
        }
        public void TickRenderFrame(float deltaTime)
        {
            // Subclass per-frame work runs before the dirty mask is flushed, so values set during
            // OnTickRenderFrame reach the view in the same frame.
            OnTickRenderFrame(deltaTime);
            OnPostTickRenderFrame(deltaTime);
        }
        public int LayerID { private set; get; }
        /// <summary>
        /// Walks the whole hierarchy depth-first, because a GameObject's layer is not inherited by
        /// its children.
        /// </summary>
        private void TrySetLayer(Transform root, int layer)
        {
            if (root == null)
            {
                return;
            }
            root.gameObject.layer = layer;
            foreach (Transform child in root)
            {
                TrySetLayer(child, layer);
            }
        }
        public void AssignLayer(int layerId)
        {
            LayerID = layerId;
            // Root must already exist here, since this overload calls Root.transform directly.
            TrySetLayer(Root.transform, LayerID);
            var layerName = LayerMask.LayerToName(LayerID);
            OnAssignLayer(layerName);
        }
        public void AssignLayer(string layerName)
        {
            // NameToLayer returns -1 for an unknown name. In that case LayerID and the objects'
            // layers stay unchanged.
            var layerIndex = LayerMask.NameToLayer(layerName);
            if (layerIndex >= 0)
            {
                AssignLayer(layerIndex);
            }
        }
        public DisplayColorSchema DisplayColorSchema
        {
            get => m_DisplayColorSchema;
            set
            {
                // Assigning the same reference triggers no callback. Assigning null stores it but
                // skips OnChangeDisplayColorSchema, so the previous colours stay on the materials.
                if (m_DisplayColorSchema == value)
                {
                    return;
                }
                m_DisplayColorSchema = value;
                if (m_DisplayColorSchema == null)
                {
                    return;
                }
                OnChangeDisplayColorSchema(m_DisplayColorSchema);
            }
        }
        #region 虚函数
        protected virtual bool OnInitialize()
        {
            return true;
        }
        protected virtual void OnPostInitialize()
        {
        }
        protected virtual void OnRelese()
        {

        }
        protected virtual void OnTickRenderFrame(float deltaTime)
        {

        }
        /// <summary>
        /// Overrides must call this base method, or the dirty mask is never flushed.
        /// </summary>
        protected virtual void OnPostTickRenderFrame(float deltaTime)
        {
            PostPropertyUpdate();
        }
        /// <summary>
        /// Only the Position bit is handled here; subclasses react to the other bits.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyType flag)
        {
            if (flag.HasFlag(PropertyType.Position))
            {
                if (Root != null)
                {
                    Root.transform.position = Position;
                }
            }
        }
        protected virtual void OnAssignLayer(string layer)
        {

        }
        protected virtual void OnChangeDisplayColorSchema(DisplayColorSchema schema)
        {
        }
        #endregion
        /// <summary>
        /// Depth-first pre-order search using an exact, case-sensitive name comparison. The root
        /// itself is tested first, the first match wins, and null is returned when nothing matches.
        /// </summary>
        public static Transform TryFindChildByName(Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }
            if (root.name == name)
            {
                return root;
            }
            foreach (Transform child in root)
            {
                var t = TryFindChildByName(child, name);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
