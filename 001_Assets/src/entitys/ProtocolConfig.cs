/*
 * Holds the protocol settings exchanged as a message: an integer protocol version that starts at 1
 * and an integer Useshortkey flag that starts at 0. Both are serialized after the SFSMessage base
 * part, under full or one-letter keys chosen by the stream's useShortKey rather than by the
 * Useshortkey field itself.
 */
using System;
using System.Collections.Generic;

using com.selritor.moba;
using com.selritor.moba.data;


using com.selritor.moba.entitys;


///
/// 协议配置元素
///
namespace com.selritor.moba.entitys {
	public class ProtocolConfig : SFSMessage {
	
		//协议版本
		protected int Protocolversion = 1;
	//是否启用命令缩写
		protected int Useshortkey;
	
		//协议版本
		public static readonly string Version = "1.0";
		
		/// <summary>
		/// A freshly constructed config reports version 1 until read or setProtocolversion replaces
		/// it.
		/// </summary>
		public ProtocolConfig():base(){ }
		
			// getter Protocolversion
		public int getProtocolversion(){ return this.Protocolversion; }
			// setter Protocolversion
		public void setProtocolversion(int val){ this.Protocolversion = (int) val; }
			// getter Useshortkey
		public int getUseshortkey(){ return this.Useshortkey; }
			// setter Useshortkey
		public void setUseshortkey(int val){ this.Useshortkey = (int) val; }




		public static void writeEntity(ProtocolConfig entity, IEntityDataWriter writer) {
			entity.write(writer);
		}
		public override void write(IEntityDataWriter writer)
		{
			
			bool useShort = writer.useShortKey();
			base.write(writer);
			// The static Version string is not part of the message; only these two integers are
			// written here and read back below.
			writer.writeint ( GetKey("Protocolversion", useShort),  Protocolversion);
			writer.writeint ( GetKey("Useshortkey", useShort),  Useshortkey);
		
		}
		
		public static void readEntity(IEntityDataReader reader, ProtocolConfig entity) {
			entity.read(reader);
		}
		public override void read(IEntityDataReader reader)
		{
			
			bool useShort = reader.useShortKey();
		 	base.read(reader);
			Protocolversion = reader.readint (GetKey("Protocolversion", useShort));
			Useshortkey = reader.readint (GetKey("Useshortkey", useShort));
		}


		protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
		{
			{"Protocolversion", "a"}, //协议版本
			{"Useshortkey", "b"}, //是否启用命令缩写
		};

		public static string GetShortKey(string key)
		{
			string ret = string.Empty;
			// A name not in the map comes back as null, because TryGetValue overwrites the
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
