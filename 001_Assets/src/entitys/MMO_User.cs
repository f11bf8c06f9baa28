/*
 * Holds a player character's state, including ids, avatar, position, facing, power, life, display
 * and faction enums, score, parent id, a frame count and three levels, and fills it in two ways.
 * write and read serialize all sixteen fields after the MMO_BaseUser part, using full names or
 * single-letter aliases as the stream's useShortKey flag chooses. ReadJson instead fills a subset
 * of the fields from a JSONObject under its own key names, stopping at the first key it cannot
 * find.
 */
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;

using DALRITRO.Basic.Json;

using com.selritor.moba.entitys;


///
/// MMO角色元素
///
namespace com.selritor.moba.entitys {
	public class MMO_User : MMO_BaseUser {
	
		//玩家ID
		protected int Id;
	//头像
		protected int Avatar;
	//移动坐标X
		protected float X;
	//移动坐标Z
		protected float Z;
	//面向向量X
		protected float Fwdfacex;
	//面向向量Z
		protected float Fwdfacez;
	//技能点
		protected int Power;
	//血量
		protected int Life;
	//显示类型
		protected PlayerDisplay Display;
	//队伍
		protected Faction Faction;
	//积分
		protected int Score;
	//父亲
		protected int Parentid;
	//复活帧数
		protected int Lifeframe;
	//怒气等级
		protected int AttackLv;
	//生命等级
		protected int LifeLv;
	//血池等级
		protected int PowerLv;
		
		public MMO_User():base(){ }
		
			// getter Id
		public int getId(){ return this.Id; }
			// setter Id
		public void setId(int val){ this.Id = (int) val; }
			// getter Avatar
		public int getAvatar(){ return this.Avatar; }
			// setter Avatar
		public void setAvatar(int val){ this.Avatar = (int) val; }
			// getter X
		public float getX(){ return this.X; }
			// setter X
		public void setX(float val){ this.X = (float) val; }
			// getter Z
		public float getZ(){ return this.Z; }
			// setter Z
		public void setZ(float val){ this.Z = (float) val; }
			// getter Fwdfacex
		public float getFwdfacex(){ return this.Fwdfacex; }
			// setter Fwdfacex
		public void setFwdfacex(float val){ this.Fwdfacex = (float) val; }
			// getter Fwdfacez
		public float getFwdfacez(){ return this.Fwdfacez; }
			// setter Fwdfacez
		public void setFwdfacez(float val){ this.Fwdfacez = (float) val; }
			// getter Power
		public int getPower(){ return this.Power; }
			// setter Power
		public void setPower(int val){ this.Power = (int) val; }
			// getter Life
		public int getLife(){ return this.Life; }
			// setter Life
		public void setLife(int val){ this.Life = (int) val; }
			// getter Display
		public PlayerDisplay getDisplay(){ return this.Display; }
			// setter Display
		public void setDisplay(PlayerDisplay val){ this.Display = (PlayerDisplay) val; }
			// getter Faction
		public Faction getFaction(){ return this.Faction; }
			// setter Faction
		public void setFaction(Faction val){ this.Faction = (Faction) val; }
			// getter Score
		public int getScore(){ return this.Score; }
			// setter Score
		public void setScore(int val){ this.Score = (int) val; }
			// getter Parentid
		public int getParentid(){ return this.Parentid; }
			// setter Parentid
		public void setParentid(int val){ this.Parentid = (int) val; }
			// getter Lifeframe
		public int getLifeframe(){ return this.Lifeframe; }
			// setter Lifeframe
		public void setLifeframe(int val){ this.Lifeframe = (int) val; }
			// getter AttackLv
		public int getAttackLv(){ return this.AttackLv; }
			// setter AttackLv
		public void setAttackLv(int val){ this.AttackLv = (int) val; }
			// getter LifeLv
		public int getLifeLv(){ return this.LifeLv; }
			// setter LifeLv
		public void setLifeLv(int val){ this.LifeLv = (int) val; }
			// getter PowerLv
		public int getPowerLv(){ return this.PowerLv; }
			// setter PowerLv
		public void setPowerLv(int val){ this.PowerLv = (int) val; }




		public static void writeEntity(MMO_User entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			bool useShort = writer.useShortKey();
			// base.write runs first so MMO_BaseUser's fields precede these, and read calls
			// base.read at the same point to stay in step.
			base.write(writer);
			writer.writeint ( GetKey("Id", useShort),  Id);
			writer.writeint ( GetKey("Avatar", useShort),  Avatar);
			writer.writefloat ( GetKey("X", useShort),  X);
			writer.writefloat ( GetKey("Z", useShort),  Z);
			writer.writefloat ( GetKey("Fwdfacex", useShort),  Fwdfacex);
			writer.writefloat ( GetKey("Fwdfacez", useShort),  Fwdfacez);
			writer.writeint ( GetKey("Power", useShort),  Power);
			writer.writeint ( GetKey("Life", useShort),  Life);
			// Display and Faction travel as one byte each, so the round trip keeps them only for
			// enum values 0 to 255; read casts the byte back to the enum type.
			writer.writebyte ( GetKey("Display", useShort),  (byte)Display);
			writer.writebyte ( GetKey("Faction", useShort),  (byte)Faction);
			writer.writeint ( GetKey("Score", useShort),  Score);
			writer.writeint ( GetKey("Parentid", useShort),  Parentid);
			writer.writeint ( GetKey("Lifeframe", useShort),  Lifeframe);
			writer.writeint ( GetKey("AttackLv", useShort),  AttackLv);
			writer.writeint ( GetKey("LifeLv", useShort),  LifeLv);
			writer.writeint ( GetKey("PowerLv", useShort),  PowerLv);
		
		}
		
		public static void readEntity(IEntityDataReader reader, MMO_User entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			bool useShort = reader.useShortKey();
		 	base.read(reader);
			Id = reader.readint (GetKey("Id", useShort));
			Avatar = reader.readint (GetKey("Avatar", useShort));
			X = reader.readfloat (GetKey("X", useShort));
			Z = reader.readfloat (GetKey("Z", useShort));
			Fwdfacex = reader.readfloat (GetKey("Fwdfacex", useShort));
			Fwdfacez = reader.readfloat (GetKey("Fwdfacez", useShort));
			Power = reader.readint (GetKey("Power", useShort));
			Life = reader.readint (GetKey("Life", useShort));
			Display = (PlayerDisplay) reader.readbyte (GetKey("Display", useShort));
			Faction = (Faction) reader.readbyte (GetKey("Faction", useShort));
			Score = reader.readint (GetKey("Score", useShort));
			Parentid = reader.readint (GetKey("Parentid", useShort));
			Lifeframe = reader.readint (GetKey("Lifeframe", useShort));
			AttackLv = reader.readint (GetKey("AttackLv", useShort));
			LifeLv = reader.readint (GetKey("LifeLv", useShort));
			PowerLv = reader.readint (GetKey("PowerLv", useShort));
		}


		/// <summary>
		/// Aliases a to p follow declaration order, sixteen letters for sixteen fields; a field
		/// added without an entry here gets a null short key.
		/// </summary>
		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Id", "a"}, //玩家ID
			{"Avatar", "b"}, //头像
			{"X", "c"}, //移动坐标X
			{"Z", "d"}, //移动坐标Z
			{"Fwdfacex", "e"}, //面向向量X
			{"Fwdfacez", "f"}, //面向向量Z
			{"Power", "g"}, //技能点
			{"Life", "h"}, //血量
			{"Display", "i"}, //显示类型
			{"Faction", "j"}, //队伍
			{"Score", "k"}, //积分
			{"Parentid", "l"}, //父亲
			{"Lifeframe", "m"}, //复活帧数
			{"AttackLv", "n"}, //怒气等级
			{"LifeLv", "o"}, //生命等级
			{"PowerLv", "p"}, //血池等级
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			// A name missing from the map returns null, since TryGetValue overwrites the
			// empty-string default.
			Key2ShortKeyMap.TryGetValue(key, out ret);
			return ret;
		}

		public static string GetKey(string key, bool useShort)
		{
			return useShort ? GetShortKey(key) : key;
		}

		/// <summary>
		/// Copies fields from a JSON object in a fixed sequence: id, parent, Faction, Display,
		/// DisplayName, x, y, Fwdfacex, Fwdfacez, LifeLv, PowerLv, then an optional AttackLv,
		/// casting each ValueAsFloat result to the target type. Avatar, Power, Life, Score and
		/// Lifeframe are never set here. The method returns true on every path, including when a
		/// key is missing, so the result does not tell callers how much was read.
		/// </summary>
		public bool ReadJson(JSONObject player)
		{
			bool ret = true;
			JSONObject id = player["id"];
			// A missing key ends the method at that point and later fields keep their previous
			// values; an object without "Faction" sets only Id and Parentid.
			if (id == null) return ret;
			// The float is cast to byte before widening to int, so only ids from 0 to 255 come
			// through intact; 12.7 becomes 12.
			setId((byte)id.ValueAsFloat());
			JSONObject parent = player["parent"];
			if (parent == null) return ret;
			setParentid((byte)parent.ValueAsFloat());
			JSONObject faction = player["Faction"];
			if (faction == null) return ret;
			setFaction((Faction)faction.ValueAsFloat());
			JSONObject display = player["Display"];
			if (display == null) return ret;
			setDisplay((PlayerDisplay)display.ValueAsFloat());
			JSONObject displayName = player["DisplayName"];
			if (displayName == null) return ret;
			// DisplayName is not declared in this class; it receives the JSON value as a string.
			DisplayName = displayName.ValueAsString();
			JSONObject x = player["x"];
			if (x == null) return ret;
			// Coordinates are truncated to whole numbers before being stored in the float fields,
			// so an x of 3.9 becomes 3, while the facing values below keep their fractions.
			setX((int)x.ValueAsFloat());
			JSONObject y = player["y"];
			if (y == null) return ret;
			// The JSON "y" value is stored in Z; there is no Y field.
			setZ((int)y.ValueAsFloat());
			JSONObject fwdfacex = player["Fwdfacex"];
			if (fwdfacex == null) return ret;
			setFwdfacex(fwdfacex.ValueAsFloat());
			JSONObject fwdfacez = player["Fwdfacez"];
			if (fwdfacez == null) return ret;
			setFwdfacez(fwdfacez.ValueAsFloat());
			JSONObject lifeLv = player["LifeLv"];
			if (lifeLv == null) return ret;
			setLifeLv((int)lifeLv.ValueAsFloat());
			JSONObject powerLv = player["PowerLv"];
			if (powerLv == null) return ret;
			setPowerLv((int)powerLv.ValueAsFloat());
			JSONObject attackLv = player["AttackLv"];
			// AttackLv is the only optional key: its absence skips the setter but still falls
			// through to the same return.
			if (attackLv != null)
			{
				setAttackLv((int)attackLv.ValueAsFloat());
			}
			return ret;
		}
		
	}
}
