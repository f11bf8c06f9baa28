/*
 * Carries five integer results for one user as a message, moved to and from an IEntityDataWriter
 * or IEntityDataReader after the SFSMessage base writes or reads its own part. Keys are the field
 * names, or their one-letter forms from Key2ShortKeyMap when the writer or reader reports
 * useShortKey. The static writeEntity and readEntity simply call the instance write and read.
 */
using System.Collections.Generic;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys {
public class UserBattleStat : SFSMessage {
    protected int Id;
    protected int Score;
    protected int Points;
    protected int AttKillCount;
    protected int SkillKillCount;

    /// <summary>
    /// Short keys run "a" to "e" in field order, so "SkillKillCount" is sent as "e". Keep an entry
    /// for every serialized field, or its short key is null.
    /// </summary>
    protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string> {
        { "Id", "a" },
        { "Score", "b" },
        { "Points", "c" },
        { "AttKillCount", "d" },
        { "SkillKillCount", "e" },
    };

    public UserBattleStat(){}

    public int getId() {
        return Id;
    }

    public void setId(int val) {
        this.Id = val;
    }

    public int getScore() {
        return Score;
    }

    public void setScore(int val) {
        this.Score = val;
    }

    public int getPoints() {
        return Points;
    }

    public void setPoints(int val) {
        this.Points = val;
    }

    public int getAttKillCount() {
        return AttKillCount;
    }

    public void setAttKillCount(int val) {
        this.AttKillCount = val;
    }

    public int getSkillKillCount() {
        return SkillKillCount;
    }

    public void setSkillKillCount(int val) {
        this.SkillKillCount = val;
    }

    public static void writeEntity(UserBattleStat entity, IEntityDataWriter writer) {
        entity.write(writer);
    }

    /// <summary>
    /// The short-key choice is taken from the writer once, and every field key below is built with
    /// it.
    /// </summary>
    public override void write(IEntityDataWriter writer) {
        bool useShortKey = writer.useShortKey();
        base.write(writer);
        writer.writeint(GetKey("Id", useShortKey), this.Id);
        writer.writeint(GetKey("Score", useShortKey), this.Score);
        writer.writeint(GetKey("Points", useShortKey), this.Points);
        writer.writeint(GetKey("AttKillCount", useShortKey), this.AttKillCount);
        writer.writeint(GetKey("SkillKillCount", useShortKey), this.SkillKillCount);
    }

    public static void readEntity(IEntityDataReader reader, UserBattleStat entity) {
        entity.read(reader);
    }

    /// <summary>
    /// Each read uses the same GetKey call as the matching write, so a message written with short
    /// keys must be read by a reader that also reports useShortKey.
    /// </summary>
    public override void read(IEntityDataReader reader) {
        bool useShortKey = reader.useShortKey();
        base.read(reader);
        this.Id = reader.readint(GetKey("Id", useShortKey));
        this.Score = reader.readint(GetKey("Score", useShortKey));
        this.Points = reader.readint(GetKey("Points", useShortKey));
        this.AttKillCount = reader.readint(GetKey("AttKillCount", useShortKey));
        this.SkillKillCount = reader.readint(GetKey("SkillKillCount", useShortKey));
    }

    /// <summary>
    /// An unknown name yields null because TryGetValue resets the out value on a miss.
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
