/*
 * An SFSMessage with no fields of its own: write and read only pass the writer or reader on to the
 * base message, and the key map is empty.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:


public class Resp_BattleLoaded : SFSMessage
{
	


public Resp_BattleLoaded()
{
}


public static void writeEntity(Resp_BattleLoaded entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	base.write(writer);
	
}

public static void readEntity(IEntityDataReader reader, Resp_BattleLoaded entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	base.read(reader);
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
};

public static string GetShortKey(string key)
{
	string shortKey=string.Empty;
	// With the empty map every lookup misses, so GetShortKey returns null for any key.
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
