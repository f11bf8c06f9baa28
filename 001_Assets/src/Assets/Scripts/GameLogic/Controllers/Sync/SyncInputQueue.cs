/*
 * Keeps locally produced input payloads, ordered by ascending Serial, until the server confirms
 * them. PushLocalPayload stores a payload and raises OnPushLocalPayload. PushServerPayload drops
 * every held payload whose Serial is below the server payload's. Foreach visits what remains in
 * Serial order, and ForecastCount reports how many remain.
 */
using System;
using System.Collections.Generic;
using Assets.Target.Common.Controllers;
using UnityEngine;

namespace DALRITRO.Sync.Controllers
{
    public class SyncInputQueue : SyncLogicContextHolder
    {

        #region Constructor

        public SyncInputQueue(SyncLogicContext context) : base(context)
        {
            // Keys sort ascending through this comparer, so Foreach walks the payloads from the
            // lowest Serial upward.
            mPayloadDict = new SortedDictionary<int, GSGameInputPayload>(
                new DataComparer<int>(
                    (x, y) =>
                    { return x.CompareTo(y); }
                    ));

            mPullKeyList = new List<int>();
        }

        #endregion

        #region Properties

        public int ForecastCount { get { return mPayloadDict.Count; } }

        #endregion

        #region Events

        public event Action<GSGameInputPayload> OnPushLocalPayload;

        #endregion

        #region Public APIs

        public void Reset()
        {
            if(null != mPayloadDict)
            {
                mPayloadDict.Clear();
            }
            
            if(null != mPullKeyList)
            {
                mPullKeyList.Clear();
            }
        }

        public void PushLocalPayload(GSGameInputPayload payload)
        {
            // A duplicate Serial is logged and ignored: the payload already stored is kept and no
            // event fires.
            if(mPayloadDict.ContainsKey(payload.Serial))
            {
                Debug.LogErrorFormat("收集的本地操作不应该有重复的序号:{0}", payload.Serial);
                return;
            }

            mPayloadDict[payload.Serial] = payload;


            if (null != OnPushLocalPayload)
            {
                OnPushLocalPayload(payload);
            }
        }

        public void PushServerPayload(GSGameInputPayload payload)
        {
            // Example: held Serials 3, 4 and 5 with a server payload of Serial 5 remove 3 and 4,
            // leaving 5 and a ForecastCount of 1. The server payload itself is never stored.
            mPullKeyList.Clear();

            // 先找出需要删除的键值
            foreach (var mapping in mPayloadDict)
            {
                if (mapping.Key < payload.Serial)
                {
                    mPullKeyList.Add(mapping.Key);
                }
            }
            // 删除键值
            foreach (var key in mPullKeyList)
            {
                mPayloadDict.Remove(key);
            }
        }

        public void Foreach(Action<GSGameInputPayload> action)
        {
            foreach (var utility in mPayloadDict.Values)
            {
                if (null != action)
                {
                    action(utility);
                }
            }
        }

        #endregion

        #region Internal Helper

        private class DataComparer<TType> : IComparer<TType>
        {
            public Func<TType, TType, int> ComparerFunc { get; set; }

            public DataComparer(Func<TType, TType, int> comparerFunc)
            {
                ComparerFunc = comparerFunc;
            }

            /// <summary>
            /// With no comparison function set, every pair of keys compares as equal.
            /// </summary>
            public int Compare(TType x, TType y)
            {
                if (null != ComparerFunc)
                {
                    return ComparerFunc(x, y);
                }

                return 0;
            }
        }

        #endregion

        #region Private Fields

        private SortedDictionary<int, GSGameInputPayload> mPayloadDict;
        /// <summary>
        /// Scratch list reused by PushServerPayload, because keys cannot be removed from the
        /// dictionary while it is being enumerated.
        /// </summary>
        private List<int> mPullKeyList;
        #endregion
    }
}
