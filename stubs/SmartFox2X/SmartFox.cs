// Stand-in for the SmartFox client (Sfs2X.SmartFox): one TCP connection to the SmartFox server (here the
// stand-in program stubs/GameServer), the messages of Wire.cs over it, and the client state that the
// server's messages build (the users, the joined rooms with their users). A network thread reads
// the messages; with ThreadSafeMode each one is applied and its event handed to the listeners only when
// the caller runs ProcessEvents, on the caller's thread. There is no UDP channel: InitUDP answers
// UDP_INIT with success false. The lag monitor pings the server every interval and reports half the
// round trip in milliseconds as PING_PONG's lagValue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Wire;

namespace Sfs2X
{
    /// <summary>
    /// Actions from the network thread and the game's calls meet in the pending queue, guarded by
    /// mQueueLock, and writes from the game and the lag timer are serialized by mSendLock. The user
    /// cache and JoinedRooms are changed only inside posted actions, so with ThreadSafeMode they
    /// are touched only on the thread that runs ProcessEvents.
    /// </summary>
    public class SmartFox
    {
        private static readonly Stopwatch sClock = Stopwatch.StartNew();

        private readonly object mQueueLock = new object();
        private readonly Queue<Action> mPending = new Queue<Action>();
        private readonly Dictionary<string, List<EventListenerDelegate>> mListeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly object mSendLock = new object();
        private readonly Dictionary<int, User> mUsers = new Dictionary<int, User>();

        private TcpClient mTcp;
        private NetworkStream mStream;
        private volatile bool mConnected;
        private volatile bool mClosing;
        private Timer mLagTimer;

        /// <summary>
        /// The debug flag is ignored here; the real client turns on its own logging with it.
        /// </summary>
        public SmartFox(bool debug)
        {
            ThreadSafeMode = true;
            JoinedRooms = new List<Room>();
        }

        public bool ThreadSafeMode { get; set; }

        public string Version
        {
            // A fixed text here; the real client reports its API version number.
            get { return "stand-in"; }
        }

        public string ConnectionMode
        {
            // Always "socket" here; the real client reports "http" once it has fallen back to
            // BlueBox tunnelling.
            get { return "socket"; }
        }

        public bool IsConnected
        {
            get { return mConnected; }
        }

        public List<Room> JoinedRooms { get; private set; }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            List<EventListenerDelegate> listeners;
            if (!mListeners.TryGetValue(eventType, out listeners))
            {
                listeners = new List<EventListenerDelegate>();
                mListeners[eventType] = listeners;
            }
            listeners.Add(listener);
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            List<EventListenerDelegate> listeners;
            if (mListeners.TryGetValue(eventType, out listeners))
            {
                listeners.Remove(listener);
            }
        }

        public void RemoveAllEventListeners()
        {
            mListeners.Clear();
        }

        /// <summary>
        /// Only Host, Port and TcpNoDelay are read from the config, and the config is not kept. The
        /// real client keeps it, so a login request without a zone name takes the config's Zone.
        /// </summary>
        public void Connect(ConfigData config)
        {
            if (mTcp != null)
            {
                return;
            }
            mClosing = false;
            mTcp = new TcpClient();
            mTcp.NoDelay = config.TcpNoDelay;
            var tcp = mTcp;
            var thread = new Thread(() => Run(tcp, config.Host, config.Port));
            thread.IsBackground = true;
            thread.Name = "SmartFox";
            thread.Start();
        }

        public void Disconnect()
        {
            if (mTcp == null)
            {
                return;
            }
            mClosing = true;
            EnableLagMonitor(false, 0);
            mTcp.Close();
            mTcp = null;
            mStream = null;
            mConnected = false;
            Post(() =>
            {
                ClearState();
                Dispatch(SFSEvent.CONNECTION_LOST, new Hashtable { { "reason", "manual" } });
            });
        }

        public void Send(BaseRequest request)
        {
            Write(request.ToMessage());
        }

        public void InitUDP()
        {
            Post(() => Dispatch(SFSEvent.UDP_INIT, new Hashtable { { "success", false } }));
        }

        /// <summary>
        /// The real lag monitor averages the last several measurements into lagValue; here each
        /// pong is reported on its own.
        /// </summary>
        public void EnableLagMonitor(bool enabled, int interval)
        {
            if (mLagTimer != null)
            {
                mLagTimer.Dispose();
                mLagTimer = null;
            }
            if (enabled)
            {
                int period = Math.Max(1, interval) * 1000;
                mLagTimer = new Timer(_ => SendPing(), null, period, period);
            }
        }

        /// <summary>Applies the messages received since the last call and hands their events to the listeners.</summary>
        public void ProcessEvents()
        {
            List<Action> actions;
            lock (mQueueLock)
            {
                actions = new List<Action>(mPending);
                mPending.Clear();
            }
            foreach (var action in actions)
            {
                action();
            }
        }

        private void Run(TcpClient tcp, string host, int port)
        {
            NetworkStream stream;
            try
            {
                tcp.Connect(host, port);
                stream = tcp.GetStream();
            }
            catch (Exception)
            {
                if (mTcp == tcp)
                {
                    mTcp = null;
                }
                Post(() => Dispatch(SFSEvent.CONNECTION, new Hashtable { { "success", false } }));
                return;
            }
            mStream = stream;
            mConnected = true;
            Post(() => Dispatch(SFSEvent.CONNECTION, new Hashtable { { "success", true } }));

            while (true)
            {
                byte[] payload;
                try
                {
                    payload = Frames.Read(stream);
                }
                catch (Exception)
                {
                    payload = null;
                }
                if (payload == null)
                {
                    break;
                }
                var doc = JsonDocument.Parse(payload);
                Post(() =>
                {
                    using (doc)
                    {
                        Handle(doc.RootElement);
                    }
                });
            }

            if (!mClosing && mTcp == tcp)
            {
                mConnected = false;
                mTcp = null;
                mStream = null;
                EnableLagMonitor(false, 0);
                tcp.Close();
                Post(() =>
                {
                    ClearState();
                    Dispatch(SFSEvent.CONNECTION_LOST, new Hashtable { { "reason", "unknown" } });
                });
            }
        }

        private void SendPing()
        {
            Write(Codec.Message("ping", w => w.WriteNumber("t", sClock.ElapsedMilliseconds)));
        }

        private void Write(byte[] message)
        {
            var stream = mStream;
            if (!mConnected || stream == null)
            {
                return;
            }
            try
            {
                lock (mSendLock)
                {
                    Frames.Write(stream, message);
                }
            }
            catch (Exception)
            {
                // the network thread reports the lost connection
            }
        }

        private void Post(Action action)
        {
            if (ThreadSafeMode)
            {
                lock (mQueueLock)
                {
                    mPending.Enqueue(action);
                }
            }
            else
            {
                action();
            }
        }

        private void Dispatch(string type, Hashtable args)
        {
            List<EventListenerDelegate> listeners;
            if (!mListeners.TryGetValue(type, out listeners))
            {
                return;
            }
            var evt = new SFSEvent(type, args);
            foreach (var listener in listeners.ToArray())
            {
                listener(evt);
            }
        }

        private void ClearState()
        {
            JoinedRooms.Clear();
            mUsers.Clear();
        }

        private void Handle(JsonElement msg)
        {
            switch (msg.GetProperty("op").GetString())
            {
                case "login":
                    {
                        User user = ReadUser(msg.GetProperty("user"));
                        ISFSObject data = Codec.ReadObject(msg.GetProperty("data"));
                        Dispatch(SFSEvent.LOGIN, new Hashtable { { "user", user }, { "data", data } });
                    }
                    break;
                case "login_error":
                    Dispatch(SFSEvent.LOGIN_ERROR, new Hashtable
                    {
                        { "errorMessage", msg.GetProperty("message").GetString() },
                        { "errorCode", msg.GetProperty("code").GetInt16() },
                    });
                    break;
                case "logout":
                    ClearState();
                    Dispatch(SFSEvent.LOGOUT, new Hashtable());
                    break;
                case "room_join":
                    {
                        var room = new Room(msg.GetProperty("id").GetInt32());
                        JoinedRooms.Add(room);
                        Dispatch(SFSEvent.ROOM_JOIN, new Hashtable { { "room", room } });
                    }
                    break;
                case "room_join_error":
                    Dispatch(SFSEvent.ROOM_JOIN_ERROR, new Hashtable
                    {
                        { "errorMessage", msg.GetProperty("message").GetString() },
                        { "errorCode", msg.GetProperty("code").GetInt16() },
                    });
                    break;
                case "user_exit":
                    {
                        User user = ReadUser(msg.GetProperty("user"));
                        Room room = FindRoom(msg.GetProperty("room").GetInt32());
                        if (room != null)
                        {
                            room.RemoveUser(user);
                            if (user.IsItMe)
                            {
                                JoinedRooms.Remove(room);
                            }
                        }
                        Dispatch(SFSEvent.USER_EXIT_ROOM, new Hashtable { { "user", user }, { "room", room } });
                    }
                    break;
                case "proximity":
                    {
                        Room room = FindRoom(msg.GetProperty("room").GetInt32());
                        var added = new List<User>();
                        foreach (var item in msg.GetProperty("added").EnumerateArray())
                        {
                            User user = ReadUser(item);
                            added.Add(user);
                            if (room != null)
                            {
                                room.AddUser(user);
                            }
                        }
                        var removed = new List<User>();
                        foreach (var item in msg.GetProperty("removed").EnumerateArray())
                        {
                            User user = ReadUser(item);
                            removed.Add(user);
                            mUsers.Remove(user.Id);
                            if (room != null)
                            {
                                room.RemoveUser(user);
                            }
                        }
                        Dispatch(SFSEvent.PROXIMITY_LIST_UPDATE, new Hashtable
                        {
                            { "room", room },
                            { "addedUsers", added },
                            { "removedUsers", removed },
                            { "addedItems", new List<IMMOItem>() },
                            { "removedItems", new List<IMMOItem>() },
                        });
                    }
                    break;
                case "ext":
                    Dispatch(SFSEvent.EXTENSION_RESPONSE, new Hashtable
                    {
                        { "cmd", msg.GetProperty("cmd").GetString() },
                        { "params", Codec.ReadObject(msg.GetProperty("params")) },
                    });
                    break;
                case "pong":
                    {
                        long sent = msg.GetProperty("t").GetInt64();
                        int lag = (int)((sClock.ElapsedMilliseconds - sent) / 2);
                        Dispatch(SFSEvent.PING_PONG, new Hashtable { { "lagValue", lag } });
                    }
                    break;
            }
        }

        private User ReadUser(JsonElement json)
        {
            int id = json.GetProperty("id").GetInt32();
            User user;
            if (!mUsers.TryGetValue(id, out user))
            {
                user = new User(id, json.GetProperty("name").GetString(), json.GetProperty("me").GetBoolean());
                mUsers[id] = user;
            }
            Codec.ReadUserVariables(user, json);
            return user;
        }

        private Room FindRoom(int id)
        {
            foreach (var room in JoinedRooms)
            {
                if (room.Id == id)
                {
                    return room;
                }
            }
            return null;
        }
    }
}
