/*
 * Owns the simulation's logic objects in a cache-backed object manager and drives them through the
 * logic frame: preTickLogicFrame clears enemy visibility, TickLogicFrame ticks every object, and
 * PostTickFrame calls the inner manager's PostUpdate. ApplyTurnData hands a turn's data to every
 * object that has a handler. For sync checks it gives either one XOR hash of all objects or
 * per-object hash records, kept in a dictionary keyed by object ID and reused between queries. New
 * objects come from the context's shared data cache and get the context before they are added.
 */
namespace DALRITRO.Sync.Controllers
{
    using DALRITRO.Basic.Cache;
    using DALRITRO.Sync.Data;
    using Assets.Target.Common.Tools;
    using System;
    using com.selritor.moba.entitys;
    using System.Collections.Generic;

    using UnityEngine;
    using selritor.sync.controllers.game.actors.role;

    /// <summary>
    /// 逻辑对象管理器.<para />
    /// </summary>
    public sealed class LogicObjectManager : SyncLogicContextHolder
    {
        /// <summary>
        /// 逻辑对象管理器.
        /// </summary>
        CacheableObjectManager<LogicObject> mObjectManager;

        /// <summary>
        /// 每个逻辑对象的哈希信息数据集.
        /// </summary>
        SortedDictionary<int, LogicObjectHash> mLogicObjectHashDetails;

        /// <summary>
        /// A list filled by callers; this class only reads it in preTickLogicFrame, and neither
        /// Reset nor RemoveAll clears it.
        /// </summary>
        public List<LogicRole> mEnemies = new List<LogicRole>();

        internal LogicObjectManager(SyncLogicContext context) : base(context)
        {
            mLogicObjectHashDetails = new SortedDictionary<int, LogicObjectHash>();
            mObjectManager = new CacheableObjectManager<LogicObject>(useObjectCache: true);
        }

        public HashSet<LogicObject> ObjectsToAdd
        {
            get { return mObjectManager.ObjectsToAdd; }
        }

        public HashSet<LogicObject> ObjectsToRemove
        {
            get { return mObjectManager.ObjectsToRemove; }
        }

        public int Count
        {
            get { return mObjectManager.Count; }
        }

        #region 逻辑对象的删除

        public T GetObjectByID<T>(int syncObjectID) where T : LogicObject
        {
            return mObjectManager.GetObjectByID<T>(syncObjectID);
        }
        public LogicObject GetObjectByID(int syncObjectID)
        {
            return mObjectManager.GetObjectByID(syncObjectID);
        }

        public bool RemoveObjectByID(int syncObjectID)
        {
            return mObjectManager.RemoveObjectByID(syncObjectID);
        }

        /// <summary>
        /// T is not used, so this behaves exactly like the non-generic RemoveObjectByID.
        /// </summary>
        public bool RemoveObjectByID<T>(int syncObjectID)
        {
            return mObjectManager.RemoveObjectByID(syncObjectID);
        }

        #endregion

        #region 逻辑对象的创建

        /// <summary>
        /// 通过对象的类型获取一个该类型的同步对象，并添加到管理器中之后返回.
        /// <param name="C">类型参数.</param>
        /// </summary>
        public T CreateLogicObjectByType<T>() where T : LogicObject, new()
        {
            // The instance may be reused from the cache, so SetContext runs every time before the
            // object is added.
            var newObject = Context.DataCache.CreateOrReuse<T>();
            newObject.SetContext(Context);

            AddObject(newObject);

            return newObject;
        }

        /// <summary>
        /// 添加一个对象到管理器.
        /// </summary>
        /// <param name="obj">待添加的对象.</param>
        public void AddObject(LogicObject obj)
        {
            mObjectManager.AddObject(obj);
        }

        #endregion

        /// <summary>
        /// 应用回合数据到所管理的逻辑对象集合.<para />
        ///
        /// 由于一回合最多两个逻辑帧，所以所有对象最多执行两个逻辑帧.<para />
        /// </summary>
        /// <param name="data">被应用的回合数据.</param>
        public void ApplyTurnData(TurnData data)
        {
            foreach (LogicObject obj in mObjectManager)
            {
                if (obj.TurnDataHandler != null)
                {
                    // The setter moves the handler's current value into PreviousTurnData, then
                    // calls its onTurnDataChanged hook.
                    obj.TurnDataHandler.TurnData = data;
                }
            }
        }

        /// <summary>
        /// 获取当前场景所有对象的哈希明细.
        /// </summary>
        public List<LogicObjectHash> QueryHashDetails()
        {
            List<LogicObjectHash> vHashDetails = new List<LogicObjectHash>();

            foreach (LogicObject objet in mObjectManager)
            {
                LogicObjectHash vHashInfo = null;
                // Records are cached per object ID: the first query for an ID takes one from the
                // data cache, and later queries overwrite that same instance, so lists returned
                // earlier change too.
                if (!mLogicObjectHashDetails.TryGetValue(objet.ObjectID, out vHashInfo))
                {
                    vHashInfo = Context.DataCache.CreateOrReuse<LogicObjectHash>();
                    // Entries for objects that no longer exist stay in the dictionary until Reset.
                    mLogicObjectHashDetails[objet.ObjectID] = vHashInfo;
                }
                if (vHashInfo != null)
                {
                    vHashInfo.setObjectid(objet.ObjectID);
                    vHashInfo.setBattlestate(objet.GetBattleStateHashCode());
                    vHashInfo.setProperty(objet.GetPropertyHashCode());
                    vHashInfo.setTransform(objet.GetTransformHashCode());

                    vHashDetails.Add(vHashInfo);
                }
            }

            return vHashDetails;
        }

        /// <summary>
        /// 获取所管理的所有逻辑对象的哈希值.<para />
        /// </summary>
        public int GetContentHash()
        {
            // Starts from zero, so an empty manager hashes to 0; XOR makes the result independent
            // of iteration order.
            int hash = 0;
            foreach (LogicObject obj in mObjectManager)
            {
                hash ^= obj.GetContentHashCode();
            }
            return hash;
        }

        public void Foreach(Action<LogicObject> action)
        {
            mObjectManager.Foreach(action);
        }

        public bool Filter<T>(Predicate<T> filterFunc, List<T> result) where T : LogicObject
        {
            return mObjectManager.Filter<T>(filterFunc, result);
        }

        public T Find<T>(Predicate<T> filterFunc) where T : LogicObject
        {
            return mObjectManager.Find<T>(filterFunc);
        }

        /// <summary>
        /// 遍历时执行指定的方法.
        /// </summary>
        /// <param name="action">被执行的遍历方法.</param>
        public void Foreach<T>(Action<T> action) where T : LogicObject, new()
        {
            mObjectManager.Foreach<T>(action);
        }

        public void preTickLogicFrame()
        {
            // Clears isInFieldOfView on every listed enemy and touches no other object.
            foreach(LogicRole enemy in mEnemies)
            {
                enemy.isInFieldOfView = false;
            }
        }

        public void TickLogicFrame()
        {
            foreach (LogicObject obj in mObjectManager)
            {
                obj.TickLogicFrame(Context);
            }
        }

        public void PostTickFrame()
        {
            mObjectManager.PostUpdate();
        }

        public void RemoveAll()
        {
            mObjectManager.RemoveAll();
        }

        /// <summary>
        /// Clears the objects and the cached hash records together, so IDs reused afterwards get
        /// fresh records from the data cache.
        /// </summary>
        public void Reset()
        {
            mObjectManager.Reset();
            mLogicObjectHashDetails.Clear();
        }
    }
}
