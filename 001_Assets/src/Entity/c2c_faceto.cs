/*
 * Message holding a player id, two float components of a facing direction and a long time value,
 * serialized field by field through the entity reader/writer interfaces. write and read both call
 * the base first, then handle the four fields in the same order under the same names, mapped to
 * "a" through "d" when the shared short-key setting is on. Only the x and z components are
 * carried; there is no y field.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys
{
	public class c2c_faceto : SFSMessage
	{
		protected int Playerid;
		protected float Fwdfacex;
		protected float Fwdfacez;
		protected long Time;
		protected static Dictionary<string, string> Key2ShortKeyMap;

		
		public int getPlayerid()
		{
			return Playerid;
		}
		
		public void setPlayerid(int val)
		{
			Playerid = val;
		}
		
		public float getFwdfacex()
		{
			return Fwdfacex;
		}
		
		public void setFwdfacex(float val)
		{
			Fwdfacex = val;
		}
		
		public float getFwdfacez()
		{
			return Fwdfacez;
		}
		
		public void setFwdfacez(float val)
		{
			Fwdfacez = val;
		}
		
		public long getTime()
		{
			return Time;
		}
		
		public void setTime(long val)
		{
			Time = val;
		}
		

		public static void writeEntity(c2c_faceto entity, IEntityDataWriter writer)
		{ 
			entity.write(writer);
		}
	
		public override void write(IEntityDataWriter writer)
		{
			// Read once per call so every field of this message uses the same naming mode.
			bool keyShort = writer.useShortKey();

			base.write(writer);

			writer.writeint(GetKey("Playerid", keyShort), Playerid);
			writer.writefloat(GetKey("Fwdfacex", keyShort), Fwdfacex);
			writer.writefloat(GetKey("Fwdfacez", keyShort), Fwdfacez);
			writer.writelong(GetKey("Time", keyShort), Time);

		}
		
		public static void readEntity(IEntityDataReader reader, c2c_faceto entity) 
		{ 
			entity.read(reader);
		}
		
		public override void read(IEntityDataReader reader)
		{
			bool keyShort = reader.useShortKey();

			base.read(reader);

			Playerid = reader.readint(GetKey("Playerid", keyShort));
			Fwdfacex = reader.readfloat(GetKey("Fwdfacex", keyShort));
			Fwdfacez = reader.readfloat(GetKey("Fwdfacez", keyShort));
			Time = reader.readlong(GetKey("Time", keyShort));

		}

		static c2c_faceto()
		{
			// Letters follow field order; a field added to write and read needs its own entry
			// here, or in short-key mode GetShortKey hands back null for its name.
			Key2ShortKeyMap = new Dictionary<string, string> {
				{"Playerid", "a"},
				{"Fwdfacex", "b"},
				{"Fwdfacez", "c"},
				{"Time", "d"},
			};
		}

		public static string GetShortKey(string key)
		{
			string val = string.Empty;
			if (Key2ShortKeyMap.TryGetValue(key, out val)) {

			}

			return val;
		}

		public static string GetKey(string key, bool useShort)
		{
			return useShort ? GetShortKey(key) : key;
		}
	}
}
