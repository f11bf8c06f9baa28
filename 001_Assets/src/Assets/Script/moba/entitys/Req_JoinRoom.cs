/*
 * Carries a player name and six int values, Model, Head, Body, Footer, Hand and Weapon, as an
 * SFSMessage. write puts the base message's fields first and then these seven in declaration
 * order, and read takes them back in that order. Each key goes through GetKey, which keeps the
 * full field name or swaps in a letter from a to g when useShortKey is true.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//playername:											string
//model:											int
//head:											int
//body:											int
//footer:											int
//hand:											int
//weapon:											int

public class Req_JoinRoom : SFSMessage
{
	
				protected string Playername; 
		
				protected int Model; 
		
				protected int Head; 
		
				protected int Body; 
		
				protected int Footer; 
		
				protected int Hand; 
		
				protected int Weapon; 
		

public Req_JoinRoom()
{
}


public string getPlayername()
{
	return Playername;
}

public void setPlayername(string val)
{
	Playername = val;
}


public int getModel()
{
	return Model;
}

public void setModel(int val)
{
	Model = val;
}


public int getHead()
{
	return Head;
}

public void setHead(int val)
{
	Head = val;
}


public int getBody()
{
	return Body;
}

public void setBody(int val)
{
	Body = val;
}


public int getFooter()
{
	return Footer;
}

public void setFooter(int val)
{
	Footer = val;
}


public int getHand()
{
	return Hand;
}

public void setHand(int val)
{
	Hand = val;
}


public int getWeapon()
{
	return Weapon;
}

public void setWeapon(int val)
{
	Weapon = val;
}


public static void writeEntity(Req_JoinRoom entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writestring(GetKey("Playername", useShortKey), this.Playername);
	writer.writeint(GetKey("Model", useShortKey), this.Model);
	writer.writeint(GetKey("Head", useShortKey), this.Head);
	writer.writeint(GetKey("Body", useShortKey), this.Body);
	writer.writeint(GetKey("Footer", useShortKey), this.Footer);
	writer.writeint(GetKey("Hand", useShortKey), this.Hand);
	writer.writeint(GetKey("Weapon", useShortKey), this.Weapon);
	
}

public static void readEntity(IEntityDataReader reader, Req_JoinRoom entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Playername = (string)reader.readstring(GetKey("Playername", useShortKey));
	Model = (int)reader.readint(GetKey("Model", useShortKey));
	Head = (int)reader.readint(GetKey("Head", useShortKey));
	Body = (int)reader.readint(GetKey("Body", useShortKey));
	Footer = (int)reader.readint(GetKey("Footer", useShortKey));
	Hand = (int)reader.readint(GetKey("Hand", useShortKey));
	Weapon = (int)reader.readint(GetKey("Weapon", useShortKey));
	
}

/// <summary>
/// Seven entries, one per field, run from a for Playername up to g for Weapon. A field added to
/// write and read but not here would get a null short key from GetShortKey.
/// </summary>
protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Playername","a"},					
{"Model","b"},					
{"Head","c"},					
{"Body","d"},					
{"Footer","e"},					
{"Hand","f"},					
{"Weapon","g"},					
};

/// <summary>
/// Lookups run on the static map shared by all instances, and a key absent from it returns null
/// because TryGetValue resets shortKey on a miss.
/// </summary>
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
    // Example: GetKey("Footer", true) returns "e", while GetKey("Footer", false) returns "Footer"
    // unchanged.
    return useShort ? GetShortKey(key) : key;
}

}
}
