/*
 * Abstract message base: subclasses supply decode, encode and dump, and override write and read,
 * which do nothing here, to serialize their fields; getName gives the runtime class name.
 */
using DALRITRO.Basic.Cache;

namespace com.selritor.moba.data
{
    public abstract class AbsMessage : RecycableObject, ISerializableEntity
    {
        public abstract void decode(System.Object val);

        public abstract System.Object encode();

        public abstract string dump();

        protected AbsMessage() { }

        public string getName() { return GetType().Name; }

        public override void Reset() { }

        public virtual void write(IEntityDataWriter writer)
        {
        }

        public virtual void read(IEntityDataReader reader)
        {
        }
    }
}
