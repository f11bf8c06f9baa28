/*
 * Is itself a server array, so each write call appends one element in call order and the writer
 * can be sent as it is. newItemWriter appends a nested object writer as the next element and then
 * returns it for the caller to fill.
 */
using Sfs2X.Entities.Data;
using Assets.Target.App.Game.Network.com.selritor.moba.data;

namespace com.selritor.moba.data
{
    public class SFSEntity2ObjectArrayWriter : SFSArray, IEntityArrayDataWriter, IEntityDataConvertorConfig
    {
        public SFSEntity2ObjectArrayWriter() { }

        #region IEntityDataConvertorConfig

        public bool useShortKey()
        {
            return ProtocolSpec.singleton.UseShortKey;
        }

        #endregion

        #region IEntityArrayDataWriter

        public void writebool(bool value)
        {
            // Bools go out as byte 1 or 0, which the array reader's readbool turns back into true
            // for any nonzero byte.
            AddByte(value == false ? (byte)0 : (byte)1);
        }

        public void writebyte(byte value)
        {
            AddByte(value);
        }

        public void writeshort(short value)
        {
            AddShort(value);
        }

        public void writeint(int value)
        {
            AddInt(value);
        }

        public void writelong(long value)
        {
            AddLong(value);
        }

        public void writefloat(float value)
        {
            AddFloat(value);
        }

        public void writedouble(double value)
        {
            AddDouble(value);
        }

        public void writestring(string value)
        {
            AddUtfString(value);
        }

        public IEntityDataWriter newItemWriter()
        {
            var writer = new SFSEntity2ObjectWriter();

            AddSFSObject(writer);

            return writer;
        }

        #endregion
    }
}
