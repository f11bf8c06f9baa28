/*
 * Base class for pooled simulation objects with a fixed-point transform, an ability component and
 * an optional turn-data handler. Its hash methods combine transform, property and battle-state
 * hashes with XOR for sync checks; subclasses override the property and state parts, which default
 * to zero. Per-frame logic goes through TickLogicFrame, which forwards to the overridable
 * OnTickLogicFrame, and RemoveSelf needs SetContext to have been called first.
 */
namespace DALRITRO.Sync.Controllers
{
    using DALRITRO.Basic.Cache;
    using DALRITRO.Basic.FixNum;
    using DALRITRO.Sync.Data;
    using Assets.Target.Common.Tools;
    using com.selritor.moba.entitys;
    using Assets.Target.App.Game.Battle.Actors.Component;
    using Assets.Target.App.Game.Battle;
    using Assets.Target.App.Game.Battle.Actors.Role.Logic;

    public class LogicObject : ManagedRecycableObject, IContentVarifiable, ISyncLogicProcessor
    {
        protected SyncLogicContext m_context;

        public LogicObject()
        {
        }

        public FixVec2 Position
        {
            get;
            set;
        }

        public FixVec2 MoveForward
        {
            get;
            set;
        }

        public FixVec2 FaceForward
        {
            get;
            set;
        }
        public AbilitySystemComponent AbilitySystem
        {
            get;
            set;
        }


        /// <summary>
        /// When set, LogicObjectManager.ApplyTurnData pushes each turn's data into this handler;
        /// objects with a null handler are skipped there.
        /// </summary>
        public AbsSyncTurnDataHandler TurnDataHandler { get; set; }

        #region ISyncLogicProcessor - 实体必备方法

        public SyncLogicContext context
        {
            get { return m_context; }
        }

        public void SetContext(SyncLogicContext context)
        {
            m_context = context;
        }
        #endregion

        #region IContentVarifiable - 实体必备方法
        /// <summary>
        /// 同步逻辑的哈希方法.<para />
        /// </summary>
        virtual public int GetTransformHashCode()
        {
            // XOR ignores order and equal parts cancel: if Position and MoveForward give the same
            // hash, the result equals FaceForward's hash alone.
            int hashcode = 0;
            hashcode ^= Position.GetHashCode();
            hashcode ^= MoveForward.GetHashCode();
            hashcode ^= FaceForward.GetHashCode();
            return hashcode;
        }

        /// <summary>
        /// 对象属性的哈希方法.<para />
        /// </summary>
        virtual public int GetPropertyHashCode()
        {
            return 0;
        }

        /// <summary>
        /// 对象状态的哈希方法.
        /// 因为有些对象的状态，比如二段跳有正在第一跳或者第二跳.
        /// </summary>
        virtual public int GetBattleStateHashCode()
        {
            return 0;
        }

        /// <summary>
        /// 对象所有属性的哈希值.<para />
        /// </summary>
        public int GetContentHashCode()
        {
            // With the zero defaults for the property and state hashes, the content hash equals
            // the transform hash unless a subclass overrides them.
            int hashcode = 0;
            hashcode ^= GetTransformHashCode();
            hashcode ^= GetPropertyHashCode();
            hashcode ^= GetBattleStateHashCode();
            return hashcode;
        }

        #endregion

        public override void Reset()
        {
            // Reset leaves AbilitySystem and the context untouched; CreateLogicObjectByType sets
            // the context again when an instance is reused.
            TurnDataHandler = null;

            ObjectID = 0;
            Position = FixVec2.Zero;
            MoveForward = FixVec2.Zero;
            FaceForward = FixVec2.Zero;
        }

        /// <summary>
        /// 将自身从管理器队列中移除.<para />
        /// </summary>
        public void RemoveSelf()
        {
            context.LogicObjectMgr.RemoveObjectByID(ObjectID);
        }

        protected virtual void OnTickLogicFrame(SyncLogicContext context)
        { }

        /// <summary>
        /// Interface IProcessor implementation.
        /// </summary>
        /// <param name="context"></param>
        public void TickLogicFrame(SyncLogicContext context)
        {
            OnTickLogicFrame(context);
        }
    }
}
