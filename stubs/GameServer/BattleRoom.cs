// Stand-in for the SmartFox battle server's room extension: a battle of 2 x model players, in lockstep.
//  - Waiting: players log in and are seated (alternately blue and red) and join; after the match wait
//    (at once for the tutorial) the free seats get robot users whose parent is a player of the room:
//    that player's client drives them. Every user is a room user with the variables MMO_User reads.
//  - Loading: s2c_startLoading; each player's c2c_BattleLoaded is passed to the room, with one for each
//    of its robots; when every player has loaded, s2c_BattleStart.
//  - Running: s2c_turn at the client's turn rate, each turn with the next queued Req_Actions input of
//    each player, Frame being the logic frame that ends the turn; s2c_hashError when the players'
//    Req_TurnSyncVarify hashes of a turn differ; Req_GMCoommand pauses, resumes or ends the battle.
//  - Over: s2c_BattleOver when the battle time (plus the client's lead-in before its battle clock
//    starts) is up, or when every player has sent Req_BattleReport; once every player's report is in,
//    s2c_BattleResult with the side percentages of the reports and the points of the room table, which
//    also go to the accounts.
// A request the room does not know is answered with s2c_error.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Wire;

namespace GameServer
{
    class Seat
    {
        public const int RED = 1;
        public const int BLUE = 2;

        /// <summary>The player id in the battle (the "Id" variable), 1 .. 2 x model.</summary>
        public int Id;
        /// <summary>The SmartFox user id.</summary>
        public int UserId;
        public string Name;
        public int Faction;
        public int Display;
        public int Parentid;
        public int AttackLv = 1;
        public int LifeLv = 1;
        public int PowerLv = 1;
        public float X;
        public float Z;
        public float Fwdfacex;
        public float Fwdfacez;
        /// <summary>The map slot the player fights from.</summary>
        public int Pos;
        /// <summary>The client's battle logic version ("blv" of its login).</summary>
        public int Version;

        public SfsConnection Conn;
        public Account Account;
        public bool Robot;
        public bool Joined;
        public bool Loaded;
        public bool Gone;
        public bool Reported;
        public float ReportOwner;
        public float ReportEnemy;

        public bool IsLivePlayer
        {
            get { return !Robot && !Gone; }
        }

        public SFSObject Variables(bool shortKeys)
        {
            var v = new SFSObject();
            Func<string, string, string> k = (longKey, shortKey) => shortKeys ? shortKey : longKey;
            v.PutInt(k("Id", "a"), Id);
            v.PutInt(k("Avatar", "b"), Display);
            v.PutDouble(k("X", "c"), X);
            v.PutDouble(k("Z", "d"), Z);
            v.PutDouble(k("Fwdfacex", "e"), Fwdfacex);
            v.PutDouble(k("Fwdfacez", "f"), Fwdfacez);
            // a fresh role, as the client's own dummy users start
            v.PutInt(k("Power", "g"), 0);
            v.PutInt(k("Life", "h"), 100);
            v.PutInt(k("Display", "i"), Display);
            v.PutInt(k("Faction", "j"), Faction);
            v.PutInt(k("Score", "k"), 0);
            v.PutInt(k("Parentid", "l"), Parentid);
            v.PutInt(k("Lifeframe", "m"), 0);
            v.PutInt(k("AttackLv", "n"), AttackLv);
            v.PutInt(k("LifeLv", "o"), LifeLv);
            v.PutInt(k("PowerLv", "p"), PowerLv);
            return v;
        }
    }

    class BattleRoom
    {
        private enum State { Waiting, Loading, Running, Over, Done }

        // SyncLogicContext: 15 turns a second, 30 logic frames a second
        private const int TURN_FPS = 15;
        private const int LOGIC_FRAMES_PER_TURN = 2;
        // s2c_BattleStart's Delayminlimit
        private const int DELAY_MIN_LIMIT = 250;
        // the client starts its battle clock after the camera animation and the 2.9 s countdown
        private const int LEAD_IN_SECONDS = 5;
        // the map is 64 x 64 (mapInfo's world range); blue starts at the south edge, red at the north edge
        private const float MAP_SIZE = 64f;
        private const float BLUE_Z = 12f;
        private const float RED_Z = 52f;

        private readonly SfsServer mServer;
        private readonly Options mOptions;
        private readonly Tables mTables;
        private readonly Accounts mAccounts;
        private readonly BattleLogs mLogs;
        private BattleLog mLog;
        private readonly Seat[] mSeats;
        private readonly long mCreatedMs;
        private State mState = State.Waiting;

        private long mStartMs;
        private long mPausedAtMs = -1;
        private long mPausedMs;
        private int mTurnsSent;
        private int mTotalTurns;
        private readonly Dictionary<int, Queue<ISFSObject>> mActions = new Dictionary<int, Queue<ISFSObject>>();
        private readonly Dictionary<int, Dictionary<int, ISFSObject>> mHashes = new Dictionary<int, Dictionary<int, ISFSObject>>();
        private readonly HashSet<int> mHashErrors = new HashSet<int>();
        // by player id (a robot's inputs come from the client of its parent), the inputs with each button held:
        // move, fire, sneak, trick (InputButton 1, 2, 4, 8)
        private readonly SortedDictionary<int, int[]> mButtonCounts = new SortedDictionary<int, int[]>();

        public BattleRoom(SfsServer server, Options options, Tables tables, Accounts accounts, BattleLogs logs, int id, string name, bool namedByClient, int model, int mapId, long nowMs)
        {
            mServer = server;
            mOptions = options;
            mTables = tables;
            mAccounts = accounts;
            mLogs = logs;
            Id = id;
            Name = name;
            NamedByClient = namedByClient;
            Model = model;
            MapId = mapId;
            mCreatedMs = nowMs;
            mSeats = new Seat[model * 2];
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public bool NamedByClient { get; private set; }

        public int Model { get; private set; }

        public int MapId { get; private set; }

        /// <summary>Whether a player can still be seated.</summary>
        public bool IsOpen
        {
            get { return mState == State.Waiting && mSeats.Any(s => s == null); }
        }

        public bool IsEmpty
        {
            get { return !mSeats.Any(s => s != null && s.IsLivePlayer); }
        }

        private bool ShortKeys
        {
            get { return mOptions.ShortKeys; }
        }

        private string K(string longKey, string shortKey)
        {
            return ShortKeys ? shortKey : longKey;
        }

        // ---------------------------------------------------------------- seats

        public Seat TakeSeat(SfsConnection conn, SFSObject p)
        {
            int blue = mSeats.Count(s => s != null && !s.Robot && s.Faction == Seat.BLUE);
            int red = mSeats.Count(s => s != null && !s.Robot && s.Faction == Seat.RED);
            int faction = blue <= red ? Seat.BLUE : Seat.RED;
            int index = FreeSeat(faction);
            if (index < 0)
            {
                faction = faction == Seat.BLUE ? Seat.RED : Seat.BLUE;
                index = FreeSeat(faction);
            }
            Seat seat = NewSeat(index, faction);
            seat.UserId = conn.UserId;
            seat.Name = conn.Name;
            seat.Conn = conn;
            seat.Account = conn.Account;
            seat.Display = p.GetInt("role");
            seat.Pos = p.GetInt("pos");
            seat.Version = p.GetInt("blv");
            UserRole role = conn.Account.Roles.FirstOrDefault(r => r.Id == p.GetInt("role_db_id"));
            if (role != null)
            {
                seat.AttackLv = role.AttackLevel;
                seat.LifeLv = role.LifeLevel;
                seat.PowerLv = role.PowerLevel;
            }
            mSeats[index] = seat;
            return seat;
        }

        // blue seats are the first half, red seats the second
        private int FreeSeat(int faction)
        {
            int first = faction == Seat.BLUE ? 0 : Model;
            for (int i = first; i < first + Model; i++)
            {
                if (mSeats[i] == null)
                {
                    return i;
                }
            }
            return -1;
        }

        private Seat NewSeat(int index, int faction)
        {
            int inTeam = index % Model;
            float spacing = Math.Min(8f, (MAP_SIZE - 8f) / Model);
            bool blue = faction == Seat.BLUE;
            return new Seat
            {
                Id = index + 1,
                Faction = faction,
                X = MAP_SIZE / 2 + (inTeam - (Model - 1) / 2f) * spacing,
                Z = blue ? BLUE_Z : RED_Z,
                Fwdfacex = 0f,
                Fwdfacez = blue ? 1f : -1f,
            };
        }

        private IEnumerable<Seat> Present()
        {
            return mSeats.Where(s => s != null && (s.Robot || (s.Joined && !s.Gone)));
        }

        private IEnumerable<Seat> Listeners()
        {
            return mSeats.Where(s => s != null && !s.Robot && s.Joined && !s.Gone);
        }

        public void Join(SfsConnection conn)
        {
            Seat seat = conn.Seat;
            seat.Joined = true;
            conn.Send(Codec.Message("room_join", w => w.WriteNumber("id", Id)));
            conn.Send(Proximity(conn, Present(), Enumerable.Empty<Seat>()));
            foreach (var other in Listeners().Where(s => s != seat))
            {
                other.Conn.Send(Proximity(other.Conn, new[] { seat }, Enumerable.Empty<Seat>()));
            }
            if (mState != State.Waiting)
            {
                SendExt(conn, "s2c_startLoading", new SFSObject());
            }
        }

        public void Remove(SfsConnection conn, bool tellSelf)
        {
            Seat seat = conn.Seat;
            if (seat == null)
            {
                return;
            }
            bool wasPresent = seat.Joined;
            if (mState == State.Waiting)
            {
                mSeats[seat.Id - 1] = null;
            }
            seat.Gone = true;
            seat.Conn = null;
            if (tellSelf)
            {
                conn.Send(Codec.Message("user_exit", w =>
                {
                    w.WritePropertyName("user");
                    Codec.WriteUser(w, seat.UserId, seat.Name, true, seat.Variables(ShortKeys));
                    w.WriteNumber("room", Id);
                }));
            }
            if (wasPresent)
            {
                foreach (var other in Listeners())
                {
                    other.Conn.Send(Proximity(other.Conn, Enumerable.Empty<Seat>(), new[] { seat }));
                }
            }
            Console.WriteLine("sfs {0} left room {1}", seat.Name, Name);
            if (mState == State.Loading)
            {
                CheckLoaded();
            }
            else if (mState == State.Running || mState == State.Over)
            {
                CheckReports();
            }
        }

        private byte[] Proximity(SfsConnection to, IEnumerable<Seat> added, IEnumerable<Seat> removed)
        {
            return Codec.Message("proximity", w =>
            {
                w.WriteNumber("room", Id);
                w.WriteStartArray("added");
                foreach (var s in added)
                {
                    Codec.WriteUser(w, s.UserId, s.Name, s.Conn == to, s.Variables(ShortKeys));
                }
                w.WriteEndArray();
                w.WriteStartArray("removed");
                foreach (var s in removed)
                {
                    Codec.WriteUser(w, s.UserId, s.Name, s.Conn == to, s.Variables(ShortKeys));
                }
                w.WriteEndArray();
            });
        }

        // ---------------------------------------------------------------- ticking

        public void Tick(long nowMs)
        {
            switch (mState)
            {
                case State.Waiting:
                    if (NamedByClient || nowMs - mCreatedMs >= mOptions.MatchWaitSeconds * 1000L)
                    {
                        Fill();
                    }
                    break;
                case State.Running:
                    if (mPausedAtMs >= 0)
                    {
                        break;
                    }
                    long elapsed = nowMs - mStartMs - mPausedMs;
                    int due = (int)Math.Min(mTotalTurns, elapsed * TURN_FPS / 1000 + 1);
                    while (mTurnsSent < due)
                    {
                        SendTurn(mTurnsSent++);
                    }
                    if (mTurnsSent >= mTotalTurns)
                    {
                        Over();
                    }
                    break;
            }
        }

        // the free seats get robots, driven by a player of their side (or else by the first player)
        private void Fill()
        {
            Seat first = mSeats.FirstOrDefault(s => s != null && !s.Robot);
            if (first == null)
            {
                return;
            }
            var robots = new List<Seat>();
            for (int i = 0; i < mSeats.Length; i++)
            {
                if (mSeats[i] != null)
                {
                    continue;
                }
                int faction = i < Model ? Seat.BLUE : Seat.RED;
                Seat parent = mSeats.FirstOrDefault(s => s != null && !s.Robot && s.Faction == faction) ?? first;
                Seat robot = NewSeat(i, faction);
                robot.Robot = true;
                robot.UserId = mServer.NextUserId();
                robot.Name = "Robot" + robot.Id;
                robot.Display = robots.Count % 2 + 1;
                robot.Parentid = parent.Id;
                mSeats[i] = robot;
                robots.Add(robot);
            }
            mState = State.Loading;
            Console.WriteLine("sfs room {0}: {1} players, {2} robots, loading", Name, mSeats.Length - robots.Count, robots.Count);
            foreach (var s in Listeners())
            {
                if (robots.Count > 0)
                {
                    s.Conn.Send(Proximity(s.Conn, robots, Enumerable.Empty<Seat>()));
                }
                SendExt(s.Conn, "s2c_startLoading", new SFSObject());
            }
        }

        private void CheckLoaded()
        {
            var players = mSeats.Where(s => s != null && s.IsLivePlayer).ToList();
            if (players.Count == 0 || !players.All(s => s.Loaded))
            {
                return;
            }
            mState = State.Running;
            mStartMs = SfsServer.NowMs;
            mTurnsSent = 0;
            mTotalTurns = (mOptions.BattleSeconds + LEAD_IN_SECONDS) * TURN_FPS;
            mLog = new BattleLog(players[0].Version, MapId, mSeats.Where(s => s != null));
            mLogs.Add(Name, mLog);
            var start = new SFSObject();
            start.PutLong(K("T", "a"), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            start.PutInt(K("Duration", "b"), mOptions.BattleSeconds * 1000);
            start.PutInt(K("Delayminlimit", "c"), DELAY_MIN_LIMIT);
            Broadcast("s2c_BattleStart", start);
            Console.WriteLine("sfs room {0}: battle started", Name);
        }

        private void SendTurn(int turnId)
        {
            var acts = new SFSArray();
            foreach (var seat in mSeats)
            {
                Queue<ISFSObject> queue;
                if (seat != null && mActions.TryGetValue(seat.Id, out queue) && queue.Count > 0)
                {
                    acts.AddSFSObject(queue.Dequeue());
                }
            }
            var turn = new SFSObject();
            turn.PutInt(K("Id", "a"), turnId);
            turn.PutSFSArray(K("Act", "b"), acts);
            turn.PutInt(K("Frame", "c"), (turnId + 1) * LOGIC_FRAMES_PER_TURN);
            Broadcast("s2c_turn", turn);
            var logged = new List<int[]>();
            for (int i = 0; i < acts.Size(); i++)
            {
                ISFSObject act = acts.GetSFSObject(i);
                logged.Add(new[] { act.GetInt(K("Playerid", "a")), act.GetInt(K("Buttonclickstate", "b")),
                    act.GetInt(K("Moveforward", "c")), act.GetInt(K("Faceforward", "d")) });
            }
            mLog.AddTurn(turnId, (turnId + 1) * LOGIC_FRAMES_PER_TURN, logged);
        }

        private void Over()
        {
            if (mState != State.Running)
            {
                return;
            }
            mState = State.Over;
            mLog.Over = true;
            var over = new SFSObject();
            over.PutLong(K("T", "a"), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            Broadcast("s2c_BattleOver", over);
            Console.WriteLine("sfs room {0}: battle over after {1} turns; inputs moving/firing/sneaking/tricking by player {2}", Name, mTurnsSent,
                string.Join(" ", mButtonCounts.Select(c => c.Key + ":" + string.Join("/", c.Value))));
            CheckReports();
        }

        private void CheckReports()
        {
            var players = mSeats.Where(s => s != null && s.IsLivePlayer).ToList();
            if (players.Count == 0 || !players.All(s => s.Reported))
            {
                return;
            }
            if (mState == State.Running)
            {
                Over();
                return;
            }
            if (mState != State.Over)
            {
                return;
            }
            mState = State.Done;

            // each report gives the reporter's side first
            var reports = mSeats.Where(s => s != null && s.Reported).ToList();
            float red = reports.Average(s => s.Faction == Seat.RED ? s.ReportOwner : s.ReportEnemy);
            float blue = reports.Average(s => s.Faction == Seat.RED ? s.ReportEnemy : s.ReportOwner);
            int winner = red > blue ? Seat.RED : blue > red ? Seat.BLUE : 0;
            RoomRow row = mTables.FindRoom(MapId);

            var stats = new SFSArray();
            foreach (var seat in mSeats.Where(s => s != null))
            {
                int points = row == null ? 0 : seat.Faction == winner ? row.WinScore : row.LoseScore;
                if (!seat.Robot && seat.Account != null)
                {
                    mAccounts.AddBattlePoints(seat.Account, seat.Pos, MapId, points);
                }
                // the server keeps no battle statistics: the client shows its own
                var stat = new SFSObject();
                stat.PutInt(K("Id", "a"), seat.Id);
                stat.PutInt(K("Score", "b"), 0);
                stat.PutInt(K("Points", "c"), points);
                stat.PutInt(K("AttKillCount", "d"), 0);
                stat.PutInt(K("SkillKillCount", "e"), 0);
                stats.AddSFSObject(stat);
            }
            var result = new SFSObject();
            // percentages in hundredths
            result.PutInt(K("Blue", "a"), (int)Math.Round(blue * 100));
            result.PutInt(K("Red", "b"), (int)Math.Round(red * 100));
            result.PutSFSArray(K("Result", "c"), stats);
            Broadcast("s2c_BattleResult", result);
            Console.WriteLine("sfs room {0}: result red {1:0.00}% blue {2:0.00}%", Name, red, blue);
        }

        // ---------------------------------------------------------------- requests

        public void Extension(Seat seat, string cmd, SFSObject data, long seq)
        {
            if (data == null)
            {
                data = new SFSObject();
            }
            switch (cmd)
            {
                case "c2c_BattleLoaded":
                    if (mState == State.Loading && !seat.Loaded)
                    {
                        foreach (var s in mSeats.Where(s => s == seat || (s != null && s.Robot && s.Parentid == seat.Id)))
                        {
                            s.Loaded = true;
                            var loaded = new SFSObject();
                            loaded.PutInt(K("Playerid", "a"), s.Id);
                            Broadcast("c2c_BattleLoaded", loaded);
                        }
                        CheckLoaded();
                    }
                    break;
                case "Req_Actions":
                    if (mState == State.Running)
                    {
                        var acts = (SFSArray)data.GetSFSArray(K("Acts", "b"));
                        for (int i = 0; acts != null && i < acts.Size(); i++)
                        {
                            ISFSObject act = acts.GetSFSObject(i);
                            int playerId = act.GetInt(K("Playerid", "a"));
                            Queue<ISFSObject> queue;
                            if (!mActions.TryGetValue(playerId, out queue))
                            {
                                queue = new Queue<ISFSObject>();
                                mActions[playerId] = queue;
                            }
                            queue.Enqueue(act);
                            int[] counts;
                            if (!mButtonCounts.TryGetValue(playerId, out counts))
                            {
                                counts = new int[4];
                                mButtonCounts[playerId] = counts;
                            }
                            int buttons = act.GetInt(K("Buttonclickstate", "b"));
                            for (int b = 0; b < counts.Length; b++)
                            {
                                counts[b] += (buttons >> b) & 1;
                            }
                        }
                    }
                    break;
                case "Req_TurnSyncVarify":
                    if (mState == State.Running || mState == State.Over)
                    {
                        Verify(seat, data);
                    }
                    break;
                case "Req_GMCoommand":
                    Command(data.GetByte(K("Command", "c")));
                    break;
                case "Req_BattleReport":
                    if (mState == State.Running || mState == State.Over)
                    {
                        seat.Reported = true;
                        seat.ReportOwner = data.GetFloat(K("Owner", "b"));
                        seat.ReportEnemy = data.GetFloat(K("Enemy", "c"));
                        SendExt(seat.Conn, "Resp_BattleReport", new SFSObject());
                        CheckReports();
                    }
                    break;
                default:
                    seat.Conn.Send(ErrorMessage("UNKNOWN_REQUEST " + cmd, seq, ShortKeys));
                    break;
            }
        }

        private void Verify(Seat seat, SFSObject data)
        {
            int turnId = data.GetInt(K("Id", "b"));
            Dictionary<int, ISFSObject> byPlayer;
            if (!mHashes.TryGetValue(turnId, out byPlayer))
            {
                byPlayer = new Dictionary<int, ISFSObject>();
                mHashes[turnId] = byPlayer;
            }
            byPlayer[seat.Id] = data;
            bool differ = byPlayer.Values.Select(v => v.GetInt(K("Globalhash", "c"))).Distinct().Count() > 1;
            if (differ && mHashErrors.Add(turnId))
            {
                var info = new SFSArray();
                foreach (var v in byPlayer.Values)
                {
                    info.AddSFSObject(v);
                }
                var error = new SFSObject();
                error.PutInt(K("Id", "a"), turnId);
                error.PutSFSArray(K("Info", "b"), info);
                Broadcast("s2c_hashError", error);
                Console.WriteLine("sfs room {0}: hashes of turn {1} differ", Name, turnId);
            }
            if (byPlayer.Count >= mSeats.Count(s => s != null && s.IsLivePlayer))
            {
                mHashes.Remove(turnId);
                mHashErrors.Remove(turnId);
            }
        }

        // GMCommand: None, Pause, Resume, Over
        private void Command(byte command)
        {
            if (mState != State.Running)
            {
                return;
            }
            switch (command)
            {
                case 1:
                    if (mPausedAtMs < 0)
                    {
                        mPausedAtMs = SfsServer.NowMs;
                    }
                    break;
                case 2:
                    if (mPausedAtMs >= 0)
                    {
                        mPausedMs += SfsServer.NowMs - mPausedAtMs;
                        mPausedAtMs = -1;
                    }
                    break;
                case 3:
                    Over();
                    break;
            }
        }

        // ---------------------------------------------------------------- messages

        private void Broadcast(string cmd, SFSObject data)
        {
            byte[] message = ExtMessage(cmd, data);
            foreach (var s in Listeners())
            {
                s.Conn.Send(message);
            }
        }

        private static void SendExt(SfsConnection conn, string cmd, SFSObject data)
        {
            if (conn != null)
            {
                conn.Send(ExtMessage(cmd, data));
            }
        }

        private static byte[] ExtMessage(string cmd, SFSObject data)
        {
            var parameters = new SFSObject();
            parameters.PutSFSObject("data", data);
            return Codec.Message("ext", w =>
            {
                w.WriteString("cmd", cmd);
                w.WritePropertyName("params");
                Codec.WriteObject(w, parameters);
            });
        }

        public static byte[] ErrorMessage(string code, long seq, bool shortKeys)
        {
            var error = new SFSObject();
            error.PutUtfString(shortKeys ? "a" : "ErrorCode", code);
            error.PutUtfString(shortKeys ? "b" : "Reqiestid", seq.ToString());
            return ExtMessage("s2c_error", error);
        }
    }
}
