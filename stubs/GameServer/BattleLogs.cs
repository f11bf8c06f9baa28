// Stand-in for the GM tool's battle report page (GMTool/getBattleReport.php?id=<room name>): the server keeps
// the log of each battle it relayed, from its start (the players and the map) with every turn it sent, and the
// page answers it in the JSON form the client's BattleLogReaderForJson reads:
//   {"head": [magic, version, extra, crc32, turn count],
//    "players": [{"id", "parent", "Faction", "Display", "DisplayName", "x", "y", "Fwdfacex", "Fwdfacez",
//                 "LifeLv", "PowerLv", "AttackLv"}, ...],
//    "mapid": map id,
//    "turnDatas": [{"id": turn id, "frame": logic frame that ends the turn,
//                   "act": [{"playerid", "buttonclickstate", "faceforward", "moveforward"}, ...]}, ...]}
// "faceforward" is the direction code alone (the client packs its input serial into the high 16 bits). The reader
// takes players[1] as the one watching (IsMine), whose robots its client drives: the page puts there the first
// player, the one whose client drove the robots in the battle (the roles' logic depends on it).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace GameServer
{
    class BattleLog
    {
        // BattleLogHeader's magic number; the JSON reader's check sum starts at the salt and adds nothing
        private const int MAGIC = 559170115;
        private const int CRC_SALT = 305419024;

        private readonly int mVersion;
        private readonly int mMapId;
        private readonly Seat[] mPlayers;
        private readonly List<(int id, int frame, int[][] acts)> mTurns = new List<(int, int, int[][])>();

        public BattleLog(int version, int mapId, IEnumerable<Seat> players)
        {
            mVersion = version;
            mMapId = mapId;
            var list = players.ToList();
            Seat viewer = list.FirstOrDefault(s => !s.Robot);
            if (viewer != null && list.Count > 1)
            {
                list.Remove(viewer);
                list.Insert(1, viewer);
            }
            mPlayers = list.ToArray();
        }

        /// <summary>Whether the battle is over (the page answers only a finished battle).</summary>
        public bool Over;

        /// <summary>One turn as sent: each act is player id, buttons, move code, face (with the serial).</summary>
        public void AddTurn(int id, int frame, IEnumerable<int[]> acts)
        {
            mTurns.Add((id, frame, acts.ToArray()));
        }

        public string ToJson()
        {
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream))
                {
                    w.WriteStartObject();
                    w.WriteStartArray("head");
                    w.WriteNumberValue(MAGIC);
                    w.WriteNumberValue(mVersion);
                    w.WriteNumberValue(0);
                    w.WriteNumberValue(CRC_SALT);
                    w.WriteNumberValue(mTurns.Count);
                    w.WriteEndArray();
                    w.WriteStartArray("players");
                    foreach (Seat s in mPlayers)
                    {
                        w.WriteStartObject();
                        w.WriteNumber("id", s.Id);
                        w.WriteNumber("parent", s.Parentid);
                        w.WriteNumber("Faction", s.Faction);
                        w.WriteNumber("Display", s.Display);
                        w.WriteString("DisplayName", s.Name);
                        w.WriteNumber("x", s.X);
                        w.WriteNumber("y", s.Z);
                        w.WriteNumber("Fwdfacex", s.Fwdfacex);
                        w.WriteNumber("Fwdfacez", s.Fwdfacez);
                        w.WriteNumber("LifeLv", s.LifeLv);
                        w.WriteNumber("PowerLv", s.PowerLv);
                        w.WriteNumber("AttackLv", s.AttackLv);
                        w.WriteEndObject();
                    }
                    w.WriteEndArray();
                    w.WriteNumber("mapid", mMapId);
                    w.WriteStartArray("turnDatas");
                    foreach (var turn in mTurns)
                    {
                        w.WriteStartObject();
                        w.WriteNumber("id", turn.id);
                        w.WriteNumber("frame", turn.frame);
                        w.WriteStartArray("act");
                        foreach (int[] act in turn.acts)
                        {
                            w.WriteStartObject();
                            w.WriteNumber("playerid", act[0]);
                            w.WriteNumber("buttonclickstate", act[1]);
                            w.WriteNumber("moveforward", act[2]);
                            w.WriteNumber("faceforward", act[3] & 0xFFFF);
                            w.WriteEndObject();
                        }
                        w.WriteEndArray();
                        w.WriteEndObject();
                    }
                    w.WriteEndArray();
                    w.WriteEndObject();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }

    /// <summary>The logs of the battles relayed, by room name (the client's battle token).</summary>
    class BattleLogs
    {
        private readonly Dictionary<string, BattleLog> mLogs = new Dictionary<string, BattleLog>();

        public void Add(string roomName, BattleLog log)
        {
            mLogs[roomName] = log;
        }

        /// <summary>The JSON of a finished battle, or null.</summary>
        public string Find(string roomName)
        {
            BattleLog log;
            if (roomName == null || !mLogs.TryGetValue(roomName, out log) || !log.Over)
            {
                return null;
            }
            return log.ToJson();
        }
    }
}
