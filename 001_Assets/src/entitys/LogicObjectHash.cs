/*
 * Carries four integer values for one logic object, an object id plus Transform, Property and
 * Battlestate values, as a serializable message. write and read first let the SFSMessage base
 * handle its own part, then handle these four fields in a fixed order under string keys. Each key
 * is either the field name or, when the writer or reader reports useShortKey, a one-letter alias
 * from Key2ShortKeyMap, so both sides must agree on that setting for a value to be found under the
 * same key.
 */
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;


using com.selritor.moba.entitys;


///
/// 逻辑对象属性
///
namespace com.selritor.moba.entitys {
	public class LogicObjectHash : SFSMessage {
	
		//逻辑对象ID
		protected int Objectid;
	//Transform状态拆包
		protected int Transform;
	//Property状态拆包
		protected int Property;
	//Battlestate拆包
		protected int Battlestate;
		
		public LogicObjectHash():base(){ }
		
			// getter Objectid
		public int getObjectid(){ return this.Objectid; }
			// setter Objectid
		public void setObjectid(int val){ this.Objectid = (int) val; }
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




		public static void writeEntity(LogicObjectHash entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			// The short-key choice is asked of the writer once and then applied to every key
			// written in this call.
			bool useShort = writer.useShortKey();
			base.write(writer);
			writer.writeint ( GetKey("Objectid", useShort),  Objectid);
			writer.writeint ( GetKey("Transform", useShort),  Transform);
			writer.writeint ( GetKey("Property", useShort),  Property);
			writer.writeint ( GetKey("Battlestate", useShort),  Battlestate);
		
		}
		
		public static void readEntity(IEntityDataReader reader, LogicObjectHash entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			bool useShort = reader.useShortKey();
		 	base.read(reader);
			Objectid = reader.readint (GetKey("Objectid", useShort));
			Transform = reader.readint (GetKey("Transform", useShort));
			Property = reader.readint (GetKey("Property", useShort));
			Battlestate = reader.readint (GetKey("Battlestate", useShort));
		}


		/// <summary>
		/// Aliases are assigned a, b, c, d in field order and are only unique within this class;
		/// "a" means Objectid here but names a different field in other messages.
		/// </summary>
		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Objectid", "a"}, //逻辑对象ID
			{"Transform", "b"}, //Transform状态拆包
			{"Property", "c"}, //Property状态拆包
			{"Battlestate", "d"}, //Battlestate拆包
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			// TryGetValue overwrites ret even on a miss, so a name absent from the map yields
			// null, not the empty string it was initialised with.
			Key2ShortKeyMap.TryGetValue(key, out ret);
			return ret;
		}

		public static string GetKey(string key, bool useShort)
		{
			return useShort ? GetShortKey(key) : key;
		}
		
	}
}
