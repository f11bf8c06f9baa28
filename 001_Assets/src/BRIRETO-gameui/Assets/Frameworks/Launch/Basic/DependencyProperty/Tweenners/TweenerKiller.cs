/*
 * Gathers DOTween tweeners so they can be ended together. Add registers each tween, and Kill,
 * which Clear also calls, calls Kill(false) on every tracked tween and then empties the list. Add,
 * Kill, Contains, CopyTo and Remove each hold the same lock, so they do not interleave with one
 * another; enumeration and Count take no lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

namespace DALRITRO.Basic.BundleResource
{
    public class TweenerKiller : ICollection<Tweener>
    {
        /// <summary>
        /// Assigned once in the constructor, and no member shown here reassigns it.
        /// </summary>
        private List<Tweener> m_tweenerList;
        private readonly object m_gate = new object();

        public TweenerKiller()
        {
            m_tweenerList = new List<Tweener>();
        }

        public int Count
        {
            get
            {
                if (null != m_tweenerList)
                {
                    return m_tweenerList.Count;
                }
                return 0;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Hands out the live list's enumerator without the lock, and a List&lt;T&gt; enumerator
        /// throws if the list changes while a foreach is still running.
        /// </summary>
        public IEnumerator<Tweener> GetEnumerator()
        {
            return m_tweenerList.GetEnumerator();
        }

        System.Collections.IEnumerator
        System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Add(Tweener item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }

            lock (m_gate)
            {
                m_tweenerList.Add(item);
            }
        }

        /// <summary>
        /// 结束动画
        /// </summary>
        public void Kill()
        {
            // Kill(false) ends each tween without jumping it to its end state, and the list is
            // then cleared, so a second call has nothing left to kill.
            lock (m_gate)
            {
                foreach (var tweener in m_tweenerList)
                {
                    tweener.Kill(false);
                }
                m_tweenerList.Clear();
            }
        }

        /// <summary>
        /// ICollection.Clear is routed to Kill, so clearing the collection also stops every tween
        /// instead of only forgetting them.
        /// </summary>
        public void Clear()
        {
            this.Kill();
        }

        public bool Contains(Tweener item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }

            lock (m_gate)
            {
                return m_tweenerList.Contains(item);
            }
        }

        public void CopyTo(Tweener[] array, int arrayIndex)
        {
            if (null == array)
            {
                throw new ArgumentNullException("array");
            }
            // Accepts only indices 0 to Length-1, so an empty target array is always rejected.
            if (arrayIndex < 0 || arrayIndex >= array.Length)
            {
                throw new ArgumentOutOfRangeException("arrayIndex");
            }

            lock (m_gate)
            {
                // Copies no more than the room left after arrayIndex: with 5 tweens, a 4-element
                // array and index 1, Math.Min(5, 3) copies only the first 3.
                Array.Copy(this.m_tweenerList.ToArray(), 0, array, arrayIndex, Math.Min(this.m_tweenerList.Count, array.Length - arrayIndex));
            }
        }

        /// <summary>
        /// Only stops tracking the tween; the tween itself keeps running.
        /// </summary>
        public bool Remove(Tweener item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }

            lock (m_gate)
            {
                if (m_tweenerList.Remove(item))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
