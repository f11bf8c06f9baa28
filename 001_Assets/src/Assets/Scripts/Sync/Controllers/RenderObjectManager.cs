/*
 * Keeps the view objects in a cache-backed manager and lines them up with logic objects each
 * render frame. TickFrame first works through the adapter's pending logic IDs, binding a view
 * object for each added logic object and unbinding and removing views whose logic object is listed
 * for removal. It then ticks every remaining view object.
 */
namespace DALRITRO.Sync.Controllers
{
    using DALRITRO.Basic.Cache;
    using System;
    using System.Collections.Generic;

    public sealed class RenderObjectManager : SyncLogicContextHolder
    {
        private CacheableObjectManager<RenderObject> mObjectManager;

        internal RenderObjectManager(SyncLogicContext context) : base(context)
        {
            mObjectManager = new CacheableObjectManager<RenderObject>(useObjectCache: true);
        }

        public int Count
        {
            get { return mObjectManager.Count; }
        }

        public RenderObject GetObjectByID(int renderObjectID)
        {
            return mObjectManager.GetObjectByID(renderObjectID);
        }

        public void AddObject(RenderObject data)
        {
            mObjectManager.AddObject(data);
        }

        public T GetObjectByID<T>(int renderObjectID) where T : RenderObject
        {
            return mObjectManager.GetObjectByID<T>(renderObjectID);
        }

        public bool RemoveObjectByID(int syncObjectID)
        {
            return mObjectManager.RemoveObjectByID(syncObjectID);
        }

        public void TickSyncByLogic()
        {
            foreach (var logicID in Context.ObjectAdapter.LogicIDToAdd)
            {
                var logicObject = Context.LogicObjectMgr.GetObjectByID(logicID);
                // IDs whose logic object is no longer found, or for which the adapter returns no
                // view object, are skipped and dropped with the rest of the list.
                if (logicObject != null)
                {
                    var renderObject = Context.ObjectAdapter.CreateRenderObjectByLogicObject(logicObject);
                    if (renderObject != null)
                    {
                        renderObject.LogicObjectBinding = logicObject;
                    }
                }
            }
            // Clearing here means each added ID is handled once, even when no view object was made
            // for it.
            Context.ObjectAdapter.LogicIDToAdd.Clear();

            mObjectManager.PostUpdate();

            foreach (RenderObject renderObject in mObjectManager)
            {
                // Every managed view object must have a binding at this point, since its ObjectID
                // is read without a null check.
                if (Context.ObjectAdapter.LogicIDToRemove.Contains(renderObject.LogicObjectBinding.ObjectID))
                {
                    // Unbinding first runs onUnbindLogic, before the view object leaves the
                    // manager.
                    renderObject.LogicObjectBinding = null;
                    RemoveObjectByID(renderObject.ObjectID);
                    continue;
                }

            }

            Context.ObjectAdapter.LogicIDToRemove.Clear();
          
            // Called again after the removal pass, as it was after the add pass.
            mObjectManager.PostUpdate();
        }
        public void TickFrame(float delta)
        {
            TickSyncByLogic();
            foreach (RenderObject obj in mObjectManager)
            {
                obj.TickRenderFrame(delta);
            }
        }

        public void Reset()
        {
            mObjectManager.Reset();
        }

        public bool Filter<T>(Predicate<T> filterFunc, List<T> result) where T : RenderObject
        {
            return mObjectManager.Filter<T>(filterFunc, result);
        }

        public T Find<T>(Predicate<T> filterFunc) where T : RenderObject
        {
            return mObjectManager.Find<T>(filterFunc);
        }

        public void Foreach(Action<RenderObject> action)
        {
            mObjectManager.Foreach(action);
        }

        public void Foreach<T>(Action<T> action) where T : RenderObject, new()
        {
            mObjectManager.Foreach<T>(action);
        }
    }
}
