/*
 * Carries a player id, a target id and a GroundModify value as an SFSMessage. write and read run
 * the base message's fields first and then these three ints, always under their full field names.
 * This class neither asks useShortKey nor keeps a short-key map, so its keys stay the same
 * whatever the writer's setting.
 */
using com.selritor.moba.data;
namespace com.selritor.moba.entitys{
//SFSMessage message:
//playerid:											playerid
//targetid:											targetid
//groundModify:										groundModify

public class Req_AddPower : SFSMessage
{
	
				protected int Playerid; 
		
				protected int Targetid; 
		
				protected int GroundModify; 
		

public Req_AddPower()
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


public int getTargetid()
{
	return Targetid;
}

public void setTargetid(int val)
{
	Targetid = val;
}


public int getGroundModify()
{
	return GroundModify;
}

public void setGroundModify(int val)
{
	GroundModify = val;
}


public static void writeEntity(Req_AddPower entity, IEntityDataWriter writer)
{
	entity.write(writer);
}


public override void write(IEntityDataWriter writer)
{
	base.write(writer);
	// read looks up these same exact strings, so renaming one here without changing read loses
	// that value on the way back.
	writer.writeint("Playerid", this.Playerid);
	writer.writeint("Targetid", this.Targetid);
	writer.writeint("GroundModify", this.GroundModify);
	
}
public static void readEntity(IEntityDataReader reader, Req_AddPower entity)
{
	entity.read(reader);
}

public override void read(IEntityDataReader reader)
{
	base.read(reader);
	Playerid = (int)reader.readint("Playerid");
	Targetid = (int)reader.readint("Targetid");
	GroundModify = (int)reader.readint("GroundModify");
	
}
}
}
