/*
 * Pools reusable objects by exact runtime type. ObjectCache keeps one ObjectCacheSection per type.
 * A section hands out a recycled instance when it has one and otherwise creates a new one, resets
 * it, and tracks it as running until it is recycled.
 */
using System;
using System.Collections.Generic;

namespace DALRITRO.Basic.Cache {
    /// <summary>
    /// 一种类型的缓存段: 回收待用的对象和正在使用的对象.
    /// </summary>
    public sealed class ObjectCacheSection {
        /// <summary>
        /// Recycled objects are reused last in, first out.
        /// </summary>
        private readonly Stack<IRecyclable> mRecycled = new Stack<IRecyclable>();
        private readonly HashSet<IRecyclable> mRunning = new HashSet<IRecyclable>();

        internal ObjectCacheSection(Type type) {
            CachedObjectType = type;
        }

        public Type CachedObjectType { get; private set; }

        public int RecycledCount { get { return mRecycled.Count; } }

        public int RunningCount { get { return mRunning.Count; } }

        // 有回收的对象则复用, 否则新建; 发出前都重置
        internal IRecyclable CreateOrReuse(ObjectCache owner) {
            IRecyclable obj;
            if (mRecycled.Count > 0) {
                obj = mRecycled.Pop();
            } else {
                // Activator needs a public parameterless constructor. Only newly created instances
                // get their owner cache set here.
                obj = (IRecyclable)Activator.CreateInstance(CachedObjectType);
                obj.SetCache(owner);
            }
            obj.Reset();
            mRunning.Add(obj);
            return obj;
        }

        // 只接收由本段发出且尚未回收的对象
        internal bool Recycle(IRecyclable obj) {
            // Rejects objects this section did not hand out, and a second recycle of the same
            // object.
            if (!mRunning.Remove(obj)) {
                return false;
            }
            mRecycled.Push(obj);
            return true;
        }
    }

    /// <summary>
    /// 对象缓存池: 按类型分段, 创建或复用对象.
    /// </summary>
    public class ObjectCache {
        private readonly Dictionary<Type, ObjectCacheSection> mSections = new Dictionary<Type, ObjectCacheSection>();

        public T CreateOrReuse<T>() where T : class, IRecyclable, new() {
            return (T)CreateOrReuse(typeof(T));
        }

        public IRecyclable CreateOrReuse(Type type) {
            ObjectCacheSection section;
            if (!mSections.TryGetValue(type, out section)) {
                section = new ObjectCacheSection(type);
                mSections.Add(type, section);
            }
            return section.CreateOrReuse(this);
        }

        internal bool Recycle(IRecyclable obj) {
            ObjectCacheSection section;
            // Looked up by concrete type, which matches the creating section because Activator
            // builds exactly that type.
            if (!mSections.TryGetValue(obj.GetType(), out section)) {
                return false;
            }
            return section.Recycle(obj);
        }

        /// <summary>
        /// 丢弃所有缓存段; 之前发出的对象不再被回收.
        /// </summary>
        public void Clear() {
            // Objects handed out earlier keep this cache as owner, but their Recycle now finds no
            // section and returns false. Later requests start with empty sections.
            mSections.Clear();
        }

        public void Foreach(Action<ObjectCacheSection> action) {
            foreach (var section in mSections.Values) {
                action(section);
            }
        }
    }
}
