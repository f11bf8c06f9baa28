/*
 * Pool of inactive GameObjects keyed by bundle name and parked under a single cache root. Retain
 * stores an object up to a per-name capacity and can start an expiry timer, Utilize returns
 * objects first in, first out, and Recovery destroys entries whose timer has ended. Init must run
 * before Retain or Clean, since both use the root. Close stops new retains but leaves pooled
 * objects available.
 */
using System.Collections.Generic;
using DALRITRO.UnityExtention;
using CyneTra;
using UnityEngine;

namespace DALRITRO.Basic.BundleResource
{
    public class TCache
    {

        static Dictionary<string, Queue<TCache>> m_cache = new Dictionary<string, Queue<TCache>>();
        static GameObject m_root;
        /// <summary>
        /// Switch read only by Retain; Open and Close set it.
        /// </summary>
        static bool m_isCache = true;

        GameObject gameObject;
        FiniteTime timeRecord = new FiniteTime();
        /// <summary>
        /// Set to false for entries that never expire in Recovery.
        /// </summary>
        bool isRecovery = true;

        public static void Init(GameObject root)
        {
            m_root = root.CreateChild("缓存");
        }

        /// <summary>
        /// Returns false when caching is closed or the queue for this name is full, and in that
        /// case the object is not reparented or deactivated.
        /// </summary>
        public static bool Retain(string bundleName, GameObject gameObject, int cacheCapcity, float delayTime)
        {
            if (m_isCache == false) {
                return false;
            }
            Queue<TCache> cache;
            if (!m_cache.TryGetValue(bundleName, out cache)) {
                // The capacity only sizes the new queue. Each call compares Count with its own
                // cacheCapcity, so a first call with 2 and a later call with 5 still lets the
                // queue grow to 5.
                cache = new Queue<TCache>(cacheCapcity);
                m_cache.Add(bundleName, cache);
            }
            if (cache.Count < cacheCapcity) {
                // Reparented, renamed to the bundle name, reset to origin, unit scale and no
                // rotation, then deactivated, so Utilize hands back a hidden object in a known
                // pose.
                gameObject.SetParent(m_root);
                gameObject.name = bundleName;
                gameObject.transform.position = Vector3.zero;
                gameObject.transform.localScale = Vector3.one;
                gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                gameObject.SetActive(false);
                TCache tCache = new TCache();
                tCache.gameObject = gameObject;
                // A delayTime of 0 or less marks the entry as one that Recovery never destroys.
                if (delayTime > 0) {
                    tCache.timeRecord.Start(delayTime, 0, false);
                }
                else {
                    tCache.isRecovery = false;
                }
                cache.Enqueue(tCache);
                return true;
            }
            return false;
        }

        public static GameObject Utilize(string bundleName)
        {
            Queue<TCache> cache;
            if (m_cache.TryGetValue(bundleName, out cache)) {
                if (cache.Count > 0) {
                    TCache tCache = cache.Dequeue();
                    // The object is still inactive and under the cache root until the caller
                    // changes that.
                    return tCache.gameObject;
                }
            }
            return null;
        }

        public static void Recovery()
        {
            // Survivors pass through tempQueue and back, which keeps their original order; it is
            // empty again before the next key is processed.
            Queue<TCache> tempQueue = new Queue<TCache>();
            foreach (KeyValuePair<string, Queue<TCache>> kv in m_cache)
            {
                Queue<TCache> cache = kv.Value;
                while (cache.Count > 0)
                {
                    TCache tCache = cache.Dequeue();
                    // Destroyed only if the entry can expire and its timer has ended.
                    if (tCache.isRecovery && tCache.timeRecord.isEnd)
                    {
                        Object.DestroyImmediate(tCache.gameObject);
                    }
                    else
                    {
                        tempQueue.Enqueue(tCache);
                    }
                }
                while (tempQueue.Count > 0)
                {
                    cache.Enqueue(tempQueue.Dequeue());
                }
            }
        }

        public static void Clean()
        {
            // Destroys the root's pooled children and drops every queue; the root itself stays for
            // later Retain calls.
            m_root.DestroyChildren();
			m_cache.Clear ();
        }

        public static void Open()
        {
            m_isCache = true;
        }

        public static void Close()
        {
            // Entries already in the pool stay and can still be taken with Utilize.
            m_isCache = false;
        }
    }
}
