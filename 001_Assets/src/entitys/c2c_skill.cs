/*
 * Carries a skill cast: the player id, a facing direction as an X/Z float pair, and a skill index.
 * write sends the SFSMessage base part and then these four values; read restores them in the same
 * order and with the same int and float types. Key naming follows the stream's useShortKey flag
 * through GetKey and Key2ShortKeyMap.
 */
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;


using com.selritor.moba.entitys;


///
/// 技能施放
///
namespace com.selritor.moba.entitys {
	/// <summary>
	/// Unlike c2c_move and c2c_stop there is no position, speed or time here; only the facing pair
	/// accompanies the skill index.
	/// </summary>
	public class c2c_skill : SFSMessage {
	
		//玩家ID
		protected int Playerid;
	//面向向量X
		protected float Fwdfacex;
	//面向向量Z
		protected float Fwdfacez;
	//技能序号
		protected int Skillid;
		
		public c2c_skill():base(){ }
		
			// getter Playerid
		public int getPlayerid(){ return this.Playerid; }
			// setter Playerid
		public void setPlayerid(int val){ this.Playerid = (int) val; }
			// getter Fwdfacex
		public float getFwdfacex(){ return this.Fwdfacex; }
			// setter Fwdfacex
		public void setFwdfacex(float val){ this.Fwdfacex = (float) val; }
			// getter Fwdfacez
		public float getFwdfacez(){ return this.Fwdfacez; }
			// setter Fwdfacez
		public void setFwdfacez(float val){ this.Fwdfacez = (float) val; }
			// getter Skillid
		public int getSkillid(){ return this.Skillid; }
			// setter Skillid
		public void setSkillid(int val){ this.Skillid = (int) val; }




		public static void writeEntity(c2c_skill entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			bool useShort = writer.useShortKey();
			base.write(writer);
			writer.writeint ( GetKey("Playerid", useShort),  Playerid);
			writer.writefloat ( GetKey("Fwdfacex", useShort),  Fwdfacex);
			writer.writefloat ( GetKey("Fwdfacez", useShort),  Fwdfacez);
			writer.writeint ( GetKey("Skillid", useShort),  Skillid);
		
		}
		
		public static void readEntity(IEntityDataReader reader, c2c_skill entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			bool useShort = reader.useShortKey();
		 	base.read(reader);
			Playerid = reader.readint (GetKey("Playerid", useShort));
			Fwdfacex = reader.readfloat (GetKey("Fwdfacex", useShort));
			Fwdfacez = reader.readfloat (GetKey("Fwdfacez", useShort));
			Skillid = reader.readint (GetKey("Skillid", useShort));
		}


		/// <summary>
		/// Fwdfacex is "b" in this map but "f" in c2c_move, so a short key only identifies a field
		/// together with the message type.
		/// </summary>
		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Playerid", "a"}, //玩家ID
			{"Fwdfacex", "b"}, //面向向量X
			{"Fwdfacez", "c"}, //面向向量Z
			{"Skillid", "d"}, //技能序号
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			// A name not present in the map returns null, because TryGetValue replaces the
			// empty-string default on a miss.
			Key2ShortKeyMap.TryGetValue(key, out ret);
			return ret;
		}

		public static string GetKey(string key, bool useShort)
		{
			return useShort ? GetShortKey(key) : key;
		}
		
	}
}
