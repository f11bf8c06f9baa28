/*
 * Carries a long T, an int Duration and an int Delayminlimit as an SFSMessage. It writes and reads
 * them after the base message's fields, under full names or the letters a, b and c, as useShortKey
 * selects.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//T:											long
//duration:											int
//delayminlimit:									int					250

public class s2c_BattleStart : SFSMessage
{
	
				protected long T; 
		
				protected int Duration; 
		
				/// <summary>
				/// Starts at 250 in every new instance, so a sender that never calls
				/// setDelayminlimit still writes 250.
				/// </summary>
				protected int Delayminlimit = 250; 
		

public s2c_BattleStart()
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


public int getDuration()
{
	return Duration;
}

public void setDuration(int val)
{
	Duration = val;
}


public int getDelayminlimit()
{
	return Delayminlimit;
}

public void setDelayminlimit(int val)
{
	Delayminlimit = val;
}


public static void writeEntity(s2c_BattleStart entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writelong(GetKey("T", useShortKey), this.T);
	writer.writeint(GetKey("Duration", useShortKey), this.Duration);
	writer.writeint(GetKey("Delayminlimit", useShortKey), this.Delayminlimit);
	
}

public static void readEntity(IEntityDataReader reader, s2c_BattleStart entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	T = (long)reader.readlong(GetKey("T", useShortKey));
	Duration = (int)reader.readint(GetKey("Duration", useShortKey));
	// read overwrites the 250 default with the value found under the key, so a received message
	// holds the sender's value, not the local default.
	Delayminlimit = (int)reader.readint(GetKey("Delayminlimit", useShortKey));
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"T","a"},					
{"Duration","b"},					
{"Delayminlimit","c"},					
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
