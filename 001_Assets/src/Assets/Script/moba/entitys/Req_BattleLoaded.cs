/*
 * Carries one player id as an SFSMessage. write and read first handle the base message's fields,
 * then store or fetch the id under "Playerid" or, when the writer or reader reports useShortKey,
 * under its short key "a".
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//playerid:											playerid

public class Req_BattleLoaded : SFSMessage
{
	
				protected int Playerid; 
		

public Req_BattleLoaded()
{
}


public int getPlayerid()
{
	return Playerid;
}

public void setPlayerid(int val)
{
	Playerid = val;
}


public static void writeEntity(Req_BattleLoaded entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	// Writer and reader must agree on useShortKey, since a value written under "a" is not found
	// under "Playerid".
	writer.writeint(GetKey("Playerid", useShortKey), this.Playerid);
	
}

public static void readEntity(IEntityDataReader reader, Req_BattleLoaded entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Playerid = (int)reader.readint(GetKey("Playerid", useShortKey));
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Playerid","a"},					
};

public static string GetShortKey(string key)
{
	string shortKey=string.Empty;
	// A key missing from the map makes TryGetValue set shortKey to null, which GetShortKey then
	// returns.
	if(Key2ShortKeyMap.TryGetValue(key, out shortKey))
	{
		
	} 
	return shortKey;
}


public static string GetKey(string key, bool useShort)
{
    return useShort ? GetShortKey(key) : key;
}

}
}
