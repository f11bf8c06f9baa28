/*
 * Carries two ints, Blue and Red, and a list of UserBattleStat entries as an SFSMessage. write
 * sends the base message and the two ints, then a nested array whose entries
 * UserBattleStat.writeEntity fills one item writer at a time. read does the reverse and builds a
 * fresh UserBattleStat per array item. Keys are the full names or a, b and c, as useShortKey
 * decides.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//blue:											int
//red:											int
//result:										UserBattleStat[]										UserBattleStat

public class s2c_BattleResult : SFSMessage
{
	
				protected int Blue; 
		
				protected int Red; 
		
				protected List<UserBattleStat> Result = new List<UserBattleStat>();
				

public s2c_BattleResult()
{
}


public int getBlue()
{
	return Blue;
}

public void setBlue(int val)
{
	Blue = val;
}


public int getRed()
{
	return Red;
}

public void setRed(int val)
{
	Red = val;
}


public List<UserBattleStat> getResult()
{
	return Result;
}

/// <summary>
/// Replaces the list reference, so the caller's own list is what write later sends and what read
/// later clears.
/// </summary>
public void setResult(List<UserBattleStat> val)
{
	Result = val;
}


public static void writeEntity(s2c_BattleResult entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writeint(GetKey("Blue", useShortKey), this.Blue);
	writer.writeint(GetKey("Red", useShortKey), this.Red);
	
	var WriterResult= writer.createArrayWriterByName(GetKey("Result", useShortKey));
	foreach(var itemResult in this.Result)
	{
		UserBattleStat.writeEntity(itemResult, WriterResult.newItemWriter());
	}
	
}

public static void readEntity(IEntityDataReader reader, s2c_BattleResult entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Blue = (int)reader.readint(GetKey("Blue", useShortKey));
	Red = (int)reader.readint(GetKey("Red", useShortKey));
	var subResultReader = reader.getSubArrayReaderByName(GetKey("Result", useShortKey));
	// Without this Clear, a second read into the same object would append to the entries of the
	// first.
	this.Result.Clear();
	if(subResultReader!=null && !subResultReader.isEmpty())
	{
	
		    subResultReader.reset();
			do
			{
				// A new object per item keeps each list entry separate; readEntity fills it from
				// the current item reader.
				UserBattleStat item =new UserBattleStat();
				UserBattleStat.readEntity(subResultReader.getItemReader() , item);
                this.Result.Add(item);
			}
	        while (subResultReader.moveNext());
	}
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Blue","a"},					
{"Red","b"},					
{"Result","c"},					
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
