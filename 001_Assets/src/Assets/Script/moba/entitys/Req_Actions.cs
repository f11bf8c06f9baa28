/*
 * Carries a player id and a list of UserAction entries as an SFSMessage, turning them into keyed
 * fields and back. write and read handle the base message first. They then name each field by its
 * full name or, when useShortKey is true, by its one-letter key from Key2ShortKeyMap. The actions
 * travel as a nested array with one item writer per entry.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//playerid:											playerid
//Acts:										UserAction[]										UserAction

public class Req_Actions : SFSMessage
{
	
				protected int Playerid; 
		
				protected List<UserAction> Acts = new List<UserAction>();
				

public Req_Actions()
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


public List<UserAction> getActs()
{
	return Acts;
}

public void setActs(List<UserAction> val)
{
	Acts = val;
}


public static void writeEntity(Req_Actions entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writeint(GetKey("Playerid", useShortKey), this.Playerid);
	
	// An empty list still creates the array, with no items in it; a null Acts makes the foreach
	// throw.
	var WritertAct= writer.createArrayWriterByName(GetKey("Acts", useShortKey));
	foreach(var itemAct in this.Acts)
	{
		UserAction.writeEntity(itemAct, WritertAct.newItemWriter());
	}
	
}

public static void readEntity(IEntityDataReader reader, Req_Actions entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Playerid = (int)reader.readint(GetKey("Playerid", useShortKey));
	var subActReader = reader.getSubArrayReaderByName(GetKey("Acts", useShortKey));
	// Clearing in place also empties any list given through setActs; a missing or empty array
	// leaves Acts empty.
	this.Acts.Clear();
	if(subActReader!=null && !subActReader.isEmpty())
	{
	
		    subActReader.reset();
			do
			{
				UserAction item =new UserAction();
				UserAction.readEntity(subActReader.getItemReader() , item);
                this.Acts.Add(item);
			}
	        while (subActReader.moveNext());
	}
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Playerid","a"},					
{"Acts","b"},					
};

public static string GetShortKey(string key)
{
	string shortKey=string.Empty;
	// On a miss TryGetValue overwrites shortKey with null, so an unmapped key yields null rather
	// than the empty string.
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
