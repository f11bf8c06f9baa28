// Stand-in for the SmartFox battle server: TCP on 127.0.0.1 with the messages of the SmartFox client
// stand-in (stubs/SmartFox2X/Wire.cs). It takes the zone login of an account that logged in over HTTP,
// seats it in a battle room (the tutorial's room by the name the client gives, else an open room of the
// same model and map), and hands the room's requests to BattleRoom. Rooms tick on a timer thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Sfs2X.Entities.Data;
using Sfs2X.Wire;

namespace GameServer
{
    class SfsConnection
    {
        private readonly object mSendLock = new object();
        private readonly NetworkStream mStream;

        public SfsConnection(TcpClient tcp)
        {
            Tcp = tcp;
            mStream = tcp.GetStream();
        }

        public TcpClient Tcp { get; private set; }

        public int UserId;
        public string Name;
        public Account Account;
        public bool LoggedIn;
        public BattleRoom Room;
        public Seat Seat;

        public NetworkStream Stream
        {
            get { return mStream; }
        }

        public void Send(byte[] message)
        {
            try
            {
                lock (mSendLock)
                {
                    Frames.Write(mStream, message);
                }
            }
            catch (Exception)
            {
                // the reading side notices the lost connection
            }
        }
    }

    class SfsServer
    {
        // error codes of the login and join errors
        private const short ERROR_ALREADY_LOGGED_IN = 6;
        private const short ERROR_BAD_ZONE = 2;
        private const short ERROR_UNKNOWN_USER = 3;
        private const short ERROR_ROOM_NOT_FOUND = 19;

        private static readonly Stopwatch sClock = Stopwatch.StartNew();

        private readonly Options mOptions;
        private readonly Tables mTables;
        private readonly Accounts mAccounts;
        private readonly BattleLogs mLogs;
        private readonly TcpListener mListener;
        private readonly List<BattleRoom> mRooms = new List<BattleRoom>();
        private int mNextUserId = 1;
        private int mNextRoomId = 1;

        public SfsServer(Options options, Tables tables, Accounts accounts, BattleLogs logs)
        {
            mOptions = options;
            mTables = tables;
            mAccounts = accounts;
            mLogs = logs;
            mListener = new TcpListener(IPAddress.Parse(Options.HOST), options.SfsPort);
        }

        public int Port
        {
            get { return ((IPEndPoint)mListener.LocalEndpoint).Port; }
        }

        public static long NowMs
        {
            get { return sClock.ElapsedMilliseconds; }
        }

        public int NextUserId()
        {
            return mNextUserId++;
        }

        public void Start()
        {
            mListener.Start();
            Spawn(AcceptLoop, "sfs-accept");
            Spawn(TickLoop, "sfs-tick");
        }

        private static void Spawn(ThreadStart start, string name)
        {
            var thread = new Thread(start);
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp = mListener.AcceptTcpClient();
                tcp.NoDelay = true;
                var conn = new SfsConnection(tcp);
                Spawn(() => Serve(conn), "sfs-connection");
            }
        }

        private void TickLoop()
        {
            while (true)
            {
                Thread.Sleep(5);
                lock (Server.Lock)
                {
                    foreach (var room in mRooms.ToArray())
                    {
                        room.Tick(NowMs);
                    }
                }
            }
        }

        private void Serve(SfsConnection conn)
        {
            while (true)
            {
                byte[] payload;
                try
                {
                    payload = Frames.Read(conn.Stream);
                }
                catch (Exception)
                {
                    payload = null;
                }
                if (payload == null)
                {
                    break;
                }
                using (var doc = JsonDocument.Parse(payload))
                {
                    JsonElement msg = doc.RootElement;
                    string op = msg.GetProperty("op").GetString();
                    if (op == "ping")
                    {
                        long t = msg.GetProperty("t").GetInt64();
                        conn.Send(Codec.Message("pong", w => w.WriteNumber("t", t)));
                        continue;
                    }
                    lock (Server.Lock)
                    {
                        Handle(conn, op, msg);
                    }
                }
            }
            lock (Server.Lock)
            {
                LeaveRoom(conn, false);
            }
            conn.Tcp.Close();
        }

        private void Handle(SfsConnection conn, string op, JsonElement msg)
        {
            switch (op)
            {
                case "login":
                    Login(conn, msg);
                    break;
                case "logout":
                    LeaveRoom(conn, false);
                    conn.LoggedIn = false;
                    conn.Send(Codec.Message("logout", null));
                    break;
                // A join succeeds only for the room the login already seated the user in, and any
                // other name gets the room-not-found error; a SmartFox server looks the name up
                // among all the rooms of the zone.
                case "join":
                    {
                        string name = msg.GetProperty("room").GetString();
                        if (conn.Room == null || conn.Room.Name != name)
                        {
                            conn.Send(Error("room_join_error", "room " + name + " not found", ERROR_ROOM_NOT_FOUND));
                            break;
                        }
                        conn.Room.Join(conn);
                    }
                    break;
                case "leave":
                    LeaveRoom(conn, true);
                    break;
                case "ext":
                    {
                        string cmd = msg.GetProperty("cmd").GetString();
                        SFSObject parameters = Codec.ReadObject(msg.GetProperty("params"));
                        long seq = parameters.GetLong("seq");
                        if (conn.Room == null)
                        {
                            conn.Send(BattleRoom.ErrorMessage("NOT_IN_ROOM", seq, mOptions.ShortKeys));
                            break;
                        }
                        conn.Room.Extension(conn.Seat, cmd, (SFSObject)parameters.GetSFSObject("data"), seq);
                    }
                    break;
            }
        }

        private void Login(SfsConnection conn, JsonElement msg)
        {
            if (conn.LoggedIn)
            {
                conn.Send(Error("login_error", "already logged in", ERROR_ALREADY_LOGGED_IN));
                return;
            }
            string zone = msg.GetProperty("zone").GetString();
            if (zone != Options.ZONE)
            {
                conn.Send(Error("login_error", "zone " + zone + " does not exist", ERROR_BAD_ZONE));
                return;
            }
            SFSObject p = Codec.ReadObject(msg.GetProperty("params"));
            Account account = mAccounts.Find(p.GetInt("gameuid"));
            if (account == null)
            {
                conn.Send(Error("login_error", "unknown user " + p.GetInt("gameuid"), ERROR_UNKNOWN_USER));
                return;
            }

            conn.LoggedIn = true;
            conn.UserId = NextUserId();
            conn.Name = msg.GetProperty("user").GetString();
            conn.Account = account;

            BattleRoom room = FindRoom(p);
            Seat seat = room.TakeSeat(conn, p);
            conn.Room = room;
            conn.Seat = seat;
            Console.WriteLine("sfs {0} ({1}) logged in: room {2}, player {3}, faction {4}", conn.Name, account.Uid, room.Name, seat.Id, seat.Faction);

            var data = new SFSObject();
            data.PutUtfString("room_id", room.Name);
            // 1: the player sees itself as blue, 2: as red
            data.PutInt("displayFaction", seat.Faction == Seat.BLUE ? 1 : 2);
            conn.Send(Codec.Message("login", w =>
            {
                w.WritePropertyName("user");
                Codec.WriteUser(w, conn.UserId, conn.Name, true, new SFSObject());
                w.WritePropertyName("data");
                Codec.WriteObject(w, data);
            }));
        }

        private BattleRoom FindRoom(SFSObject p)
        {
            int model = Math.Max(1, p.GetInt("model"));
            int mapId = p.GetInt("mapid");
            // the tutorial names its room; it is filled with robots at once
            string named = p.ContainsKey("room_id") ? p.GetUtfString("room_id") : null;
            BattleRoom room = mRooms.FirstOrDefault(r => r.IsOpen && r.Model == model && r.MapId == mapId && r.NamedByClient == (named != null)
                && (named == null || r.Name == named));
            if (room == null)
            {
                int id = mNextRoomId++;
                room = new BattleRoom(this, mOptions, mTables, mAccounts, mLogs, id, named ?? "Room_" + id, named != null, model, mapId, NowMs);
                mRooms.Add(room);
            }
            return room;
        }

        private void LeaveRoom(SfsConnection conn, bool tellSelf)
        {
            BattleRoom room = conn.Room;
            if (room == null)
            {
                return;
            }
            room.Remove(conn, tellSelf);
            conn.Room = null;
            conn.Seat = null;
            if (room.IsEmpty)
            {
                mRooms.Remove(room);
                Console.WriteLine("sfs room {0} closed", room.Name);
            }
        }

        private static byte[] Error(string op, string message, short code)
        {
            return Codec.Message(op, w =>
            {
                w.WriteString("message", message);
                w.WriteNumber("code", code);
            });
        }
    }
}
