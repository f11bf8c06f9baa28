/*
 * Carries two strings, ErrorCode and Reqiestid, as an SFSMessage. write and read handle the base
 * message first and then the two strings through writestring and readstring, keyed by full name
 * or, when useShortKey is set, by "a" and "b".
 */
using com.selritor.moba.data;
using System.Collections.Generic;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//Errorcode:											string
//Reqiestid:										string

public class s2c_error : SFSMessage
{
	
				/// <summary>
				/// Both fields start as null, so a message sent without calling either setter
				/// passes null strings to writestring.
				/// </summary>
				protected string ErrorCode; 
		
				protected string Reqiestid; 
		

public s2c_error()
{
}


public string getErrorCode()
{
	return ErrorCode;
}

public void setErrorCode(string val)
{
	ErrorCode = val;
}


public string getReqiestid()
{
	return Reqiestid;
}

public void setReqiestid(string val)
{
	Reqiestid = val;
}


public static void writeEntity(s2c_error entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	var useShortKey = writer.useShortKey();
	base.write(writer);
	writer.writestring(GetKey("ErrorCode", useShortKey), this.ErrorCode);
	writer.writestring(GetKey("Reqiestid", useShortKey), this.Reqiestid);
	
}

public static void readEntity(IEntityDataReader reader, s2c_error entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	var useShortKey = reader.useShortKey();
	base.read(reader);
	ErrorCode = (string)reader.readstring(GetKey("ErrorCode", useShortKey));
	Reqiestid = (string)reader.readstring(GetKey("Reqiestid", useShortKey));
	
}

/// <summary>
/// ErrorCode maps to "a" and Reqiestid to "b". With short keys off, the full keys are the exact
/// strings "ErrorCode" and "Reqiestid", so the other side must use the same strings.
/// </summary>
protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string>()
{
{"ErrorCode","a"},					
{"Reqiestid","b"},					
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
