/*
 * Entities serialize through write and read, using the entity writer and reader interfaces.
 */
namespace com.selritor.moba.data
{
	public interface ISerializableEntity
	{
		void write(IEntityDataWriter writer);
		void read(IEntityDataReader reader);
	}

	public interface IEntityDataConvertorConfig
	{
		bool useShortKey();
	}
}
