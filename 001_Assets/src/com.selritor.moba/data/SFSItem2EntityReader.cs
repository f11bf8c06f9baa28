/*
 * Reads entity fields from the variables of one server item, looking up each key by name. A null
 * item or a missing variable yields a default (false, 0 or an empty string) instead of an error.
 * Small integer types come from the variable's int value, while long, float and double are derived
 * from its double value. Nested objects and arrays are not supported here: both sub-reader methods
 * return null.
 */
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Assets.Target.App.Game.Network.com.selritor.moba.data;

namespace com.selritor.moba.data
{
public class SFSItem2EntityReader : IEntityDataReader, IEntityDataConvertorConfig
    {
        private IMMOItem mItem;

        public SFSItem2EntityReader(IMMOItem val)
        {
            mItem = val;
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
            if (mItem != null)
            {
                IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    // Unlike the object reader, which tests a stored byte, this tests the
                    // variable's int value, so any nonzero int is true.
                    return (vari.GetIntValue() != 0);
                }
            }
            return false;
        }

        public byte readbyte(string key)
        {
            if (mItem != null)
            {
                IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    // The cast keeps only the low 8 bits in the default unchecked context, so an
                    // int of 300 reads as 44.
                    return (byte)vari.GetIntValue();
                }
            }
            return 0;
        }

        public short readshort(string key)
        {
            if (mItem != null)
            {
                IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    return (short)vari.GetIntValue();
                }
            }
            return 0;
        }

        public int readint(string key)
        {
            if (mItem != null)
            {
                IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    return vari.GetIntValue();
                }
            }
            return 0;
        }

        public long readlong(string key)
        {
            if (mItem != null)
            {
                IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    // Goes through double, which holds integers exactly only up to 2^53; larger
                    // values come back rounded, and any fraction is cut off, so 2.9 reads as 2.
                    return (long)vari.GetDoubleValue();
                }
            }
            return 0;
        }

        public float readfloat(string key)
        {
            if (mItem != null)
            {
               IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    return (float)vari.GetDoubleValue();
                }
            }
            return 0;
        }

        public double readdouble(string key)
        {
            if (mItem != null)
            {
                IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    return vari.GetDoubleValue();
                }
            }
            return 0;
        }

        public string readstring(string key)
        {
            if (mItem != null)
            {
                IMMOItemVariable vari = mItem.GetVariable(key);
                if (vari != null)
                {
                    return vari.GetStringValue();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Callers expecting a nested array get null here and need to check for it.
        /// </summary>
        public IEntityArrayDataReader getSubArrayReaderByName(string key)
        {
            return null;
        }

        public IEntityDataReader getSubReaderByName(string key)
        {
            return null;
        }
        #endregion
   }
}
