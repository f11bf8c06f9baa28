/*
 * Write-side interfaces that mirror the readers: an object writer stores typed values under keys,
 * and an array writer takes values without keys.
 */
namespace com.selritor.moba.data
{
	public interface IEntityArrayDataWriter : IEntityDataConvertorConfig
	{ 
		void writebool(bool value);
		void writebyte(byte value);
		void writeshort(short value);
		void writeint(int value);
		void writelong(long value);
		void writefloat(float value);
		void writedouble(double value);
		void writestring(string value);
		/// <summary>
		/// newItemWriter returns an object writer for one array element, so arrays can hold nested
		/// objects.
		/// </summary>
		IEntityDataWriter newItemWriter();
	}

	public interface IEntityDataWriter : IEntityDataConvertorConfig
	{
		void writebool(string key, bool value);
		void writebyte(string key, byte value);
		void writeshort(string key, short value);
		void writeint(string key, int value);
		void writelong(string key, long value);
		void writefloat(string key, float value);
		void writedouble(string key, double value);
		void writestring(string key, string value);
		/// <summary>
		/// Sub-writers for nested objects and arrays are created by name.
		/// </summary>
		IEntityDataWriter createSubWriterByName(string name);
		IEntityArrayDataWriter createArrayWriterByName(string name);
	}
}
