/*
 * Pairs a player id with a nested UserAction and serializes both after the SFSMessage base part:
 * the id as an integer under its key, the action through UserAction's own writeEntity and
 * readEntity on a sub-writer or sub-reader named by the Act key.
 */
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;


using com.selritor.moba.entitys;


///
/// 行动请求
///
namespace com.selritor.moba.entitys {
	public class Req_Action : SFSMessage {
	
		//玩家ID
		protected int Playerid;
	//动作数据
		protected UserAction Act = new UserAction();
		
		/// <summary>
		/// The Act field starts as a new UserAction, so a freshly built message already has an
		/// action object for read to fill.
		/// </summary>
		public Req_Action():base(){ }
		
			// getter Playerid
		public int getPlayerid(){ return this.Playerid; }
			// setter Playerid
		public void setPlayerid(int val){ this.Playerid = (int) val; }
			// getter Act
		public UserAction getAct(){ return this.Act; }
			// setter Act
		public void setAct(UserAction val){ this.Act = (UserAction) val; }




		public static void writeEntity(Req_Action entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			bool useShort = writer.useShortKey();
			base.write(writer);
			writer.writeint ( GetKey("Playerid", useShort),  Playerid);
			UserAction.writeEntity(Act, writer.createSubWriterByName(GetKey("Act", useShort)));
		}
		
		public static void readEntity(IEntityDataReader reader, Req_Action entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			bool useShort = reader.useShortKey();
		 	base.read(reader);
			Playerid = reader.readint (GetKey("Playerid", useShort));
			// read hands the existing Act object to UserAction.readEntity to populate rather than
			// replacing it, so the data lands in whichever instance setAct last stored.
			UserAction.readEntity(reader.getSubReaderByName(GetKey("Act", useShort)), Act);
		}


		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Playerid", "a"}, //玩家ID
			{"Act", "b"}, //动作数据
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			Key2ShortKeyMap.TryGetValue(key, out ret);
			return ret;
		}

		public static string GetKey(string key, bool useShort)
		{
			return useShort ? GetShortKey(key) : key;
		}
		
	}
}
