/*
 * Carries a player id, an Id, three int hashes and a list of LogicObjectHash entries as an
 * SFSMessage. write sends the base message and the five ints, then a nested array in which
 * LogicObjectHash.writeEntity writes each entry into its own item writer. read walks that array
 * the same way and rebuilds the list. Field keys follow useShortKey, either the full names or the
 * letters a to f. s2c_hashError reuses this class as the item type of its own array.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//playerid:											playerid
//Id:										
//globalhash:										int
//turndatahash:										int
//logichash:										int
//logicobjects:										LogicObjectHash[]										LogicObjectHash

public class Req_TurnSyncVarify : SFSMessage
{
	
				protected int Playerid; 
		
				protected int Id; 
		
				protected int Globalhash; 
		
				protected int Turndatahash; 
		
				protected int Logichash; 
		
				/// <summary>
				/// Starts as an empty list so write can iterate and read can Clear it without a
				/// null check. setLogicobjects can replace it, and a null replacement makes both of
				/// them throw.
				/// </summary>
				protected List<LogicObjectHash> Logicobjects = new List<LogicObjectHash>();
				

public Req_TurnSyncVarify()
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


public int getId()
{
	return Id;
}

public void setId(int val)
{
	Id = val;
}


public int getGlobalhash()
{
	return Globalhash;
}

public void setGlobalhash(int val)
{
	Globalhash = val;
}


public int getTurndatahash()
{
	return Turndatahash;
}

public void setTurndatahash(int val)
{
	Turndatahash = val;
}


public int getLogichash()
{
	return Logichash;
}

public void setLogichash(int val)
{
	Logichash = val;
}


public List<LogicObjectHash> getLogicobjects()
{
	return Logicobjects;
}

public void setLogicobjects(List<LogicObjectHash> val)
{
	Logicobjects = val;
}


public static void writeEntity(Req_TurnSyncVarify entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writeint(GetKey("Playerid", useShortKey), this.Playerid);
	writer.writeint(GetKey("Id", useShortKey), this.Id);
	writer.writeint(GetKey("Globalhash", useShortKey), this.Globalhash);
	writer.writeint(GetKey("Turndatahash", useShortKey), this.Turndatahash);
	writer.writeint(GetKey("Logichash", useShortKey), this.Logichash);
	
	// The array writer is created even when the list is empty, giving an array with no items.
	var WriterLogicobject= writer.createArrayWriterByName(GetKey("Logicobjects", useShortKey));
	foreach(var itemLogicobject in this.Logicobjects)
	{
		LogicObjectHash.writeEntity(itemLogicobject, WriterLogicobject.newItemWriter());
	}
	
}

public static void readEntity(IEntityDataReader reader, Req_TurnSyncVarify entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Playerid = (int)reader.readint(GetKey("Playerid", useShortKey));
	Id = (int)reader.readint(GetKey("Id", useShortKey));
	Globalhash = (int)reader.readint(GetKey("Globalhash", useShortKey));
	Turndatahash = (int)reader.readint(GetKey("Turndatahash", useShortKey));
	Logichash = (int)reader.readint(GetKey("Logichash", useShortKey));
	var subLogicobjectReader = reader.getSubArrayReaderByName(GetKey("Logicobjects", useShortKey));
	this.Logicobjects.Clear();
	// A null or empty array skips the loop, leaving Logicobjects empty after the Clear above.
	if(subLogicobjectReader!=null && !subLogicobjectReader.isEmpty())
	{
	
		    // reset comes before the do-while because the first item is read before any moveNext;
		    // the loop stops when moveNext returns false.
		    subLogicobjectReader.reset();
			do
			{
				LogicObjectHash item =new LogicObjectHash();
				LogicObjectHash.readEntity(subLogicobjectReader.getItemReader() , item);
                this.Logicobjects.Add(item);
			}
	        while (subLogicobjectReader.moveNext());
	}
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Playerid","a"},					
{"Id","b"},					
{"Globalhash","c"},					
{"Turndatahash","d"},					
{"Logichash","e"},					
{"Logicobjects","f"},					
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
