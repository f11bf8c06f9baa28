/*
 * Reads values from a server array through a cursor that starts at index 0. Each typed read looks
 * only at the current index and does not advance it; moveNext steps forward by one and reset
 * returns to the start. A read past the end gives a default (false, 0, an empty string or null)
 * instead of throwing, and getItemReader wraps the current element object in a keyed reader so
 * nested entities can be read.
 */
using Sfs2X.Entities.Data;
using Assets.Target.App.Game.Network.com.selritor.moba.data;

namespace com.selritor.moba.data
{
    public class SFSObjectArray2EntityReader : IEntityArrayDataReader, IEntityDataConvertorConfig
    {
        private int mIndex;
        private SFSArray mArray;

        public SFSObjectArray2EntityReader(SFSArray array)
        {
            mArray = array;
        }

        #region IEntityDataConvertorConfig

        public bool useShortKey()
        {
            return ProtocolSpec.singleton.UseShortKey;
        }

        #endregion

        #region IEntityArrayDataReader impl

        public bool readbool()
        {
            // A bool travels as a byte, matching the 0/1 byte the array writer adds; any nonzero
            // byte counts as true.
            return (mIndex < mArray.Size() && mArray.GetByte(mIndex) != 0);
        }

        public byte readbyte()
        {
            if (mIndex < mArray.Size())
            {
                return mArray.GetByte(mIndex);
            }

            return 0;
        }

        public short readshort()
        {
            if (mIndex < mArray.Size())
            {
                return mArray.GetShort(mIndex);
            }

            return 0;
        }

        public int readint()
        {
            if (mIndex < mArray.Size())
            {
                return mArray.GetInt(mIndex);
            }

            return 0;
        }

        public long readlong()
        {
            if (mIndex < mArray.Size())
            {
                return mArray.GetLong(mIndex);
            }

            return 0;
        }

        public float readfloat()
        {
            if (mIndex < mArray.Size())
            {
                return mArray.GetFloat(mIndex);
            }

            return 0;
        }

        public double readdouble()
        {
            if (mIndex < mArray.Size())
            {
                return mArray.GetDouble(mIndex);
            }

            return 0;
        }

        public string readstring()
        {
            if (mIndex < mArray.Size())
            {
                return mArray.GetUtfString(mIndex);
            }

            return string.Empty;
        }

        public IEntityDataReader getItemReader()
        {
            if (mIndex < mArray.Size())
            {
                var obj = (SFSObject)mArray.GetSFSObject(mIndex);

                var r = new SFSObject2EntityReader(obj);

                return r;
            }

            return null;
        }

        public bool isEmpty()
        {
            return (mArray.Size() == 0);
        }

        /// <summary>
        /// Unlike IEnumerator, the element at index 0 is already current, so callers read first and
        /// call moveNext afterwards. For a 3-item array, indexes 0, 1 and 2 are visited, and the
        /// third call returns false while mIndex stays at 2.
        /// </summary>
        public bool moveNext()
        {
            int next = mIndex + 1;
            if (next < mArray.Size())
            {
                mIndex = next;
                return true;
            }

            return false;
        }

        public void reset()
        {
            mIndex = 0;
        }

        public int getIndex()
        {
            return mIndex;
        }

        #endregion
    }
}
