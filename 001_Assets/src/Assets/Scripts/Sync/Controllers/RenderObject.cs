/*
 * Base class for pooled view objects that mirror a logic object's position, directions and
 * movement state. Property setters record changed fields as dirty bits, and each render tick runs
 * OnTickRenderFrame then OnPostTickRenderFrame, whose PostPropertyUpdate hands the gathered bits
 * to OnPropertyChanged once and clears them. Binding to a logic object calls onUnbindLogic for the
 * old object and onBindLogic for the new one.
 */
using DALRITRO.Basic.Cache;
using DALRITRO.Sync.Data;
using UnityEngine;

namespace DALRITRO.Sync.Controllers
{
    public class RenderObject : ManagedRecycableObject, ISyncRenderProcessor
    {
        [System.Flags]
        public enum PropertyType
        {
            None = 0,
            Position = 1 << 0,
            MoveForward = 1 << 1,
            FaceForward = 1 << 2,
            MoveActived = 1 << 3,
            /// <summary>
            /// -1 sets every bit, so a new or reset object reports all properties changed at its
            /// first PostPropertyUpdate.
            /// </summary>
            All = (-1),
        }

        private Vector3 m_Position;

        private Vector2 m_MoveForward;

        private Vector2 m_FaceForward;

        private bool m_MoveActived;

        private PropertyType m_PropertyDirtyFlag = PropertyType.All;

        private LogicObject mLogicObjectBinding;

        public RenderObject()
        {
        }

        public LogicObject LogicObjectBinding
        {
            get { return mLogicObjectBinding; }
            set
            {
                // Reassigning the current object does nothing, and setting null only unbinds.
                if (value == mLogicObjectBinding) return;

                if (mLogicObjectBinding != null) onUnbindLogic();

                mLogicObjectBinding = value;
                if (mLogicObjectBinding == null) return;
                onBindLogic();
            }
        }

        #region 逻辑属性
        public Vector3 Position
        {
            get { return m_Position; }
            set
            {
                // Unity's vector inequality is approximate, so very small moves do not set the
                // dirty bit.
                if (m_Position != value)
                {
                    m_Position = value;
                    m_PropertyDirtyFlag |= PropertyType.Position;
                }
            }
        }

        public Vector2 MoveForward
        {
            get { return m_MoveForward; }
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
            get { return m_FaceForward; }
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
            get { return m_MoveActived; }
            set
            {
                if (m_MoveActived != value)
                {
                    m_MoveActived = value;
                    m_PropertyDirtyFlag |= PropertyType.MoveActived;
                }
            }
        }

        public void AppendDirtyFlag(PropertyType flag)
        {
            m_PropertyDirtyFlag |= flag;
        }

        public void ClearDirtyFlag(PropertyType flag)
        {
            m_PropertyDirtyFlag &= (~flag);
        }

        public void PostPropertyUpdate()
        {
            // Example: if Position and FaceForward changed, OnPropertyChanged receives 1 | 4 = 5;
            // with no change it is not called.
            if (m_PropertyDirtyFlag != PropertyType.None) OnPropertyChanged(m_PropertyDirtyFlag);
            m_PropertyDirtyFlag = PropertyType.None;
        }

        protected virtual void OnPropertyChanged(PropertyType changedProperties)
        { }

        #endregion

        public override void Reset()
        {
            // Reset does not clear LogicObjectBinding or the stored values; it only forces a full
            // refresh.
            m_PropertyDirtyFlag = PropertyType.All;
        }

        protected virtual void onBindLogic()
        {
        }

        protected virtual void onUnbindLogic()
        {
        }

        protected virtual void OnTickRenderFrame(float deltaTime)
        {
        }

        protected virtual void OnPostTickRenderFrame(float deltaTime)
        {
            // Overrides must call the base version, or dirty bits are never delivered and keep
            // piling up.
            PostPropertyUpdate();
        }

        public void TickRenderFrame(float deltaTime)
        {
            OnTickRenderFrame(deltaTime);
            OnPostTickRenderFrame(deltaTime);
        }
    }
}
