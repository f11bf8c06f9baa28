/*
 * Carries one player id as a message field and serializes it through the entity reader/writer
 * interfaces: write and read each run the base step first and then the field, named "Playerid" or,
 * when the shared short-key setting is on, "a". Both sides build the name through GetKey, so
 * sender and receiver must agree on that setting or the reader looks under the wrong name.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys
{
	public class c2c_BattleLoaded : SFSMessage
	{
		protected int Playerid;
		protected static Dictionary<string, string> Key2ShortKeyMap;

		
		public int getPlayerid()
		{
			return Playerid;
		}
		
		public void setPlayerid(int val)
		{
			Playerid = val;
		}
		

		public static void writeEntity(c2c_BattleLoaded entity, IEntityDataWriter writer)
		{ 
			entity.write(writer);
		}
	
		public override void write(IEntityDataWriter writer)
		{
			bool keyShort = writer.useShortKey();

			base.write(writer);

			writer.writeint(GetKey("Playerid", keyShort), Playerid);

		}
		
		public static void readEntity(IEntityDataReader reader, c2c_BattleLoaded entity) 
		{ 
			entity.read(reader);
		}
		
		public override void read(IEntityDataReader reader)
		{
			bool keyShort = reader.useShortKey();

			base.read(reader);

			Playerid = reader.readint(GetKey("Playerid", keyShort));

		}

		static c2c_BattleLoaded()
		{
			Key2ShortKeyMap = new Dictionary<string, string> {
				{"Playerid", "a"},
			};
		}

		public static string GetShortKey(string key)
		{
			// On a miss, TryGetValue sets val to null, so an unmapped key yields null, not the
			// empty string it started with.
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
