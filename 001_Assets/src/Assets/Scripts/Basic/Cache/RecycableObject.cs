/*
 * Base classes for pooled objects. Each object remembers the ObjectCache that created it and hands
 * itself back there on Recycle. The managed variant adds the ID that CacheableObjectManager
 * assigns.
 */
namespace DALRITRO.Basic.Cache {
    /// <summary>
    /// 可回收对象: 记住创建它的缓存, Recycle()时把自己还给该缓存.
    /// </summary>
    public abstract class RecycableObject : IRecyclable {
        private ObjectCache mCache = null;

        public ObjectCache GetCache() {
            return mCache;
        }

        // 对象只属于一个缓存
        public bool SetCache(ObjectCache cache) {
            // Once set, the owner can only be set again to the same cache; passing null does not
            // clear it.
            if (mCache != null && mCache != cache) {
                return false;
            }
            mCache = cache;
            return true;
        }

        public abstract void Reset();

        /// <summary>
        /// 还回所属缓存; 不是从缓存取得的对象不做处理.
        /// </summary>
        public virtual void Recycle() {
            if (mCache != null) {
                mCache.Recycle(this);
            }
        }
    }

    /// <summary>
    /// 带对象ID的可回收对象, 由CacheableObjectManager管理.
    /// </summary>
    public abstract class ManagedRecycableObject : RecycableObject, IManagedObject {
        public int ObjectID { get; set; }
    }
}
