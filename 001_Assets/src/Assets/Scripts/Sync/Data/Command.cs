/*
 * Interface for packets that can report a hash of their content.
 */
using UnityEngine;

namespace DALRITRO.Sync.Data {
    public interface IContentVarifiable {
        // 返回这个包里面的所有内容的hash值，但不包含该hash字段本身
        int GetContentHashCode();
    }
}
