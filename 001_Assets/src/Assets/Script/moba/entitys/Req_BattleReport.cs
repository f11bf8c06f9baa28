/*
 * Carries a player id, two float values named Owner and Enemy, and three int values Netmax, Netmin
 * and Netavg as an SFSMessage. write emits the base message and then the six fields in declaration
 * order, and read fetches them back the same way, casting each result to the field's type. Every
 * key passes through GetKey, so the same field is named either by its full name or by a letter
 * from a to f, depending on useShortKey.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//playerid:											playerid
//owner:											float
//enemy:											float
//netmax:											int
//netmin:											int
//netavg:											int

public class Req_BattleReport : SFSMessage
{
	
				protected int Playerid; 
		
				protected float Owner; 
		
				protected float Enemy; 
		
				protected int Netmax; 
		
				protected int Netmin; 
		
				protected int Netavg; 
		

public Req_BattleReport()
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


public float getOwner()
{
	return Owner;
}

public void setOwner(float val)
{
	Owner = val;
}


public float getEnemy()
{
	return Enemy;
}

public void setEnemy(float val)
{
	Enemy = val;
}


public int getNetmax()
{
	return Netmax;
}

public void setNetmax(int val)
{
	Netmax = val;
}


public int getNetmin()
{
	return Netmin;
}

public void setNetmin(int val)
{
	Netmin = val;
}


public int getNetavg()
{
	return Netavg;
}

public void setNetavg(int val)
{
	Netavg = val;
}


public static void writeEntity(Req_BattleReport entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writeint(GetKey("Playerid", useShortKey), this.Playerid);
	writer.writefloat(GetKey("Owner", useShortKey), this.Owner);
	writer.writefloat(GetKey("Enemy", useShortKey), this.Enemy);
	writer.writeint(GetKey("Netmax", useShortKey), this.Netmax);
	writer.writeint(GetKey("Netmin", useShortKey), this.Netmin);
	writer.writeint(GetKey("Netavg", useShortKey), this.Netavg);
	
}

public static void readEntity(IEntityDataReader reader, Req_BattleReport entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Playerid = (int)reader.readint(GetKey("Playerid", useShortKey));
	Owner = (float)reader.readfloat(GetKey("Owner", useShortKey));
	Enemy = (float)reader.readfloat(GetKey("Enemy", useShortKey));
	Netmax = (int)reader.readint(GetKey("Netmax", useShortKey));
	Netmin = (int)reader.readint(GetKey("Netmin", useShortKey));
	Netavg = (int)reader.readint(GetKey("Netavg", useShortKey));
	
}

/// <summary>
/// Letters follow field order, a for Playerid through f for Netavg. The side that reads this
/// message must map the same names to the same letters, so reordering or renaming an entry changes
/// the keys written.
/// </summary>
protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Playerid","a"},					
{"Owner","b"},					
{"Enemy","c"},					
{"Netmax","d"},					
{"Netmin","e"},					
{"Netavg","f"},					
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
    // With useShort false the name passes through untouched: GetKey("Owner", false) returns
    // "Owner", while GetKey("Owner", true) returns "b".
    return useShort ? GetShortKey(key) : key;
}

}
}
