/*
 * Hands out increasing long ids per type: each closed generic type has its own counter starting at
 * 1, so the first NextID for any T is 2.
 */
using UnityEngine;
using DALRITRO.Basic.Logging;

namespace DALRITRO.Basic.Config
{
    internal class TypedIDGenerator<T> where T : new()
    {
        public static long NextID
        {
            get
            {
                ++mCurrentID;
                return mCurrentID;
            }
        }

        public static string Name
        {
            get
            {
                return typeof(T).Name;
            }
        }

        static long mCurrentID = 1;
    }
}
