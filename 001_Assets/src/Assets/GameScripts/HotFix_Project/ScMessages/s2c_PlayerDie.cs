/*
 * Describes one player's death as a message of nine fields: an id, a position and a facing on the
 * X and Z axes, a long Time, Rebirthcfg, and the name and id of the hitting player. write and read
 * call the SFSMessage base first and then handle each field with the typed call that matches its
 * C# type: writeint, writefloat, writelong or writestring, and their read counterparts. Keys are
 * field names, or the letters "a" to "i" from Key2ShortKeyMap when the writer or reader reports
 * useShortKey. The static writeEntity and readEntity forward to the instance methods.
 */
using System.Collections.Generic;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys {
public class s2c_PlayerDie : SFSMessage {
    protected int Playerid;
    protected float X;
    protected float Z;
    protected float Fwdfacex;
    protected float Fwdfacez;
    /// <summary>
    /// Held as a long, so it is written with writelong and read with readlong, not the int calls.
    /// </summary>
    protected long Time;
    protected int Rebirthcfg;
    /// <summary>
    /// The only reference-type field; it is passed to writestring as is, null included.
    /// </summary>
    protected string HitPlayerName;
    protected int HitPlayerid;

    /// <summary>
    /// Letters follow declaration order, so "Time" maps to "f" and "HitPlayerid" to "i". Renaming a
    /// field means changing its entry here too, or GetKey returns null for it.
    /// </summary>
    protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string> {
        { "Playerid", "a" },
        { "X", "b" },
        { "Z", "c" },
        { "Fwdfacex", "d" },
        { "Fwdfacez", "e" },
        { "Time", "f" },
        { "Rebirthcfg", "g" },
        { "HitPlayerName", "h" },
        { "HitPlayerid", "i" },
    };

    public s2c_PlayerDie(){}

    public int getPlayerid() {
        return Playerid;
    }

    public void setPlayerid(int val) {
        this.Playerid = val;
    }

    public float getX() {
        return X;
    }

    public void setX(float val) {
        this.X = val;
    }

    public float getZ() {
        return Z;
    }

    public void setZ(float val) {
        this.Z = val;
    }

    public float getFwdfacex() {
        return Fwdfacex;
    }

    public void setFwdfacex(float val) {
        this.Fwdfacex = val;
    }

    public float getFwdfacez() {
        return Fwdfacez;
    }

    public void setFwdfacez(float val) {
        this.Fwdfacez = val;
    }

    public long getTime() {
        return Time;
    }

    public void setTime(long val) {
        this.Time = val;
    }

    public int getRebirthcfg() {
        return Rebirthcfg;
    }

    public void setRebirthcfg(int val) {
        this.Rebirthcfg = val;
    }

    public string getHitPlayerName() {
        return HitPlayerName;
    }

    public void setHitPlayerName(string val) {
        this.HitPlayerName = val;
    }

    public int getHitPlayerid() {
        return HitPlayerid;
    }

    public void setHitPlayerid(int val) {
        this.HitPlayerid = val;
    }

    public static void writeEntity(s2c_PlayerDie entity, IEntityDataWriter writer) {
        entity.write(writer);
    }

    /// <summary>
    /// If a field's type changes, both its write call here and its read call below must change to
    /// the matching typed method.
    /// </summary>
    public override void write(IEntityDataWriter writer) {
        bool useShortKey = writer.useShortKey();
        base.write(writer);
        writer.writeint(GetKey("Playerid", useShortKey), this.Playerid);
        writer.writefloat(GetKey("X", useShortKey), this.X);
        writer.writefloat(GetKey("Z", useShortKey), this.Z);
        writer.writefloat(GetKey("Fwdfacex", useShortKey), this.Fwdfacex);
        writer.writefloat(GetKey("Fwdfacez", useShortKey), this.Fwdfacez);
        writer.writelong(GetKey("Time", useShortKey), this.Time);
        writer.writeint(GetKey("Rebirthcfg", useShortKey), this.Rebirthcfg);
        writer.writestring(GetKey("HitPlayerName", useShortKey), this.HitPlayerName);
        writer.writeint(GetKey("HitPlayerid", useShortKey), this.HitPlayerid);
    }

    public static void readEntity(IEntityDataReader reader, s2c_PlayerDie entity) {
        entity.read(reader);
    }

    /// <summary>
    /// Fields are read in the same order and under the same keys that write used, after the base
    /// part.
    /// </summary>
    public override void read(IEntityDataReader reader) {
        bool useShortKey = reader.useShortKey();
        base.read(reader);
        this.Playerid = reader.readint(GetKey("Playerid", useShortKey));
        this.X = reader.readfloat(GetKey("X", useShortKey));
        this.Z = reader.readfloat(GetKey("Z", useShortKey));
        this.Fwdfacex = reader.readfloat(GetKey("Fwdfacex", useShortKey));
        this.Fwdfacez = reader.readfloat(GetKey("Fwdfacez", useShortKey));
        this.Time = reader.readlong(GetKey("Time", useShortKey));
        this.Rebirthcfg = reader.readint(GetKey("Rebirthcfg", useShortKey));
        this.HitPlayerName = reader.readstring(GetKey("HitPlayerName", useShortKey));
        this.HitPlayerid = reader.readint(GetKey("HitPlayerid", useShortKey));
    }

    /// <summary>
    /// Returns null for a name not in the map, since TryGetValue sets the out value to null on a
    /// miss.
    /// </summary>
    public static string GetShortKey(string key){
        string shortKey = string.Empty;
        if (Key2ShortKeyMap.TryGetValue(key, out shortKey)){
        }
        return shortKey;
    }

    /// <summary>
    /// GetKey("Time", false) returns "Time", while GetKey("Time", true) returns "f".
    /// </summary>
    public static string GetKey(string key, bool useShort){
        return !useShort ? key : GetShortKey(key);
    }
}
}
