/*
 * Carries a single long value T as an SFSMessage. write sends the base message and then T through
 * writelong, and read fetches it with readlong after the base fields, under "T" or, with
 * useShortKey on, under "a".
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//T:											long

public class s2c_BattleOver : SFSMessage
{
	
				protected long T; 
		

public s2c_BattleOver()
{
}


public long getT()
{
	return T;
}

public void setT(long val)
{
	T = val;
}


public static void writeEntity(s2c_BattleOver entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writelong(GetKey("T", useShortKey), this.T);
	
}

public static void readEntity(IEntityDataReader reader, s2c_BattleOver entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	// readlong must find the key the writer used, so both sides need the same useShortKey setting
	// for T to come back.
	T = (long)reader.readlong(GetKey("T", useShortKey));
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"T","a"},					
};

public static string GetShortKey(string key)
{
	string shortKey=string.Empty;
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
