/*
 * Interfaces for pooled objects that know their ObjectCache and reset themselves, and for objects
 * that carry an ID.
 */
using UnityEngine;

namespace DALRITRO.Basic.Cache {
    public interface IRecyclable {
        ObjectCache GetCache();

        bool SetCache(ObjectCache cache);

        // 回到buffer时调用的方法，把自身恢复到起始状态。
        void Reset();
    }

    public interface IManagedObject {
        int ObjectID { get; set; }
    }
}
