/*
 * Carries a player id, an Id, a GMCommand value and two strings, Token and Reason, as an
 * SFSMessage. write sends the base message and then each field under its full or one-letter key,
 * as useShortKey picks, and read restores them in the same order. The command is the only field
 * that changes form on the way: it leaves as a byte and comes back as a GMCommand.
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//playerid:											playerid
//Id:										
//Command:											byte										GMCommand
//token:											string
//reason:											string

public class Req_GMCoommand : SFSMessage
{
	
				protected int Playerid; 
		
				protected int Id; 
		
				protected GMCommand Command; 
		
				protected string Token; 
		
				protected string Reason; 
		

public Req_GMCoommand()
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


public GMCommand getCommand()
{
	return Command;
}

public void setCommand(GMCommand val)
{
	Command = val;
}


public string getToken()
{
	return Token;
}

public void setToken(string val)
{
	Token = val;
}


public string getReason()
{
	return Reason;
}

public void setReason(string val)
{
	Reason = val;
}


public static void writeEntity(Req_GMCoommand entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writeint(GetKey("Playerid", useShortKey), this.Playerid);
	writer.writeint(GetKey("Id", useShortKey), this.Id);
	// Casting to byte keeps only the low eight bits, so only GMCommand values from 0 to 255
	// survive the round trip through read.
	writer.writebyte(GetKey("Command", useShortKey), (byte)this.Command);		
	writer.writestring(GetKey("Token", useShortKey), this.Token);
	writer.writestring(GetKey("Reason", useShortKey), this.Reason);
	
}

public static void readEntity(IEntityDataReader reader, Req_GMCoommand entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	Playerid = (int)reader.readint(GetKey("Playerid", useShortKey));
	Id = (int)reader.readint(GetKey("Id", useShortKey));
	// The byte read back is cast straight to GMCommand with no range check, so a byte with no
	// named member still yields a GMCommand holding that number.
	Command = (GMCommand)reader.readbyte(GetKey("Command", useShortKey));	
	Token = (string)reader.readstring(GetKey("Token", useShortKey));
	Reason = (string)reader.readstring(GetKey("Reason", useShortKey));
	
}

protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"Playerid","a"},					
{"Id","b"},					
{"Command","c"},					
{"Token","d"},					
{"Reason","e"},					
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
