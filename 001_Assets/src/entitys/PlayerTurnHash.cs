/*
 * Holds a player id together with integer Transform, Property and Battlestate values and
 * serializes them through the entity reader and writer interfaces. write pushes the base
 * SFSMessage part before the four fields, and read consumes them in the same sequence, so adding a
 * field means updating write, read and Key2ShortKeyMap together. GetKey picks either the full
 * field name or its single-letter alias depending on the stream's useShortKey flag.
 */
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;


using com.selritor.moba.entitys;


///
/// 逻辑对象属性
///
namespace com.selritor.moba.entitys {
	public class PlayerTurnHash : SFSMessage {
	
		//玩家ID
		protected int Playerid;
	//Transform状态拆包
		protected int Transform;
	//Property状态拆包
		protected int Property;
	//Battlestate拆包
		protected int Battlestate;
		
		public PlayerTurnHash():base(){ }
		
			// getter Playerid
		public int getPlayerid(){ return this.Playerid; }
			// setter Playerid
		public void setPlayerid(int val){ this.Playerid = (int) val; }
			// getter Transform
		public int getTransform(){ return this.Transform; }
			// setter Transform
		public void setTransform(int val){ this.Transform = (int) val; }
			// getter Property
		public int getProperty(){ return this.Property; }
			// setter Property
		public void setProperty(int val){ this.Property = (int) val; }
			// getter Battlestate
		public int getBattlestate(){ return this.Battlestate; }
			// setter Battlestate
		public void setBattlestate(int val){ this.Battlestate = (int) val; }




		public static void writeEntity(PlayerTurnHash entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			bool useShort = writer.useShortKey();
			base.write(writer);
			writer.writeint ( GetKey("Playerid", useShort),  Playerid);
			writer.writeint ( GetKey("Transform", useShort),  Transform);
			writer.writeint ( GetKey("Property", useShort),  Property);
			writer.writeint ( GetKey("Battlestate", useShort),  Battlestate);
		
		}
		
		public static void readEntity(IEntityDataReader reader, PlayerTurnHash entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			// The flag comes from the reader, not the message, so data written with short keys is
			// only found again by a reader that also reports short keys.
			bool useShort = reader.useShortKey();
		 	base.read(reader);
			Playerid = reader.readint (GetKey("Playerid", useShort));
			Transform = reader.readint (GetKey("Transform", useShort));
			Property = reader.readint (GetKey("Property", useShort));
			Battlestate = reader.readint (GetKey("Battlestate", useShort));
		}


		/// <summary>
		/// Aliases a to d follow declaration order; the map is per class, so Playerid uses the same
		/// letter here that Objectid uses in LogicObjectHash.
		/// </summary>
		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Playerid", "a"}, //玩家ID
			{"Transform", "b"}, //Transform状态拆包
			{"Property", "c"}, //Property状态拆包
			{"Battlestate", "d"}, //Battlestate拆包
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			// A name missing from the map leaves ret as null after TryGetValue, and GetKey then
			// hands that null to the reader or writer as the key.
			Key2ShortKeyMap.TryGetValue(key, out ret);
			return ret;
		}

		public static string GetKey(string key, bool useShort)
		{
			return useShort ? GetShortKey(key) : key;
		}
		
	}
}
