/*
 * Maps logic object types to render object types and creates the matching render object for a
 * given logic object. It also exposes two ID sets for logic objects to add and remove, which it
 * only ever clears.
 */
namespace DALRITRO.Sync.Controllers
{
    using System;
    using System.Collections.Generic;
    public class SyncObjectAdapter : SyncLogicContextHolder
    {
        private HashSet<int> mLogicIDToRemove = null;
        private HashSet<int> mLogicIDToAdd = null;
        private Basic.Collections.Binder<System.Type, System.Type> mLogic2RenderObjectBinder = new Basic.Collections.Binder<Type, Type>(Basic.Collections.Binder<System.Type,System.Type>.Mode.OneWay);
        public HashSet<int> LogicIDToRemove { get { return mLogicIDToRemove; } }
        public HashSet<int> LogicIDToAdd { get { return mLogicIDToAdd; } }

        internal SyncObjectAdapter(SyncLogicContext context) : base(context) {
            mLogicIDToAdd = new HashSet<int>();
            mLogicIDToRemove = new HashSet<int>();
        }

        public int LogicObject2RenderObjectBindingCount { get { return mLogic2RenderObjectBinder.Count; } }
        /// <summary>
        /// Registers the two types as a pair; the constraints keep each side a LogicObject or
        /// RenderObject subtype.
        /// </summary>
        public void BindLogicObject2RenderObject<L,R>() where L : LogicObject where R : RenderObject
        {
            mLogic2RenderObjectBinder.Bind(typeof(L), typeof(R));
        }

        public void Reset()
        {
            // Bindings are cleared as well, so BindLogicObject2RenderObject calls must be repeated
            // after a reset.
            mLogicIDToAdd.Clear();
            mLogicIDToRemove.Clear();
            mLogic2RenderObjectBinder.ClearBindings();
        }

        public RenderObject CreateRenderObjectByLogicObject(LogicObject logicObj)
        {
            // Lookup uses the object's runtime type. With no binding for it, the method returns
            // null and adds nothing.
            var logicType = logicObj.GetType();
            var renderType = mLogic2RenderObjectBinder.GetTargetBySource(logicType);
            if (null != renderType)
            {
                // The instance comes from the shared data cache and is registered with the render
                // object manager before it is returned.
                var renderObj = Context.DataCache.CreateOrReuse(renderType) as RenderObject;
                Context.RenderObjectMgr.AddObject(renderObj);
                return renderObj;
            }
            return null;
        }
    }
}
