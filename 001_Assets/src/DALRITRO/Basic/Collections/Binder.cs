/*
 * Wraps one dictionary from source to target: Bind overwrites an existing source, lookups return
 * the default on a miss, and ClearBindings empties it. A null source key makes Bind and
 * GetTargetBySource throw, as with any Dictionary.
 */
using System.Collections.Generic;

namespace DALRITRO.Basic.Collections
{
    /// <summary>
    /// 源到目标的绑定表.
    /// </summary>
    public class Binder<S, T>
    {
        public enum Mode
        {
            OneWay,     // 只能由源查找目标
        }

        private readonly Dictionary<S, T> mSourceToTarget = new Dictionary<S, T>();

        public Binder(Mode mode)
        {
        }

        public int Count { get { return mSourceToTarget.Count; } }

        /// <summary>
        /// 绑定源到目标, 源已有绑定时替换.
        /// </summary>
        public void Bind(S source, T target)
        {
            mSourceToTarget[source] = target;
        }

        public void ClearBindings()
        {
            mSourceToTarget.Clear();
        }

        /// <summary>
        /// 未绑定时返回默认值(引用类型为null).
        /// </summary>
        public T GetTargetBySource(S source)
        {
            T target;
            mSourceToTarget.TryGetValue(source, out target);
            return target;
        }
    }
}
