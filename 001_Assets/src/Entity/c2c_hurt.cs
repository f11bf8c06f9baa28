/*
 * Message with five int fields named for a player, a target, a skill, a target frame value and a
 * flag for the target's death. It serializes them through the entity reader/writer interfaces,
 * base step first, then the fields in a fixed order under their full names or, in short-key mode,
 * the letters "a" through "e". The death flag is an int rather than a bool, so it travels as an
 * int, and with the shown readers an absent field reads as 0.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys
{
	public class c2c_hurt : SFSMessage
	{
		protected int Playerid;
		protected int Targetid;
		protected int Skillid;
		protected int Targetlifeframe;
		protected int TargetIsDie;
		protected static Dictionary<string, string> Key2ShortKeyMap;

		
		public int getPlayerid()
		{
			return Playerid;
		}
		
		public void setPlayerid(int val)
		{
			Playerid = val;
		}
		
		public int getTargetid()
		{
			return Targetid;
		}
		
		public void setTargetid(int val)
		{
			Targetid = val;
		}
		
		public int getSkillid()
		{
			return Skillid;
		}
		
		public void setSkillid(int val)
		{
			Skillid = val;
		}
		
		public int getTargetlifeframe()
		{
			return Targetlifeframe;
		}
		
		public void setTargetlifeframe(int val)
		{
			Targetlifeframe = val;
		}
		
		public int getTargetIsDie()
		{
			return TargetIsDie;
		}
		
		public void setTargetIsDie(int val)
		{
			TargetIsDie = val;
		}
		

		public static void writeEntity(c2c_hurt entity, IEntityDataWriter writer)
		{ 
			entity.write(writer);
		}
	
		public override void write(IEntityDataWriter writer)
		{
			// Example in short-key mode: Targetid = 7 is written under key "b", so the receiving
			// read must also run with short keys to find it.
			bool keyShort = writer.useShortKey();

			base.write(writer);

			writer.writeint(GetKey("Playerid", keyShort), Playerid);
			writer.writeint(GetKey("Targetid", keyShort), Targetid);
			writer.writeint(GetKey("Skillid", keyShort), Skillid);
			writer.writeint(GetKey("Targetlifeframe", keyShort), Targetlifeframe);
			writer.writeint(GetKey("TargetIsDie", keyShort), TargetIsDie);

		}
		
		public static void readEntity(IEntityDataReader reader, c2c_hurt entity) 
		{ 
			entity.read(reader);
		}
		
		public override void read(IEntityDataReader reader)
		{
			bool keyShort = reader.useShortKey();

			base.read(reader);

			Playerid = reader.readint(GetKey("Playerid", keyShort));
			Targetid = reader.readint(GetKey("Targetid", keyShort));
			Skillid = reader.readint(GetKey("Skillid", keyShort));
			Targetlifeframe = reader.readint(GetKey("Targetlifeframe", keyShort));
			TargetIsDie = reader.readint(GetKey("TargetIsDie", keyShort));

		}

		static c2c_hurt()
		{
			Key2ShortKeyMap = new Dictionary<string, string> {
				{"Playerid", "a"},
				{"Targetid", "b"},
				{"Skillid", "c"},
				{"Targetlifeframe", "d"},
				{"TargetIsDie", "e"},
			};
		}

		public static string GetShortKey(string key)
		{
			string val = string.Empty;
			// TryGetValue overwrites val, so a name missing from the map returns null rather than
			// the empty string val started with.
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
