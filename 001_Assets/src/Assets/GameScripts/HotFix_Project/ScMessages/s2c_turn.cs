/*
 * Groups an id, a list of UserAction entries and a Frame number into one message. write sends Id,
 * then each action through its own item writer from an array writer, then Frame. read follows that
 * order and rebuilds the list from a sub-array reader. Keys are field names, or "a" to "c" when
 * useShortKey is set.
 */
using System.Collections.Generic;
using com.selritor.moba.data;

namespace com.selritor.moba.entitys {
public class s2c_turn : SFSMessage {
    protected int Id;
    /// <summary>
    /// Starts as an empty list, so a new message writes an empty array, not nothing.
    /// </summary>
    protected List<UserAction> Act = new List<UserAction>();
    protected int Frame;

    protected static Dictionary<string, string> Key2ShortKeyMap = new Dictionary<string, string> {
        { "Id", "a" },
        { "Act", "b" },
        { "Frame", "c" },
    };

    public s2c_turn(){}

    public int getId() {
        return Id;
    }

    public void setId(int val) {
        this.Id = val;
    }

    /// <summary>
    /// Returns the stored list itself, so actions a caller adds here are written by the next write.
    /// </summary>
    public List<UserAction> getAct() {
        return Act;
    }

    public void setAct(List<UserAction> val) {
        this.Act = val;
    }

    public int getFrame() {
        return Frame;
    }

    public void setFrame(int val) {
        this.Frame = val;
    }

    public static void writeEntity(s2c_turn entity, IEntityDataWriter writer) {
        entity.write(writer);
    }

    public override void write(IEntityDataWriter writer) {
        bool useShortKey = writer.useShortKey();
        base.write(writer);
        writer.writeint(GetKey("Id", useShortKey), this.Id);
        // Each action gets a fresh item writer from newItemWriter, so three actions produce three
        // items under the "Act" key.
        var wActItemWriter = writer.createArrayWriterByName(GetKey("Act", useShortKey));
        foreach (var item in this.Act) {
            UserAction.writeEntity(item, wActItemWriter.newItemWriter());
        }
        writer.writeint(GetKey("Frame", useShortKey), this.Frame);
    }

    public static void readEntity(IEntityDataReader reader, s2c_turn entity) {
        entity.read(reader);
    }

    public override void read(IEntityDataReader reader) {
        bool useShortKey = reader.useShortKey();
        base.read(reader);
        this.Id = reader.readint(GetKey("Id", useShortKey));
        var rActReader = reader.getSubArrayReaderByName(GetKey("Act", useShortKey));
        // Cleared first so reading into a reused message replaces the old actions instead of
        // appending to them.
        this.Act.Clear();
        // A missing or empty array leaves Act empty; reset moves the reader back to the first
        // item.
        if (rActReader != null && !rActReader.isEmpty()) {
            rActReader.reset();
            // The do-while reads the current item before calling moveNext, so an array of three
            // items yields three new UserAction objects, added in order.
            do {
                var rActTmpItem = new UserAction();
                UserAction.readEntity(rActReader.getItemReader(), rActTmpItem);
                this.Act.Add(rActTmpItem);
            } while (rActReader.moveNext());
        }
        this.Frame = reader.readint(GetKey("Frame", useShortKey));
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
