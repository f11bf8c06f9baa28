/*
 * Carries an int Id and a list of Req_TurnSyncVarify messages as an SFSMessage, nesting whole
 * messages inside one. write sends the base fields and Id, then an array in which
 * Req_TurnSyncVarify.writeEntity writes each entry. Each item therefore carries its own base
 * fields, hashes and inner LogicObjectHash array. read rebuilds each item the same way.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//id:											int
//info:										Req_TurnSyncVarify[]

public class s2c_hashError : SFSMessage
{
	
				protected int Id; 
		
				protected List<Req_TurnSyncVarify> Info = new List<Req_TurnSyncVarify>();
				

public s2c_hashError()
{
}


public int getId()
{
	return Id;
}

public void setId(int val)
{
	Id = val;
}


public List<Req_TurnSyncVarify> getInfo()
{
	return Info;
}

public void setInfo(List<Req_TurnSyncVarify> val)
{
	Info = val;
}


public static void writeEntity(s2c_hashError entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writeint(GetKey("Id", useShortKey), this.Id);
	
	var WriterInfo= writer.createArrayWriterByName(GetKey("Info", useShortKey));
	foreach(var itemInfo in this.Info)
	{
		// Each nested item names its fields through Req_TurnSyncVarify's own map and the item
		// writer's useShortKey, so the inner short keys a to f are separate from this class's a
		// and b.
		Req_TurnSyncVarify.writeEntity(itemInfo, WriterInfo.newItemWriter());
	}
	
}

public static void readEntity(IEntityDataReader reader, s2c_hashError entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Id = (int)reader.readint(GetKey("Id", useShortKey));
	var subInfoReader = reader.getSubArrayReaderByName(GetKey("Info", useShortKey));
	// Clearing first means a reused object holds only the items from the latest read.
	this.Info.Clear();
	if(subInfoReader!=null && !subInfoReader.isEmpty())
	{
	
		    subInfoReader.reset();
			do
			{
				Req_TurnSyncVarify item =new Req_TurnSyncVarify();
				Req_TurnSyncVarify.readEntity(subInfoReader.getItemReader() , item);
                this.Info.Add(item);
			}
	        while (subInfoReader.moveNext());
	}
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Id","a"},					
{"Info","b"},					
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
