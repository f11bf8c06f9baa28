/*
 * A message with no fields of its own: write and read pass straight to the SFSMessage base, so
 * only the base part goes over the wire.
 */
using System.Collections.Generic;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys {
public class s2c_startLoading : SFSMessage {
    /// <summary>
    /// Empty, so GetShortKey returns null for any name, and GetKey with useShort set also returns
    /// null.
    /// </summary>
    protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string> {
    };

    public s2c_startLoading() {
    }

    public static void writeEntity(s2c_startLoading entity, IEntityDataWriter writer) {
        entity.write(writer);
    }

    public override void write(IEntityDataWriter writer) {
        base.write(writer);
    }

    public static void readEntity(IEntityDataReader reader, s2c_startLoading entity) {
        entity.read(reader);
    }

    public override void read(IEntityDataReader reader) {
        base.read(reader);
    }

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
