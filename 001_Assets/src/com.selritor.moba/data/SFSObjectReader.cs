/*
 * Reads entity fields by key from one server object. Each typed read checks ContainsKey first and
 * returns a default (false, 0 or an empty string) for a missing key, so an entity whose field
 * never arrived reads as zeroed rather than failing. Nested values are reached through
 * sub-readers: a named array becomes an array reader and a named object becomes another object
 * reader, which is the recursive path nested entities take.
 */
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Assets.Target.App.Game.Network.com.selritor.moba.data;

namespace com.selritor.moba.data
{
    public class SFSObject2EntityReader : IEntityDataReader, IEntityDataConvertorConfig
    {
        private ISFSObject mObject;

        public SFSObject2EntityReader(ISFSObject val)
        {
            mObject = val;
        }

        #region IEntityDataConvertorConfig impl

        public bool useShortKey()
        {
            return ProtocolSpec.singleton.UseShortKey;
        }

        #endregion

        #region IEntityDataReader impl

        public bool readbool(string key)
        {
            // A bool is read as a byte, the form the object writer stores, and any nonzero byte
            // counts as true.
            return (mObject.ContainsKey(key) && mObject.GetByte(key) != 0);
        }

        public byte readbyte(string key)
        {
            if (mObject.ContainsKey(key))
            {
                return mObject.GetByte(key);
            }

            return 0;
        }

        public short readshort(string key)
        {
            if (mObject.ContainsKey(key))
            {
                return mObject.GetShort(key);
            }

            return 0;
        }

        public int readint(string key)
        {
            if (mObject.ContainsKey(key))
            {
                return mObject.GetInt(key);
            }

            return 0;
        }

        public long readlong(string key)
        {
            if (mObject.ContainsKey(key))
            {
                return mObject.GetLong(key);
            }

            return 0;
        }

        public float readfloat(string key)
        {
            if (mObject.ContainsKey(key))
            {
                return mObject.GetFloat(key);
            }

            return 0;
        }

        public double readdouble(string key)
        {
            if (mObject.ContainsKey(key))
            {
                return mObject.GetDouble(key);
            }

            return 0;
        }

        public string readstring(string key)
        {
            if (mObject.ContainsKey(key))
            {
                return mObject.GetUtfString(key);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null when the key is absent, so callers reading an optional list must check
        /// before iterating.
        /// </summary>
        public IEntityArrayDataReader getSubArrayReaderByName(string key)
        {
            if (mObject.ContainsKey(key))
            {
                var array = (SFSArray)mObject.GetSFSArray(key);

                var r = new SFSObjectArray2EntityReader(array);

                return r;
            }

            return null;
        }

        public IEntityDataReader getSubReaderByName(string key)
        {
            if (mObject.ContainsKey(key))
            {
                // The nested value is cast to the concrete SFSObject before wrapping, so this path
                // expects that class rather than any ISFSObject.
                var obj = (SFSObject)mObject.GetSFSObject(key);

                var r = new SFSObject2EntityReader(obj);

                return r;
            }

            return null;
        }

        #endregion
    }
}
