/*
 * Runs one battle-room connection and sorts what arrives from it. join builds a SmartFoxNetClient
 * from Session and Config and connects it. The client's state events then drive a chain: connected
 * calls login, logged in calls joinRoom, and joined room raises OnConnected. Users and items from
 * the server are kept in two id-keyed maps and passed to entity handlers looked up by type name.
 * Extension responses are decoded into cached message objects and passed to message handlers
 * looked up by command. Until the caller releases them through BlockEntityEvent and
 * BlockMessageEvent, both streams are held back, and the next update() replays them; update must
 * run every frame to pump the client.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Target.App.Game.Network.com.selritor.moba.data;
using Assets.Target.Common.Tools;

using com.selritor.moba.data;
using com.selritor.moba.entitys;

using DALRITRO.Basic.Cache;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Trackers;

using DALRITRO.Network.SmartFox;

using UT_NetWorker;

using SFS = DALRITRO.Network.SmartFox;

namespace DALRITRO.Network
{
    /// <summary>
    /// Player identity that join passes into the SmartFoxNetClient constructor, so it must be
    /// filled before join is called.
    /// </summary>
    public class BattleRoomSession
    {
        #region Session
        public long PlayerId { get; set; }

        public string PlayerName { get; set; }

        public int Profession { get; set; }

        public int RoleDbId { get; set; }
        #endregion
    }

    /// <summary>
    /// Battle launch settings read by join; ConnectionConfig is handed to connect, and the other
    /// values go to the client constructor.
    /// </summary>
    public class BattleRoomConfig
    {
        protected SmartFoxConnectInfo mRoomConfig = new SmartFoxConnectInfo();
        public SmartFoxConnectInfo ConnectionConfig
        {
            get
            {
                return mRoomConfig;
            }
        }

        /// <summary>
        /// Passed as Config.Model to the client constructor in join; it starts at 3 unless set
        /// first.
        /// </summary>
        protected int mModel = 3;
        
        /// <summary>
        /// 玩家在房间里的视角设置，1代表自己为蓝色（玩家1视角），2代表自己为红色（玩家2/电脑视角）。
        /// </summary>
        protected int mFactionMapping = 1;

        public int Model
        {
            get
            {
                return mModel;
            }

            set
            {
                mModel = value;
            }
        }

        /// <summary>
        /// Overwritten from the client's DisplayFaction when login succeeds, so any value set
        /// before join is replaced once the player logs in.
        /// </summary>
        public int FactionMapping
        {
            get
            {
                return mFactionMapping;
            }

            set
            {
                mFactionMapping = value;
            }
        }

        private bool m_IsTutorial;
        public bool IsTutorial
        {
            get
            {
                return m_IsTutorial;
            }
            set
            {
                m_IsTutorial = value;
            }
        }

        /// <summary>
        /// Pos, Mapid and IsTutorial are only stored here and forwarded to the client constructor
        /// in join.
        /// </summary>
        private int m_Pos;
        public int Pos
        {
            get
            {
                return m_Pos;
            }
            set
            {
                m_Pos = value;
            }
        }

        private int m_Mapid;

        public int Mapid
        {
            get
            {
                return m_Mapid;
            }
            set
            {
                m_Mapid = value;
            }
        }

    }

    /// <summary>
    /// Lazily created shared agent that owns at most one SmartFoxNetClient at a time, along with
    /// its user and item maps and its handler registers.
    /// </summary>
    public class BattleRoomAgent
    {
        // 曾经出现过一瞬间的延迟，导致实体事件在消息事件之前收到。
        // 导致方法逻辑里没有加上这种情况考虑，导致一些与不应该出现的实体，在方法逻辑中进行了操作。
        // 改为玩家进入房间并收到房间消息后再开始处理实体变化事件，这样正常情况下能避免不合理的处理。
        private enum PendingInitState
        {
            /// <summary>
            /// Events are stored but not dispatched: entities stay in their maps, and messages are
            /// queued in mMessageActions.
            /// </summary>
            PendingInit,

            /// <summary>
            /// Release has been requested; the next update() replays what was stored and then moves
            /// to FinishInit.
            /// </summary>
            PendingInitPassed,

            /// <summary>
            /// Events are dispatched as soon as they arrive.
            /// </summary>
            FinishInit, 
        };
        
        public delegate void AgentConnectionEventHandler();
        
        public delegate void AgentMessageHandler<TMesage>(TMesage payload);
        
        public delegate void AgentEntityHandler<TEntity>(TEntity response, EntityChangedEventType changedEventType);

        /// <summary>
        /// Receives the resolved id that the removed user was stored under in mUserMap.
        /// </summary>
        public delegate void MMOUserLostConnectionHandler(int userId);

        // -------------------------------------------- // 
        #region Singleton
        private static BattleRoomAgent m_Singleton;
        #endregion

        #region Local User
        /// <summary>
        /// Set when a newly added user reports IsItMe; cleared by Clear.
        /// </summary>
        private MMO_User mPlayerSelf;
        #endregion

        #region 角色实体
        /// <summary>
        /// 压入到阻塞队列里等待特定时机再处理的消息
        /// </summary>
        private Queue<Action> mMessageActions = new Queue<Action>();
        #endregion
        
        #region Methods
        public BattleRoomAgent()
        {
        }

        /// <summary>
        /// 是否阻塞实体事件，直到进入游戏场景完成所有实体的初始化
        /// </summary>
        public bool BlockEntityEvent
        {
            // True in both PendingInit and PendingInitPassed, so it stays true until update() has
            // replayed the stored entities. Setting false does not dispatch anything at once.
            // Setting true again after FinishInit blocks dispatch anew, and on the next release
            // every entity still in the maps is replayed as Added, including ones handlers already
            // saw.
            get { return mPendingInitEntityState != PendingInitState.FinishInit; }
            set
            {
                if (value)
                {
                    mPendingInitEntityState = PendingInitState.PendingInit;
                }
                else
                {
                    mPendingInitEntityState = PendingInitState.PendingInitPassed;
                }
            }
        }
        
        /// <summary>
        /// 是否阻塞消息事件，直到进入游戏场景完成所有实体的初始化
        /// </summary>
        public bool BlockMessageEvent
        {
            // Same rules as BlockEntityEvent, but for the extension-message queue. Messages that
            // arrive while this is true run in arrival order on the update() after it is set to
            // false.
            get { return mPendingInitMessageState != PendingInitState.FinishInit; }
            set
            {
                if (value)
                {
                    mPendingInitMessageState = PendingInitState.PendingInit;
                }
                else
                {
                    mPendingInitMessageState = PendingInitState.PendingInitPassed;
                }
            }
        }

        protected void Log(string format, params object[] para)
        {
            // The string.Format call sits inside the check, so no formatting work is done while
            // network logging is off.
            if (DebugToggles.NetLogEnabled)
            {
                SCLogger.Log("<color=#00FFFF>BattleRoomAgent:{0}</color>", string.Format(format, para));
            }
        }

        protected void LogData(string format, params object[] para)
        {
            if (DebugToggles.NetDataLogEnabled)
            {
                SCLogger.Log("<color=#00FFFF>BattleRoomAgent:{0}</color>", string.Format(format, para));
            }
        }
        
        /// <summary>
        /// 传入的静态实例
        /// </summary>
        public static BattleRoomAgent singleton
        {
            // Created on the first access and kept afterwards; leave does not reset it, so the
            // handlers and maps belong to this one object for the life of the process.
            get
            {
                if (m_Singleton == null)
                {
                    m_Singleton = new BattleRoomAgent();
                }
                return m_Singleton;
            }
        }

        /// <summary>
        /// While true, sendRequest drops requests silently; join resets it to false.
        /// </summary>
        public bool IgnoreRequest { get; set; }

        public BattleRoomSession Session
        {
            get { return mSession; }
        }

        /// <summary>
        /// 战斗发起时需要的配置参数
        /// </summary>
        public BattleRoomConfig Config
        {
            get { return mConfig; }
        }

        public string BattleToken
        {
            // This is the room name of the current client, so it is empty before join and after
            // leave.
            get
            {
                if (mNetworkClient != null)
                {
                    return mNetworkClient.RoomName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public List<MMO_User> GetAllUsers()
        {
            // Returns a copy, so callers can change the list without touching mUserMap; the order
            // follows dictionary enumeration.
            List<MMO_User> lUsers = new List<MMO_User>();
            foreach (var lUser in mUserMap.Values)
            {
                lUsers.Add(lUser);
            }
            return lUsers;
        }

        public ObjectCache DataObjectCache
        {
            get { return mDataObjectCache; }
        }

        public void addMessageHandler<TMessage>(Action<SFSMessage> handler) where TMessage : SFSMessage
        {
            // Handlers are registered by message type, but dispatch in onExtensionResponseEvent
            // looks them up by the response's command string and builds the object from the
            // handler's MessageType.
            mMessageTypeHandlerRegister.RegisterTypeHandler<TMessage>(handler);
        }

        public void ClearMessageHandlersForType<TMessage>() where TMessage : SFSMessage
        {
            mMessageTypeHandlerRegister.UnregisterTypeHandlers<TMessage>();
        }

        /// <summary>
        ///  移除所有消息接收监听器
        /// </summary>
        public void clearAllMessageHandlers()
        {
            // Called by leave, so handlers must be registered again after each leave before
            // messages are expected.
            mMessageTypeHandlerRegister.UnregisterAll();
        }

        public void addEntityHandler<TEntity>(Action<SFSMessage, EntityChangedEventType> handler) where TEntity : SFSMessage
        {
            // Dispatch looks the handler up by the runtime class name of the user or item object.
            // For items, creation also uses the handler registered under "MMO_BulletItem".
            mEntityTypeHandlerRegister.RegisterTypeHandler<TEntity>(handler);
        }

        public void clearAllEntityHandlers()
        {
            mEntityTypeHandlerRegister.UnregisterAll();
        }

        public bool IsConnected
        {
            get
            {
                if (mNetworkClient != null)
                {
                    // Needs all three at once: a socket connection, a completed login and
                    // membership of a room. This is false during the connect-login-join chain.
                    return mNetworkClient.IsConnected && mNetworkClient.IsLogined && mNetworkClient.IsInRoom;
                }
                else
                {
                    return false;
                }
            }
        }

        public int UserCount
        {
            get
            {
                return mUserMap.Count;
            }
        }

        public NetworkStatistic Statistic
        {
            get
            {
                // Null before join and after leave, because the type test fails on a null client.
                if (mNetworkClient is SmartFoxNetClient)
                {
                    return ((SmartFoxNetClient)mNetworkClient).Statistic;
                }
                else
                {
                    return null;
                }
            }
        }

        public MMO_User PlayerSelf
        {
            get { return mPlayerSelf; }
        }
        #endregion
        
        #region Notifications
        /// <summary>
        /// 客户端成功建立新链接
        /// </summary>
        public AgentConnectionEventHandler OnConnected;

        /// <summary>
        /// 断开连接的消息，不区分是主动断开还是异常断开
        /// </summary>
        public AgentConnectionEventHandler OnDisconnected;
        
        /// <summary>
        /// Raised last when a known user is removed, after the map removal and the Removed
        /// dispatch.
        /// </summary>
        public MMOUserLostConnectionHandler OnMMOUserLostConnection;
        #endregion
        
        #region Actions
        public void join()
        {
            // Session and Config must be set before this call, since their values go into the
            // client constructor. Event handlers are attached before connect so that the first
            // state change reaches onNetworkClientStateChanged and starts the login chain.
            Log("Connect.start");

            IgnoreRequest = false;

            mNetworkClient = new SmartFoxNetClient(
                Session.PlayerId,
                Session.PlayerName,
                Session.Profession,
                Session.RoleDbId,
                Config.Model, Config.IsTutorial,
                Config.Pos, Config.Mapid);

            mNetworkClient.LoginStateChanged += onLoginStateChanged;
            mNetworkClient.NetworkClientStateChanged += onNetworkClientStateChanged;
            mNetworkClient.RoomStateChanged += onSmartfoxRoomStateChanged;

            mNetworkClient.UserEvent += onUserEvent;
            mNetworkClient.ItemEvent += onItemEvent;
            mNetworkClient.ExtensionResponseEvent += onExtensionResponseEvent;
            mNetworkClient.connect(mConfig.ConnectionConfig);

            // Both streams start blocked on every join, so the caller must set BlockEntityEvent
            // and BlockMessageEvent to false once the scene is ready, or nothing is ever
            // dispatched.
            mPendingInitEntityState = PendingInitState.PendingInit;
            mPendingInitMessageState = PendingInitState.PendingInit;
            Log("Connect.end");
        }

        public void leave()
        {
            // The field is cleared first and the events are detached before disconnect, so this
            // leave does not raise OnDisconnected through the state handlers. Clear runs even when
            // there was no client.
            SCLogger.Log("Disconnect.start");

            SmartFoxNetClient lNetClient = mNetworkClient;
            mNetworkClient = null;
            if (lNetClient != null)
            {
                lNetClient.LoginStateChanged -= onLoginStateChanged;
                lNetClient.NetworkClientStateChanged -= onNetworkClientStateChanged;
                lNetClient.RoomStateChanged -= onSmartfoxRoomStateChanged;

                lNetClient.UserEvent -= onUserEvent;
                lNetClient.ItemEvent -= onItemEvent;
                lNetClient.ExtensionResponseEvent -= onExtensionResponseEvent;
                lNetClient.disconnect();
                clearAllEntityHandlers();
                clearAllMessageHandlers();
                Log("Disconnect.process");
            }
            Log("Disconnect.end");
            Clear();
        }

        // 清理非本场战斗持有的数据
        public void Clear()
        {
            // Drops per-battle data only; the pending states, the Session, the Config and any
            // handlers that remain are left as they are.
            mItemMap.Clear();
            mUserMap.Clear();
            mMessageActions.Clear();
            mPlayerSelf = null;

            mDataObjectCache.Clear();
        }

        private void notifyLeave()
        {
            if (OnDisconnected != null)
            {
                OnDisconnected();
            }
        }

        #region 周期性处理处理网络数据的周期函数（每帧调用）
        public void update()
        {
            // The client is pumped first, so events it raises this frame are stored or dispatched
            // before the release checks below run.
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, "update");
            if (mNetworkClient != null)
            {
                mNetworkClient.update();
            }

            // The state moves to FinishInit before the replay because onMMOUserEntityChanged and
            // onMMOItemEntityChanged return early in any other state. For example, with two users
            // and one item stored, this frame dispatches three Added events: users first, then
            // items.
            if (mPendingInitEntityState == PendingInitState.PendingInitPassed)
            {
                mPendingInitEntityState = PendingInitState.FinishInit;
                // 处理阻塞的实体消息
                foreach (var lUserPair in mUserMap)
                {
                    onMMOUserEntityChanged(lUserPair.Value, EntityChangedEventType.Added);
                }
                
                foreach (var lItemPair in mItemMap)
                {
                    onMMOItemEntityChanged(lItemPair.Value, EntityChangedEventType.Added);
                }
            }

            if (mPendingInitMessageState == PendingInitState.PendingInitPassed)
            {
                // FinishInit is set before the queue is drained, so a message arriving while a
                // queued action runs is dispatched directly rather than added to the queue being
                // enumerated. The queue is cleared only after every action has run.
                mPendingInitMessageState = PendingInitState.FinishInit;
                // 处理阻塞的实体消息
                foreach (var lAction in mMessageActions)
                {
                    lAction();
                }
                mMessageActions.Clear();
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, "update");
        }
        #endregion

        #region 消息发送接口
        
        /// <summary>
        /// 请求
        /// </summary>
        /// <typeparam name="TMessage">请求序列化的消息类型</typeparam>
        /// <param name="request">序列化消息</param>
        public void sendRequest<TMessage>(TMessage request) where TMessage : SFSMessage
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, string.Format("sendRequest:{0}", request.getName()));
            // A request is dropped without error when IgnoreRequest is set or no client exists;
            // dump is built only when data logging is on.
            if (IgnoreRequest)
            {
                return;
            }
            if (mNetworkClient != null)
            {
                if (DebugToggles.NetDataLogEnabled)
                {
                    LogData("sendRequest:{0}", request.dump());
                }
                mNetworkClient.postQuest(request);
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, string.Format("sendRequest:{0}", request.getName()));
        }
        
        #endregion
        
        #region 服务器消息事件的Delegate
        private void onNetworkClientStateChanged(NetworkClientState oldState, NetworkClientState newState)
        {
            // First link of the chain: a finished socket connection triggers login, and a lost one
            // raises OnDisconnected.
            if (newState == NetworkClientState.Connected) 
            {
                mNetworkClient.login();
            } else if (newState == NetworkClientState.Disconnected) 
            {
                notifyLeave();
            }
        }

        private void onLoginStateChanged(UserLoginState oldState, UserLoginState newState)
        {
            // Second link: the faction view is copied from the client before joinRoom, so it is in
            // place by the time OnConnected fires.
            if (newState == UserLoginState.Logined)
            {
                mConfig.FactionMapping = mNetworkClient.DisplayFaction;
                mNetworkClient.joinRoom();
            }
            else if (newState == UserLoginState.NotLogined)
            {
                notifyLeave();
            }
        }

        private void onSmartfoxRoomStateChanged(RoomState oldState, RoomState newState)
        {
            // Third link: OnConnected fires only once the room is joined, not on socket connect.
            // OnDisconnected can come from any of three handlers, so subscribers may receive it
            // more than once for one drop.
            if (newState == RoomState.Joined)
            {
                CriticalEvent.Begin(CriticalEventType.Network, "SFS connected");
                GMTracker.Create(GMTracker.CategoryType.BattleRoom)
                    .AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_STATE)
                    .AppendSegment("connect")
                    .Send();
                if (OnConnected != null)
                {
                    OnConnected();
                }
                CriticalEvent.End(CriticalEventType.Network, "SFS connected");
            }
            else if (newState == RoomState.Left)
            {
                CriticalEvent.Begin(CriticalEventType.Network, "SFS disconnected");
                GMTracker.Create(GMTracker.CategoryType.BattleRoom)
                    .AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_STATE)
                    .AppendSegment("disconnect")
                    .Send();
                notifyLeave();
                CriticalEvent.End(CriticalEventType.Network, "SFS disconnected");
            }
        }

        private void onUserEvent(EntityChangedEventType evtType, Sfs2X.Entities.User user)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, "onUserEvent");
            // The id starts as the SmartFox user id and is replaced by the user's "Id" variable
            // when present. The variable's key name depends on ProtocolSpec.UseShortKey.
            int lId = user.Id;
            Sfs2X.Entities.Variables.UserVariable lVar = user.GetVariable(MMO_User.GetKey("Id",
                    ProtocolSpec.singleton.UseShortKey));
            if (lVar != null)
            {
                lId = lVar.GetIntValue();
            }

            switch (evtType)
            {
                // Added and Changed are handled alike. A known id rereads into the existing object
                // and dispatches Changed, even for an Added event. An unknown id creates an entity
                // and dispatches Added.
                case EntityChangedEventType.Added:
                case EntityChangedEventType.Changed:
                    if (mUserMap.ContainsKey(lId))
                    {
                        MMO_User lUserData = mUserMap[lId];
                        lUserData.IsMine = user.IsItMe;
                        SFSUser2EntityReader lReader = new SFSUser2EntityReader(user);
                        lUserData.read(lReader);
                        onMMOUserEntityChanged(lUserData, EntityChangedEventType.Changed);
                    }
                    else
                    {
                        MMO_User lUserData = new MMO_User();
                        SFSUser2EntityReader lReader = new SFSUser2EntityReader(user);
                        lUserData.read(lReader);
                        lUserData.IsMine = user.IsItMe;
                        // 此处保存玩家的Id是SFS服务器端的Id，非数据库id
                        mUserMap.Add(lUserData.getId(), lUserData);

                        // Set after read, so the entity carries the SmartFox user name whatever
                        // read wrote.
                        lUserData.DisplayName = user.Name;

                        // Dispatched before mPlayerSelf is assigned, so a handler for the local
                        // player's Added event still sees the previous PlayerSelf.
                        onMMOUserEntityChanged(lUserData, EntityChangedEventType.Added);

                        if (lUserData.IsMine)
                        {
                            mPlayerSelf = lUserData;
                        }

                        GMTracker.Create(GMTracker.CategoryType.Battle)
                            .AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_USER_ADD)
                            .AppendSegment(lUserData.DisplayName)
                            .Send();
                    }
                    break;
                case EntityChangedEventType.Removed:
                    // Removal of an id that is not in the map is ignored: no dispatch, no tracking
                    // and no lost-connection callback.
                    if (mUserMap.ContainsKey(lId))
                    {
                        MMO_User lUserData = mUserMap[lId];
                        lUserData.IsMine = user.IsItMe;
                        mUserMap.Remove(lId);
                        onMMOUserEntityChanged(lUserData, EntityChangedEventType.Removed);

                        GMTracker.Create(GMTracker.CategoryType.Battle)
                            .AppendSegment(GMTracker.SEGMENT_BATTLE_ROOM_USER_REMOVE)
                            .AppendSegment(lUserData.DisplayName)
                            .Send();

                        if (OnMMOUserLostConnection != null)
                        {
                            OnMMOUserLostConnection(lId);
                        }
                    }
                    break;
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, "onUserEvent");
        }

        // 阻塞一部分实体，直到场景初始化完成
        private void onMMOUserEntityChanged(MMO_User user, EntityChangedEventType eventType)
        {
            // The entity is already in mUserMap when this is called.
            if (DebugToggles.NetDataLogEnabled)
            {
                LogData("onMMOUserEntityChanged[{0}]:{1}", eventType, user.dump());
            }
            // While blocked, the event is only logged. An Added or Changed entity stays in the map
            // and is replayed as Added later. A Removed one has already left the map, so its
            // removal is never delivered.
            if (mPendingInitEntityState != PendingInitState.FinishInit)
            {
                return;
            }
            var lHandler = mEntityTypeHandlerRegister.GetTypeHandler(user.GetType().Name);
            if (lHandler == null)
            {
                return;
            }
            lHandler.MessageProcessor(user, eventType);
        }

        private void onItemEvent(EntityChangedEventType evtType, Sfs2X.Entities.IMMOItem item)
        {
            int lId = item.Id;
            // 子弹加载到本地，如果是其他玩家，需要设置Id
            Sfs2X.Entities.Variables.IMMOItemVariable lVar = item.GetVariable(MMO_User.GetKey("Id",
                    ProtocolSpec.singleton.UseShortKey));
            if (lVar != null)
            {
                lId = lVar.GetIntValue();
            }
            
            // Every item is created from the handler registered under this one name. If that
            // handler is missing, all item events are dropped before the map is touched.
            string className = "MMO_BulletItem";

            var lSFSTypeHandler = mEntityTypeHandlerRegister.GetTypeHandler(className);
            if (lSFSTypeHandler == null)
            {
                return;
            }
            Type lType = lSFSTypeHandler.MessageType;

            switch (evtType)
            {
                case EntityChangedEventType.Added:
                case EntityChangedEventType.Changed:
                    if (mItemMap.ContainsKey(lId))
                    {
                        MMO_BaseItem lUserData = mItemMap[lId];
                        SFSItem2EntityReader lReader = new SFSItem2EntityReader(item);
                        lUserData.read(lReader);
                        onMMOItemEntityChanged(lUserData, EntityChangedEventType.Changed);
                    }
                    else
                    {
                        // The registered MessageType needs a public parameterless constructor and
                        // must derive from MMO_BaseItem, otherwise creation or the cast throws.
                        MMO_BaseItem lUserData = (MMO_BaseItem)Activator.CreateInstance(lType);
                        SFSItem2EntityReader lReader = new SFSItem2EntityReader(item);
                        lUserData.read(lReader);
                        mItemMap.Add(lId, lUserData);
                        onMMOItemEntityChanged(lUserData, EntityChangedEventType.Added);
                    }
                    break;
                case EntityChangedEventType.Removed:
                    if (mItemMap.ContainsKey(lId))
                    {
                        MMO_BaseItem lUserData = mItemMap[lId];
                        mItemMap.Remove(lId);
                        onMMOItemEntityChanged(lUserData, EntityChangedEventType.Removed);
                    }
                    break;
            }
        }

        // 阻塞一部分实体，直到场景初始化完成
        private void onMMOItemEntityChanged(MMO_BaseItem mmoItem, EntityChangedEventType eventType)
        {
            // Uses the same blocking rule as onMMOUserEntityChanged. The handler is found by the
            // created object's class name, so it matches only if that name is registered.
            if (DebugToggles.NetDataLogEnabled)
            {
                LogData("onMMOItemEntityChanged[{0}]:{1}", eventType, mmoItem.dump());
            }
            if (mPendingInitEntityState != PendingInitState.FinishInit)
            {
                return;
            }
            var lHandler = mEntityTypeHandlerRegister.GetTypeHandler(mmoItem.GetType().Name);
            if (lHandler == null)
            {
                return;
            }
            lHandler.MessageProcessor(mmoItem, eventType);
        }

        private void onExtensionResponseEvent(string cmd, Sfs2X.Entities.Data.ISFSObject response)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, "onExtensionResponseEvent");
            // A response is dropped silently if it is null, has no "data" object, or has a command
            // with no registered handler.
            if (response == null)
            {
                return;
            }
            Sfs2X.Entities.Data.ISFSObject lData = response.GetSFSObject("data");

            if (lData == null)
            {
                return;
            }

            var lHandler = mMessageTypeHandlerRegister.GetTypeHandler(cmd);

            if (lHandler == null)
            {
                return;
            }
            // The object comes from the shared cache by the handler's MessageType. The as-cast
            // yields null for types that are not SFSMessage, and the message is then skipped.
            SFSMessage lMsg = mDataObjectCache.CreateOrReuse(lHandler.MessageType) as SFSMessage;

            if (lMsg != null)
            {
                lMsg.decode(lData);

                if (DebugToggles.NetDataLogEnabled)
                {
                    LogData("onExtensionResponseEvent:{0}", lMsg.dump());
                }

                // The closure captures this message object and its handler, and update() runs it
                // after release.
                if (mPendingInitMessageState != PendingInitState.FinishInit)
                {
                    // 早于模拟延迟的消息有可能被先接到并处理，将该消息保存后在模拟延迟后处理
                    mMessageActions.Enqueue(() =>
                        {
                            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, lMsg.getName());
                            lHandler.MessageProcessor(lMsg);
                            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network);
                        });
                }
                else
                {
                    SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, lMsg.getName());
                    lHandler.MessageProcessor(lMsg);
                    // The message goes back to the cache right after its handler returns, so
                    // handlers must not keep a reference to it.
                    lMsg.Recycle();
                    SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network);
                }
            }

            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, "onExtensionResponseEvent");
        }
        #endregion
        #endregion
        
        #region Session
        /// <summary>
        /// Created once and reused across joins, so values set for one battle carry over unless the
        /// caller overwrites them.
        /// </summary>
        private BattleRoomSession mSession = new BattleRoomSession();
        #endregion

        #region Config
        private BattleRoomConfig mConfig = new BattleRoomConfig();
        #endregion

        #region 服务器端
        /// <summary>
        /// Null before join and after leave; every use checks it.
        /// </summary>
        private SmartFoxNetClient mNetworkClient;
        #endregion

        private ObjectCache mDataObjectCache = new ObjectCache();

        #region MessageDispatch
        /// <summary>
        /// Command-keyed message handlers; they survive Clear and are emptied by leave only when a
        /// client existed.
        /// </summary>
        private SFSTypeHandlerRegister<Action<SFSMessage>> 
            mMessageTypeHandlerRegister = new SFSTypeHandlerRegister<Action<SFSMessage>>();

        private SFSTypeHandlerRegister<Action<SFSMessage, EntityChangedEventType>> 
            mEntityTypeHandlerRegister = new SFSTypeHandlerRegister<Action<SFSMessage, EntityChangedEventType>>();
        #endregion

        #region 角色实体
        /// <summary>
        /// Keyed by the resolved id from onUserEvent; the replay in update() and GetAllUsers read
        /// from here.
        /// </summary>
        private Dictionary<int, MMO_User> mUserMap = new Dictionary<int, MMO_User>();

        private Dictionary<int, MMO_BaseItem> mItemMap = new Dictionary<int, MMO_BaseItem>();

        /// <summary>
        /// Both states start in PendingInit, so events that arrive before join or before release
        /// are held.
        /// </summary>
        private PendingInitState mPendingInitEntityState = PendingInitState.PendingInit;

        private PendingInitState mPendingInitMessageState = PendingInitState.PendingInit;
        #endregion
    }

}
