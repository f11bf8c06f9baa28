/*
 * Packs one player's input into a message: four integers that are written to an IEntityDataWriter
 * or read from an IEntityDataReader after the SFSMessage base handles its own part. Each field
 * goes under its own name, or under a one-letter key from Key2ShortKeyMap when the writer or
 * reader reports useShortKey, so both ends must agree on that setting. The static writeEntity and
 * readEntity forward to the instance methods, and s2c_turn uses them to nest actions in its array.
 */
using System.Collections.Generic;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys {
public class UserAction : SFSMessage {
    protected int Playerid;
    protected int Buttonclickstate;
    protected int Moveforward;
    protected int Faceforward;

    /// <summary>
    /// Maps each field name to its short key, so "Moveforward" travels as "c". A field added
    /// without an entry here gets a null short key.
    /// </summary>
    protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string> {
        { "Playerid", "a" },
        { "Buttonclickstate", "b" },
        { "Moveforward", "c" },
        { "Faceforward", "d" },
    };

    public UserAction(){}

    public int getPlayerid() {
        return Playerid;
    }

    public void setPlayerid(int val) {
        this.Playerid = val;
    }

    public int getButtonclickstate() {
        return Buttonclickstate;
    }

    public void setButtonclickstate(int val) {
        this.Buttonclickstate = val;
    }

    public int getMoveforward() {
        return Moveforward;
    }

    public void setMoveforward(int val) {
        this.Moveforward = val;
    }

    public int getFaceforward() {
        return Faceforward;
    }

    public void setFaceforward(int val) {
        this.Faceforward = val;
    }

    public static void writeEntity(UserAction entity, IEntityDataWriter writer) {
        entity.write(writer);
    }

    /// <summary>
    /// The base part goes first here, and read also reads the base first, so both sides walk the
    /// same sequence.
    /// </summary>
    public override void write(IEntityDataWriter writer) {
        bool useShortKey = writer.useShortKey();
        base.write(writer);
        writer.writeint(GetKey("Playerid", useShortKey), this.Playerid);
        writer.writeint(GetKey("Buttonclickstate", useShortKey), this.Buttonclickstate);
        writer.writeint(GetKey("Moveforward", useShortKey), this.Moveforward);
        writer.writeint(GetKey("Faceforward", useShortKey), this.Faceforward);
    }

    public static void readEntity(IEntityDataReader reader, UserAction entity) {
        entity.read(reader);
    }

    public override void read(IEntityDataReader reader) {
        bool useShortKey = reader.useShortKey();
        base.read(reader);
        this.Playerid = reader.readint(GetKey("Playerid", useShortKey));
        this.Buttonclickstate = reader.readint(GetKey("Buttonclickstate", useShortKey));
        this.Moveforward = reader.readint(GetKey("Moveforward", useShortKey));
        this.Faceforward = reader.readint(GetKey("Faceforward", useShortKey));
    }

    /// <summary>
    /// On a miss TryGetValue sets the out value to null, so an unknown key returns null, not the
    /// empty string it began with.
    /// </summary>
    public static string GetShortKey(string key){
        string shortKey = string.Empty;
        if (Key2ShortKeyMap.TryGetValue(key, out shortKey)){
        }
        return shortKey;
    }

    public static string GetKey(string key, bool useShort){
        return !useShort ? key : GetShortKey(key);
    }
}
}
