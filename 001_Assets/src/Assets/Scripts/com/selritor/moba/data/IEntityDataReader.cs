/*
 * Read-side interfaces for entity data: an object reader fetches typed values by key, and an array
 * reader walks its items through a cursor.
 */
namespace com.selritor.moba.data
{
	public interface IEntityArrayDataReader : IEntityDataConvertorConfig
	{
		bool readbool();
		byte readbyte();
		short readshort();
		int readint();
		long readlong();
		float readfloat();
		double readdouble();
		string readstring();
		/// <summary>
		/// Nested objects and arrays are read through child readers, mirroring the writer side.
		/// </summary>
		IEntityDataReader getItemReader();

		bool isEmpty();
		bool moveNext();
		int getIndex();
		void reset();
	}

	public interface IEntityDataReader :IEntityDataConvertorConfig
	{
		bool readbool(string key);
		byte readbyte(string key);
		short readshort(string key);
		int readint(string key);
		long readlong(string key);
		float readfloat(string key);
		double readdouble(string key);
		string readstring(string key);
		IEntityArrayDataReader getSubArrayReaderByName(string key);
		IEntityDataReader getSubReaderByName(string key);
	}
}
