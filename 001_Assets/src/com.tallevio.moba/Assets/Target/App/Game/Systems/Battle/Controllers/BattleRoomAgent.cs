/*
 * Wraps an SFS client for one battle room. It drives the connect, login and room-join chain,
 * mirrors room users and items into local entity maps, and turns extension responses into typed
 * messages that go to registered handlers. IninNetClient must run before join, and update must be
 * called every frame, because it pumps the client and releases work held back during start-up. Two
 * pending-init states gate entity and message dispatch: while blocked, entities are still recorded
 * and messages are queued. Both are replayed once the matching Block property is set to false and
 * update runs. leave unhooks the client, drops all handlers and clears every cache.
 */
using System;
using System.Collections.Generic;
using Assets.Target.App.Game.Network.com.selritor.moba.data;
using Assets.Target.App.Game.Systems.Net;
using Assets.Target.App.Game.Systems.Session;
using Assets.Target.Common.Tools;
using com.selritor.moba.data;
using com.selritor.moba.entitys;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Trackers;
using DALRITRO.Network;
using DALRITRO.Sync;
using RoomState = DALRITRO.Network.RoomState;

namespace Assets.Target.App.Game.Systems.Battle.Controllers
{
    public class BattleRoomAgent
    {
        public delegate void AgentConnectionEventHandler();
        public delegate void AgentMessageHandler<TMesage>(TMesage payload);
        public delegate void AgentEntityHandler<TEntity>(TEntity response, EntityChangedEventType changedEventType);
        public delegate void MMOUserLostConnectionHandler(int userId);

        // 当前玩家用户
        private MMO_User mPlayerSelf;

        // network client for service
        private SFSClient mNetworkClient;

        /// <summary>
        /// Pool that onExtensionResponseEvent draws message instances from, by the handler's
        /// message type; Clear empties it.
        /// </summary>
        private readonly ObjectCache mDataObjectCache = new ObjectCache();
        // action to invoke while message came from server, we use different seg action for sfs message and mmo enity message
        private readonly SFSTypeHandlerRegister<Action<SFSMessage>> mMessageTypeHandlerRegister = new SFSTypeHandlerRegister<Action<SFSMessage>>();

        //action to invoke while mmo  entity message  changed at server (add, removed or changed)
        private readonly SFSTypeHandlerRegister<Action<SFSMessage, EntityChangedEventType>> mEntityTypeHandlerRegister =
            new SFSTypeHandlerRegister<Action<SFSMessage, EntityChangedEventType>>();

        // user instance in room,key with unique user id
        // 房间内的用户实例
        private readonly Dictionary<int, MMO_User> mUserMap = new Dictionary<int, MMO_User>();

        // other entity instance in room key with entity update id
        private readonly Dictionary<int, MMO_BaseItem> mItemMap = new Dictionary<int, MMO_BaseItem>();

        // wait to invoke  messageAction  when init state done
        private readonly Queue<Action> mMessageActions = new Queue<Action>();

        // logging mode control by instance
        protected void Log(string format, params object[] para)
        {
            // The text is formatted only when the toggle is on, so disabled logging costs just the
            // flag check and the params array.
            if (DebugToggles.NetLogEnabled)
                DALRITRO.Basic.Logging.SCLogger.Log("<color=#00FFFF>BattleRoomAgent:{0}</color>", string.Format(format, para));
        }

        /// <summary>
        /// Same output as Log but gated by the data toggle; callers also check that toggle before
        /// calling dump(), so payloads are not serialized when it is off.
        /// </summary>
        protected void LogData(string format, params object[] para)
        {
            if (DebugToggles.NetDataLogEnabled)
                DALRITRO.Basic.Logging.SCLogger.Log("<color=#00FFFF>BattleRoomAgent:{0}</color>", string.Format(format, para));
        }

        #region Pending Action
        /// <summary>
        /// Three-step gate: PendingInit holds dispatch back, PendingInitPassed means the block was
        /// lifted but update has not yet replayed the held work, and FinishInit means events go
        /// straight to handlers.
        /// </summary>
        private enum PendingInitState
        {
            PendingInit,
            PendingInitPassed,
            FinishInit
        }

        /// <summary>
        /// Entity and message gates are separate, so one kind of dispatch can be released before
        /// the other.
        /// </summary>
        private PendingInitState mPendingInitEntityState;
        private PendingInitState mPendingInitMessageState;

        /// <summary>
        /// Reads true until update has finished the replay. Setting false only moves the gate to
        /// PendingInitPassed, and setting true again returns it to PendingInit, so a running room
        /// can be blocked anew.
        /// </summary>
        public bool BlockEntityEvent
        {
            get
            {
                return mPendingInitEntityState != PendingInitState.FinishInit;
            }

            set
            {
                mPendingInitEntityState = value ? PendingInitState.PendingInit : PendingInitState.PendingInitPassed;
            }
        }

        /// <summary>
        /// Same rules as BlockEntityEvent, applied to extension messages queued in mMessageActions.
        /// </summary>
        public bool BlockMessageEvent
        {
            get
            {
                return mPendingInitMessageState != PendingInitState.FinishInit;
            }

            set
            {
                mPendingInitMessageState = value ? PendingInitState.PendingInit : PendingInitState.PendingInitPassed;
            }
        }

        /// <summary>
        /// When true, sendRequest drops requests without sending them; join resets it to false.
        /// </summary>
        public bool IgnoreRequest { get; set; }

        /// <summary>
        /// Reads the room name of the session's battle through the client's owning system; empty
        /// when no client is attached, for example after leave.
        /// </summary>
        public string BattleToken
        {
            get
            {
                if (mNetworkClient != null)
                {
                    return mNetworkClient.OwnerSysten.Manager.Acquire<SessionSystem>().Battle.RoomName;
                }

                return string.Empty;
            }
        }
        #endregion
        #region user entity

        /// <summary>
        /// Returns a new list, so callers can hold or change it without touching the map, which
        /// later user events keep updating.
        /// </summary>
        public List<MMO_User> GetAllUsers()
        {
            var ret = new List<MMO_User>();
            foreach (var item in mUserMap.Values)
            {
                ret.Add(item);
            }

            return ret;
        }
        #endregion


        public ObjectCache DataObjectCache
        {
            get
            {
                return mDataObjectCache;
            }
        }

        #region handler register


        /// <summary>
        /// onExtensionResponseEvent finds the handler later by the command string, and its
        /// MessageType decides which message class is taken from the cache, so the registration
        /// must match what the server sends.
        /// </summary>
        public void addMessageHandler<TMessage>(Action<SFSMessage> handler) where TMessage : SFSMessage
        {
            mMessageTypeHandlerRegister.RegisterTypeHandler<TMessage>(handler);
        }

        public void ClearMessageHandlersForType<TMessage>() where TMessage : SFSMessage
        {
            mMessageTypeHandlerRegister.UnregisterTypeHandlers<TMessage>();
        }

        public void clearAllMessageHandlers()
        {
            mMessageTypeHandlerRegister.UnregisterAll();
        }


        /// <summary>
        /// Entity handlers are looked up by the runtime type name of user or item objects. The
        /// handler registered for MMO_BulletItem also decides which class new items are created as.
        /// </summary>
        public void addEntityHandler<TEntity>(Action<SFSMessage, EntityChangedEventType> handler) where TEntity : SFSMessage
        {
            mEntityTypeHandlerRegister.RegisterTypeHandler<TEntity>(handler);
        }


        public void clearAllEntityHandlers()
        {
            mEntityTypeHandlerRegister.UnregisterAll();
        }

        #endregion
        #region accessors

        /// <summary>
        /// True only when the socket is up, the login succeeded and the room is joined, which is
        /// the last step of the chain that join starts.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (mNetworkClient != null)
                {
                    return mNetworkClient.IsConnected && mNetworkClient.IsLogined && mNetworkClient.IsInRoom;
                }
                return false;
            }
        }

        /// <summary>
        /// Counts the users currently mirrored, including those whose dispatch is still held back
        /// by BlockEntityEvent.
        /// </summary>
        public int UserCount
        {
            get
            {
                return mUserMap.Count;
            }
        }

        /// <summary>
        /// Null when no client is attached, so callers must check before reading counters.
        /// </summary>
        public NetworkStatistic Statistic
        {
            get
            {
                if (mNetworkClient != null)
                {
                    return mNetworkClient.Statistic;
                }

                return null;
            }
        }

        /// <summary>
        /// Set when the local player's user is first added; null before that and after Clear.
        /// </summary>
        public MMO_User PlayerSelf
        {
            get
            {
                return mPlayerSelf;
            }
        }
        #endregion
        #region process actions
        /// <summary>
        /// 连接上服务器事件回调
        /// </summary>
        public AgentConnectionEventHandler OnConnected;
        /// <summary>
        /// 断开服务器事件回调
        /// </summary>
        public AgentConnectionEventHandler OnDisconnected;
        /// <summary>
        /// Raised with the resolved user id when a known user is removed from the room.
        /// </summary>
        public MMOUserLostConnectionHandler OnMMOUserLostConnection;
        #endregion
        #region spec init process

        /// <summary>
        /// 传入服务器连接对象
        /// </summary>
        /// <param name="client"></param>
        public void IninNetClient(SFSClient client)
        {
            // Must run before join. These subscriptions carry the chain from connect to login to
            // joinRoom, and leave removes exactly this set.
            mNetworkClient = client;
            // register login event
            mNetworkClient.LoginStateChanged += onLoginStateChanged;
            mNetworkClient.NetworkClientStateChanged += onNetworkClientStateChanged;
            mNetworkClient.RoomStateChanged += onSmartfoxRoomStateChanged;
            // register user event
            mNetworkClient.UserEvent += onUserEvent;
            // Item events from the room are mirrored into mItemMap by onItemEvent.
            mNetworkClient.ItemEvent += onItemEvent;
            // register message echo event
            mNetworkClient.ExtensionResponseEvent += onExtensionResponseEvent;
        }

        /// <summary>
        /// 通过服务器连接对象链接服务器端口
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public void join(string zone, string host, int port)
        {
            Log("Connect.start");

            // Reset so that a new session sends requests again even if they were ignored before.
            IgnoreRequest = false;
            mNetworkClient.connect(zone, host, port, false);
            // Both gates are closed on every join, so entity and message dispatch stay held until
            // the caller sets BlockEntityEvent and BlockMessageEvent to false.
            this.mPendingInitEntityState = PendingInitState.PendingInit;
            this.mPendingInitMessageState = PendingInitState.PendingInit;
            Log("Connect.end");
        }

        /// <summary>
        /// 断开链接,并清除缓存的数据
        /// </summary>
        public void leave()
        {
            SCLogger.Log("Disconnect.start");

            // The field is nulled first, so IsConnected, BattleToken and sendRequest treat the
            // agent as detached at once; the local copy is what gets unhooked.
            var client = mNetworkClient;
            mNetworkClient = null;

            if (client != null)
            {
                // remove register all events
                client.LoginStateChanged -= onLoginStateChanged;
                client.NetworkClientStateChanged -= onNetworkClientStateChanged;
                client.RoomStateChanged -= onSmartfoxRoomStateChanged;
                client.UserEvent -= onUserEvent;
                client.ItemEvent -= onItemEvent;
                client.ExtensionResponseEvent -= onExtensionResponseEvent;
                // Disconnect runs after the handlers are unhooked, so whatever state events it
                // raises do not reach this agent, and leave itself does not raise OnDisconnected.
                client.disconnect();

                // remove handlers
                clearAllEntityHandlers();
                // Handlers are dropped as well, so whoever uses this agent must register them
                // again before the next join.
                clearAllMessageHandlers();
                Log("Disconnect.process");
            }
            Log("Disconnect.end");
            // 清除缓存
            Clear();
        }

        /// <summary>
        /// Empties users, items, queued messages, the self reference and the message pool. It does
        /// not touch the client, the handlers or the gate states.
        /// </summary>
        public void Clear()
        {
            mItemMap.Clear();
            mUserMap.Clear();
            mMessageActions.Clear();
            mPlayerSelf = null;
            mDataObjectCache.Clear();
        }


        /// <summary>
        /// Called from the disconnect, logout and room-lost branches alike, so listeners of
        /// OnDisconnected cannot tell which layer dropped.
        /// </summary>
        private void notifyLeave()
        {
            if (OnDisconnected != null)
                OnDisconnected();
        }
        #endregion
        #region heart beat
        /// <summary>
        /// Pumps the client first, so events received this frame are recorded before the gate
        /// checks, then completes any gate that was lifted.
        /// </summary>
        public void update(float delta)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, "update");

            // process parse Sfs result
            if (mNetworkClient != null)
            {
                mNetworkClient.Update(delta);
            }

            // pending init blocked for some other systems not initialized. make sure all entity event handled right
            if (mPendingInitEntityState == PendingInitState.PendingInitPassed)
            {
                // Moved to FinishInit before the replay, so onMMOUserEntityChanged and
                // onMMOItemEntityChanged stop returning early and actually dispatch each stored
                // entity.
                mPendingInitEntityState = PendingInitState.FinishInit;


                // 在服务器端添加用户
                foreach (KeyValuePair<int, MMO_User> it in mUserMap)
                {
                    onMMOUserEntityChanged(it.Value, EntityChangedEventType.Added);
                }

                // Items are replayed after all users, also as Added, whatever changes they went
                // through while gated.
                foreach (KeyValuePair<int, MMO_BaseItem> it in mItemMap)
                {
                    onMMOItemEntityChanged(it.Value, EntityChangedEventType.Added);
                }
            }

            // pending init blocked for some other systems not initialized. make sure all message event handled right
            if (mPendingInitMessageState == PendingInitState.PendingInitPassed)
            {
                // Flipped before the queued actions run, so messages that arrive from here on skip
                // the queue. Queued ones run in arrival order and the queue is then emptied.
                mPendingInitMessageState = PendingInitState.FinishInit;
                foreach (Action action in mMessageActions)
                {
                    action();
                }
                mMessageActions.Clear();
            }

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, "update");
        }
        #endregion
        #region send message to server
        /// <summary>
        /// A request is dropped silently when IgnoreRequest is set or no client is attached;
        /// otherwise postQuest hands it to the client.
        /// </summary>
        public void sendRequest<TMessage>(TMessage request) where TMessage : SFSMessage
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, string.Format("sendRequest:{0}", request.getName()));
            if (IgnoreRequest)
            {
                return;
            }
            if (mNetworkClient != null)
            {
                if (DebugToggles.NetDataLogEnabled)
                    LogData("sendRequest:{0}", request.dump());
                mNetworkClient.postQuest(request);
            }

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, string.Format("sendRequest:{0}", request.getName()));
        }

        /// <summary>
        /// The long user id is narrowed to int for gameuid. For a tutorial, userId 42 gives room_id
        /// "Tutorial_42" and sets isRobot. pos and mapid are always sent, and isFrameSync is sent
        /// only when the debug toggle is on.
        /// </summary>
        private SFSObject BuildLoginData(long userId, int profession, int roleDbID, int model, int mapPos, int mapID, bool isTutorial)
        {
            SFSObject ret = new SFSObject();
            ret.PutInt("gameuid", (int)userId);
            ret.PutInt("role", profession);
            ret.PutInt("role_db_id", roleDbID);
            ret.PutInt("blv", SyncConfig.SYNC_CLIENT_VERSION);
            ret.PutBool("supportUDP", true);
            ret.PutInt("model", model);
            if (isTutorial)
            {
                ret.PutUtfString("room_id", string.Format("Tutorial_{0}", userId));
                ret.PutBool("isRobot", true);
            }
            ret.PutInt("pos", mapPos);
            ret.PutInt("mapid", mapID);
            if (DebugToggles.UserFrameSync)
            {
                ret.PutBool("isFrameSync", true);
            }
            return ret;
        }
        #endregion
        #region event(response) from smart fox server
        /// <summary>
        /// <see cref="Sfs2X.Core.SmartFoxConnection.IsConnected"/>
        /// 底层服务器成功连接
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        private void onNetworkClientStateChanged(NetworkClientState oldState, NetworkClientState newState)
        {
            // First link of the chain: once the socket is connected, login is sent with the player
            // id as a string, the player name and the payload built below.
            if (newState == NetworkClientState.Connected)
            {
                // login once network connected established
                SessionSystem session = mNetworkClient.OwnerSysten.Manager.Acquire<SessionSystem>();
                BattleSession p = session.Battle;
                // Profession, position, map and tutorial flag all come from the same
                // BattleSession, so it must be filled in before join.
                var data = BuildLoginData(p.PlayerId, p.Profession, p.RoleDbId, p.Model, p.Pos, p.Mapid, p.IsTutorial);
                mNetworkClient.login(p.Connection.Zone, p.PlayerId.ToString(), p.PlayerName, data);
            }
            else if (newState == NetworkClientState.Disconnected)
            {
                // disconnected
                notifyLeave();
            }
        }



        /// <summary>
        /// <see cref="mNetworkClient.login"/>
        /// 底层服务器登录成功
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        private void onLoginStateChanged(UserLoginState oldState, UserLoginState newState)
        {

            // Second link: a successful login triggers joinRoom, whose result arrives in
            // onSmartfoxRoomStateChanged.
            if (newState == UserLoginState.Logined)
            {
                // join room once login succeed
                mNetworkClient.joinRoom();
            }
            else if (newState == UserLoginState.NotLogined)
            {
                notifyLeave();
            }
        }



        /// <summary>
        /// <see cref="mNetworkClient.joinRoom"/>
        /// 底层服务器进入房间成功
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        private void onSmartfoxRoomStateChanged(RoomState oldState, RoomState newState)
        {
            // OnConnected is raised only here, so listeners hear of a connection only after
            // connect, login and room join have all succeeded; a tracker record and critical-event
            // markers surround it.
            if (newState == RoomState.Joined)
            {
                // room ready, make sure we are from current active scene
                CriticalEvent.Begin(CriticalEventType.Network, "SFS connected");

                GMTracker.Create(GMTracker.CategoryType.BattleRoom).AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_STATE).AppendSegment("connect").Send();
                // notify
                if (OnConnected != null)
                    OnConnected();

                CriticalEvent.End(CriticalEventType.Network, "SFS connected");
            }
            else if (newState == RoomState.None)
            {
                // connect to room lost
                CriticalEvent.Begin(CriticalEventType.Network, "SFS disconnected");

                GMTracker.Create(GMTracker.CategoryType.BattleRoom).AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_STATE).AppendSegment("disconnect").Send();

                notifyLeave();

                CriticalEvent.End(CriticalEventType.Network, "SFS disconnected");
            }
        }


        /// <summary>
        /// 底层用户状态变化事件
        /// </summary>
        /// <param name="evtType"></param>
        /// <param name="user"></param>
        private void onUserEvent(EntityChangedEventType evtType, User user)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, "onUserEvent");

            // 总ID
            int userId = user.Id;
            // A user variable may carry its own Id. When present, it replaces the SFS user id as
            // the lookup key, with the key name chosen by the protocol's UseShortKey flag.
            UserVariable variableID = user.GetVariable(MMO_User.GetKey("Id", ProtocolSpec.singleton.UseShortKey));
            if (variableID != null)
            {
                userId = variableID.GetIntValue();
            }

            switch (evtType)
            {
                // 新增用户事件
                case EntityChangedEventType.Added:
                // Added and Changed share one path, and the map decides which notification
                // follows, so a repeated Added for a known user updates it instead of adding it
                // twice.
                case EntityChangedEventType.Changed:
                    {
                        // add  or change
                        if (mUserMap.ContainsKey(userId))
                        {
                            // change
                            MMO_User mmoUser = mUserMap[userId];
                            // The existing object is refreshed in place, so references that
                            // handlers hold stay valid.
                            mmoUser.IsMine = user.IsItMe;
                            SFSUser2EntityReader reader = new SFSUser2EntityReader(user);
                            mmoUser.read(reader);

                            onMMOUserEntityChanged(mmoUser, EntityChangedEventType.Changed);
                        }
                        else
                        {
                            // add
                            MMO_User mmoUser = new MMO_User();
                            SFSUser2EntityReader reader = new SFSUser2EntityReader(user);
                            mmoUser.read(reader);
                            mmoUser.IsMine = user.IsItMe;
                            // Stored under getId() of the freshly read entity, while later lookups
                            // use userId, so the two must agree for changes and removals to find
                            // the user.
                            mUserMap.Add(mmoUser.getId(), mmoUser);
                            // do NOT le server to set name
                            mmoUser.DisplayName = user.Name;

                            // Dispatched before mPlayerSelf is set, so an Added handler for the
                            // local player may still see PlayerSelf as null on the first add.
                            onMMOUserEntityChanged(mmoUser, EntityChangedEventType.Added);

                            if (mmoUser.IsMine)
                            {
                                // register for self 
                                mPlayerSelf = mmoUser;
                            }
                            GMTracker.Create(GMTracker.CategoryType.Battle).AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_USER_ADD).AppendSegment(mmoUser.DisplayName).Send();
                        }
                        break;
                    }
                // 用户被移除事件
                case EntityChangedEventType.Removed:
                    // Removal of an unknown user is ignored. A known user is dropped from the map
                    // before the handlers and OnMMOUserLostConnection hear of it.
                    if (mUserMap.ContainsKey(userId))
                    {
                        MMO_User mmoUser = mUserMap[userId];
                        mmoUser.IsMine = user.IsItMe;
                        mUserMap.Remove(userId);
                        onMMOUserEntityChanged(mmoUser, EntityChangedEventType.Removed);

                        GMTracker.Create(GMTracker.CategoryType.Battle).AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_USER_REMOVE).AppendSegment(mmoUser.DisplayName).Send();

                        OnMMOUserLostConnection(userId);
                    }
                    break;
            }

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, "onUserEvent");
        }

        private void onMMOUserEntityChanged(MMO_User user, EntityChangedEventType eventType)
        {
            if (DebugToggles.NetDataLogEnabled)
                LogData("onMMOUserEntityChanged[{0}]:{1}", eventType, user.dump());
            // While gated, the user stays in mUserMap but no handler runs; update later replays
            // every stored user as Added.
            if (mPendingInitEntityState != PendingInitState.FinishInit)
            {
                return;
            }

            // Dispatch goes by the runtime type name, and a type with no registered handler is
            // skipped.
            var handler = mEntityTypeHandlerRegister.GetTypeHandler(user.GetType().Name);
            if (handler == null)
                return;
            handler.MessageProcessor(user, eventType);
        }

        /// <summary>
        /// entity item event from smart fox server
        /// </summary>
        /// <param name="evtType"></param>
        /// <param name="item"></param>
        private void onItemEvent(EntityChangedEventType evtType, IMMOItem item)
        {
            // 总ID
            int itemId = item.Id;
            // The item id follows the same rule as users: an Id variable, if present, overrides
            // the SFS item id.
            IMMOItemVariable variableID = item.GetVariable(MMO_User.GetKey("Id", ProtocolSpec.singleton.UseShortKey));
            if (variableID != null)
            {
                itemId = variableID.GetIntValue();
            }

            // Every item event goes through the handler registered for MMO_BulletItem; without it
            // the event is dropped before the item map is touched.
            string typeName = "MMO_BulletItem";
            var handler = mEntityTypeHandlerRegister.GetTypeHandler(typeName);
            if (handler == null)
                return;


            // The registered MessageType is the class that new items are created as through
            // Activator, so it must derive from MMO_BaseItem and have a public parameterless
            // constructor.
            Type sortType = handler.MessageType;

            switch (evtType)
            {
                case EntityChangedEventType.Added:
                case EntityChangedEventType.Changed:
                    {
                        // As with users, a known id becomes a Changed read into the existing
                        // object, and an unknown id creates and stores a new item.
                        if (mItemMap.ContainsKey(itemId))
                        {
                            MMO_BaseItem mmoItem = mItemMap[itemId];

                            SFSItem2EntityReader reader = new SFSItem2EntityReader(item);
                            mmoItem.read(reader);
                            onMMOItemEntityChanged(mmoItem, EntityChangedEventType.Changed);
                        }
                        else
                        {
                            MMO_BaseItem mmoItem = (MMO_BaseItem)Activator.CreateInstance(sortType);
                            SFSItem2EntityReader reader = new SFSItem2EntityReader(item);
                            mmoItem.read(reader);
                            mItemMap.Add(itemId, mmoItem);
                            onMMOItemEntityChanged(mmoItem, EntityChangedEventType.Added);
                        }

                        break;
                    }
                case EntityChangedEventType.Removed:
                    // Removal of an unknown item is ignored; a known one leaves the map before
                    // handlers are told.
                    if (mItemMap.ContainsKey(itemId))
                    {
                        MMO_BaseItem mmoItem = mItemMap[itemId];
                        mItemMap.Remove(itemId);
                        onMMOItemEntityChanged(mmoItem, EntityChangedEventType.Removed);
                    }
                    break;
            }
        }

        private void onMMOItemEntityChanged(MMO_BaseItem mmoItem, EntityChangedEventType eventType)
        {
            if (DebugToggles.NetDataLogEnabled)
                LogData("onMMOItemEntityChanged[{0}]:{1}", eventType, mmoItem.dump());
            // While gated, the item is kept in mItemMap without dispatch, and update replays it as
            // Added later.
            if (mPendingInitEntityState != PendingInitState.FinishInit)
            {
                return;
            }

            // Looked up by the created item's runtime type name, which need not be the
            // MMO_BulletItem name used for creation.
            var handler = mEntityTypeHandlerRegister.GetTypeHandler(mmoItem.GetType().Name);
            if (handler == null)
                return;
            handler.MessageProcessor(mmoItem, eventType);
        }

        /// <summary>
        /// extension response event from smart fox server, contains the readable text message also know as MessageBase
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="response"></param>
        private void onExtensionResponseEvent(string cmd, ISFSObject response)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, "onExtensionResponseEvent");

            //message response is packaged with a readable wrapper of  "data"
            if (response == null)
                return;
            ISFSObject data = response.GetSFSObject("data");
            if (data == null)
                return;

            // Handlers are keyed by the command string, and responses for commands with no handler
            // are dropped after the data check.
            var handler = mMessageTypeHandlerRegister.GetTypeHandler(cmd);
            if (handler == null)
                return;

            // The instance comes from the pool by the handler's MessageType. If that type is not
            // an SFSMessage, the cast yields null and the response is ignored.
            SFSMessage msg = mDataObjectCache.CreateOrReuse(handler.MessageType) as SFSMessage;
            if (msg != null)
            {
                msg.decode(data);
                if (DebugToggles.NetDataLogEnabled)
                    LogData("onExtensionResponseEvent:{0}", msg.dump());
                // pending until all the rest init is done, usually pending used for launch situation where room is ready but other things not ready.
                if (mPendingInitMessageState != PendingInitState.FinishInit)
                {
                    // The closure captures this decoded message and its handler, so update later
                    // runs them exactly as received, in arrival order.
                    Action action = () =>
                    {
                        SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, msg.getName());
                        handler.MessageProcessor(msg);
                        SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network);
                    };
                    mMessageActions.Enqueue(action);
                }
                else
                {
                    SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, msg.getName());
                    handler.MessageProcessor(msg);
                    // Recycled as soon as the handler returns, so handlers must copy anything they
                    // need to keep instead of holding on to the message.
                    msg.Recycle();
                    SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network);
                }
            }

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, "onExtensionResponseEvent");
        }
        #endregion

    }
}
