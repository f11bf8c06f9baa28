/*
 * Is itself a server object, so an entity writes its fields straight into the object that gets
 * sent. Each write puts one value under its key, and bools become byte 1 or 0. Sub-writers for
 * nested objects and arrays are created, put under their name right away, and returned for the
 * caller to fill, which is how nested entities and lists are built.
 */
using Sfs2X.Entities.Data;
using Assets.Target.App.Game.Network.com.selritor.moba.data;

namespace com.selritor.moba.data
{
    public class SFSEntity2ObjectWriter : SFSObject, IEntityDataWriter, IEntityDataConvertorConfig
    {
        #region IEntityDataConvertorConfig

        public bool useShortKey()
        {
            return ProtocolSpec.singleton.UseShortKey;
        }

        #endregion

        #region IEntityDataWriter impl

        public void writebool(string key, bool value)
        {
            // Stored as a byte so that readbool in the object reader, which tests for a nonzero
            // byte, reads it back.
            PutByte(key, value == false ? (byte)0 : (byte)1);
        }

        public void writebyte(string key, byte value)
        {
            PutByte(key, value);
        }

        public void writeshort(string key, short value)
        {
            PutShort(key, value);
        }

        public void writeint(string key, int value)
        {
            PutInt(key, value);
        }

        public void writelong(string key, long value)
        {
            PutLong(key, value);
        }

        public void writefloat(string key, float value)
        {
            PutFloat(key, value);
        }

        public void writedouble(string key, double value)
        {
            PutDouble(key, value);
        }

        public void writestring(string key, string value)
        {
            PutUtfString(key, value);
        }

        public IEntityDataWriter createSubWriterByName(string name)
        {
            var writer = new SFSEntity2ObjectWriter();

            PutSFSObject(name, writer);

            return writer;
        }

        public IEntityArrayDataWriter createArrayWriterByName(string name)
        {
            var writer = new SFSEntity2ObjectArrayWriter();

            PutSFSArray(name, writer);

            return writer;
        }

        #endregion
    }
}
