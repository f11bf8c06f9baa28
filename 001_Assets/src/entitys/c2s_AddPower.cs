/*
 * Bundles four integers, a player id, a target type, a ground modification mode and a skill index,
 * into one message. write sends the SFSMessage base fields and then these four with writeint; read
 * restores them in the same order. Each key is its field name or, when the stream uses short keys,
 * a letter a to d from Key2ShortKeyMap.
 */
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;


using com.selritor.moba.entitys;


///
/// 吞噬主消息
///
namespace com.selritor.moba.entitys {
	/// <summary>
	/// All fields are plain ints with no range checks, so any value set through the setters is
	/// written unchanged.
	/// </summary>
	public class c2s_AddPower : SFSMessage {
	
		//玩家ID
		protected int Playerid;
	//海盗类型
		protected int TargetType;
	//地面修正方式
		protected int GroundModify;
	//技能序号
		protected int Skillid;
		
		public c2s_AddPower():base(){ }
		
			// getter Playerid
		public int getPlayerid(){ return this.Playerid; }
			// setter Playerid
		public void setPlayerid(int val){ this.Playerid = (int) val; }
			// getter TargetType
		public int getTargetType(){ return this.TargetType; }
			// setter TargetType
		public void setTargetType(int val){ this.TargetType = (int) val; }
			// getter GroundModify
		public int getGroundModify(){ return this.GroundModify; }
			// setter GroundModify
		public void setGroundModify(int val){ this.GroundModify = (int) val; }
			// getter Skillid
		public int getSkillid(){ return this.Skillid; }
			// setter Skillid
		public void setSkillid(int val){ this.Skillid = (int) val; }




		public static void writeEntity(c2s_AddPower entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			bool useShort = writer.useShortKey();
			base.write(writer);
			writer.writeint ( GetKey("Playerid", useShort),  Playerid);
			writer.writeint ( GetKey("TargetType", useShort),  TargetType);
			writer.writeint ( GetKey("GroundModify", useShort),  GroundModify);
			writer.writeint ( GetKey("Skillid", useShort),  Skillid);
		
		}
		
		public static void readEntity(IEntityDataReader reader, c2s_AddPower entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			bool useShort = reader.useShortKey();
		 	// Base fields are read before this class's own, matching write, which also calls the
		 	// base first.
		 	base.read(reader);
			Playerid = reader.readint (GetKey("Playerid", useShort));
			TargetType = reader.readint (GetKey("TargetType", useShort));
			GroundModify = reader.readint (GetKey("GroundModify", useShort));
			Skillid = reader.readint (GetKey("Skillid", useShort));
		}


		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Playerid", "a"}, //玩家ID
			{"TargetType", "b"}, //海盗类型
			{"GroundModify", "c"}, //地面修正方式
			{"Skillid", "d"}, //技能序号
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			// TryGetValue sets ret to null on a miss, so an unmapped name gives a null short key.
			Key2ShortKeyMap.TryGetValue(key, out ret);
			return ret;
		}

		public static string GetKey(string key, bool useShort)
		{
			// The same GetKey rule serves both write and read, which keeps their keys identical
			// for a given useShort value.
			return useShort ? GetShortKey(key) : key;
		}
		
	}
}
