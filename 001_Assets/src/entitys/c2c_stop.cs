/*
 * Carries a player's stop command: position X and Z, facing X and Z, move speed, faction factor
 * and a long time value. write emits the SFSMessage base part and then these eight fields; read
 * takes them back in the same order, using readlong for Time and readfloat or readint elsewhere
 * exactly as write used the matching write calls. Keys are full field names or one-letter aliases
 * depending on the useShortKey flag of the stream in use.
 */
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;


using com.selritor.moba.entitys;


///
/// 主角停止指令
///
namespace com.selritor.moba.entitys {
	/// <summary>
	/// Compared with c2c_move it has no move-direction pair and no adjust flag, so the remaining
	/// fields receive different aliases.
	/// </summary>
	public class c2c_stop : SFSMessage {
	
		//玩家ID
		protected int Playerid;
	//移动坐标X
		protected float X;
	//移动坐标Z
		protected float Z;
	//面向向量X
		protected float Fwdfacex;
	//面向向量Z
		protected float Fwdfacez;
	//移动速度
		protected float Movespeed;
	//队伍因子
		protected int FactionFactor;
	//时间
		protected long Time;
		
		public c2c_stop():base(){ }
		
			// getter Playerid
		public int getPlayerid(){ return this.Playerid; }
			// setter Playerid
		public void setPlayerid(int val){ this.Playerid = (int) val; }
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
			// getter Movespeed
		public float getMovespeed(){ return this.Movespeed; }
			// setter Movespeed
		public void setMovespeed(float val){ this.Movespeed = (float) val; }
			// getter FactionFactor
		public int getFactionFactor(){ return this.FactionFactor; }
			// setter FactionFactor
		public void setFactionFactor(int val){ this.FactionFactor = (int) val; }
			// getter Time
		public long getTime(){ return this.Time; } 
			// setter Time
		public void setTime(long val){ this.Time = (long) val; }




		public static void writeEntity(c2c_stop entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			// The key style comes from the writer, so the same object serializes under names or
			// letters depending on which writer it is given.
			bool useShort = writer.useShortKey();
			base.write(writer);
			writer.writeint ( GetKey("Playerid", useShort),  Playerid);
			writer.writefloat ( GetKey("X", useShort),  X);
			writer.writefloat ( GetKey("Z", useShort),  Z);
			writer.writefloat ( GetKey("Fwdfacex", useShort),  Fwdfacex);
			writer.writefloat ( GetKey("Fwdfacez", useShort),  Fwdfacez);
			writer.writefloat ( GetKey("Movespeed", useShort),  Movespeed);
			writer.writeint ( GetKey("FactionFactor", useShort),  FactionFactor);
			writer.writelong ( GetKey("Time", useShort),  Time);
		
		}
		
		public static void readEntity(IEntityDataReader reader, c2c_stop entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			bool useShort = reader.useShortKey();
		 	base.read(reader);
			Playerid = reader.readint (GetKey("Playerid", useShort));
			X = reader.readfloat (GetKey("X", useShort));
			Z = reader.readfloat (GetKey("Z", useShort));
			Fwdfacex = reader.readfloat (GetKey("Fwdfacex", useShort));
			Fwdfacez = reader.readfloat (GetKey("Fwdfacez", useShort));
			Movespeed = reader.readfloat (GetKey("Movespeed", useShort));
			FactionFactor = reader.readint (GetKey("FactionFactor", useShort));
			Time = reader.readlong (GetKey("Time", useShort));
		}


		/// <summary>
		/// Eight aliases a to h in declaration order; Movespeed is "f" here but "h" in c2c_move,
		/// because c2c_move has two extra direction fields ahead of it.
		/// </summary>
		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Playerid", "a"}, //玩家ID
			{"X", "b"}, //移动坐标X
			{"Z", "c"}, //移动坐标Z
			{"Fwdfacex", "d"}, //面向向量X
			{"Fwdfacez", "e"}, //面向向量Z
			{"Movespeed", "f"}, //移动速度
			{"FactionFactor", "g"}, //队伍因子
			{"Time", "h"}, //时间
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			// On a miss ret becomes null rather than the empty string it started as.
			Key2ShortKeyMap.TryGetValue(key, out ret);
			return ret;
		}

		public static string GetKey(string key, bool useShort)
		{
			// In long-key mode the string literal itself is the key, so a literal edited in write
			// or read must match its map entry, or short mode would look up a missing name and get
			// null.
			return useShort ? GetShortKey(key) : key;
		}
		
	}
}
