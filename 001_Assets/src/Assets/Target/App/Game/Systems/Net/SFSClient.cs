/*
 * Wraps a SmartFox 2X client for the game. It opens a TCP connection, optionally with UDP, logs in
 * to a zone and joins the battle room named in the session. It sends encoded messages as extension
 * requests and passes server events on to delegate callbacks. Three separate states (connection,
 * login and room) change only through the guarded public calls and the SmartFox handlers
 * registered in doConnect. Because the library runs in thread-safe mode, no handler fires until
 * Update calls ProcessEvents. The working order is: connect, wait for Connected, login, wait for
 * Logined (which stores the room name in the battle session), then joinRoom.
 */
using DALRITRO.Basic.Logging;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using System;
using System.Collections.Generic;

namespace Assets.Target.App.Game.Systems.Net
{
    public class SFSClient
    {
        /// <summary>
        /// doLogin stores Zone, UserID, UserName and LoginData before its connection checks, so
        /// these hold the last requested login even when no LoginRequest was sent.
        /// </summary>
        public String Zone { get; private set; }
        public String UserID { get; private set; }
        public String UserName { get; private set; }
        public SFSObject LoginData { get; private set; }
        /// <summary>
        /// Owning system; onSmartFoxLogin and the room-join code use its Manager to acquire the
        /// SessionSystem.
        /// </summary>
        public DALRITRO.App.BaseSystem OwnerSysten { get; private set; }

        /// <summary>
        /// Connection state moves None → Connecting (reconnect) → Connected (onConnected), and back
        /// to None on disconnect or a failed connect; reconnect acts only from None.
        /// </summary>
        DALRITRO.Network.NetworkClientState mClientState;
        /// <summary>
        /// Login state moves None → LoginPending (login, only when connected) → Logined (onLogin) →
        /// LogoutPending (logout) → None (onLogout); the two pending states are written to the
        /// field directly, so LoginStateChanged is not raised for them.
        /// </summary>
        DALRITRO.Network.UserLoginState mLoginState;
        /// <summary>
        /// Rebuilt by every doConnect and null until the first connect; doLogin, doLogout,
        /// doSendRequest and doDisconnect check it for null before using it.
        /// </summary>
        SmartFox mSmartFoxClient;
        ConfigData mConnectConfig;
        /// <summary>
        /// Set by connect and cleared by OnUdpInit when UDP setup fails; doSendRequest passes it to
        /// each ExtensionRequest, so it decides whether messages go by UDP or TCP.
        /// </summary>
        bool mUseUDP;
        public DALRITRO.Network.NetworkStatistic Statistic { get; private set; }

        public SFSClient( DALRITRO.App.BaseSystem system )
        {
            this.OwnerSysten = system;
            this.mConnectConfig = new ConfigData();
            this.mConnectConfig.Debug = false;
            // TcpNoDelay turns off Nagle batching, so small messages are sent at once instead of
            // being held back to be combined.
            this.mConnectConfig.TcpNoDelay = true;
            this.Statistic = new DALRITRO.Network.NetworkStatistic();
            // Starts as an empty object so LoginData is not null before the first login; doLogin
            // replaces it with the caller's object.
            this.LoginData = new SFSObject();
        }

        // Client callbacks
        public delegate void NetworkClientStateChangedHandler( DALRITRO.Network.NetworkClientState oldState, DALRITRO.Network.NetworkClientState newState );
        public delegate void LoginStateChangedHandler( DALRITRO.Network.UserLoginState oldState, DALRITRO.Network.UserLoginState newState );

        /// <summary>
        /// These callbacks are plain delegate properties: assigning one replaces the earlier
        /// handler, so several listeners must be combined with +=. Each callback is checked for
        /// null before it is invoked.
        /// </summary>
        public LoginStateChangedHandler LoginStateChanged { get; set; }
        public NetworkClientStateChangedHandler NetworkClientStateChanged { get; set; }

        public delegate void RoomStateChangedHandler( DALRITRO.Network.RoomState oldState, DALRITRO.Network.RoomState newState );
        public RoomStateChangedHandler RoomStateChanged { get; set; }

        public delegate void UserEventHandler(DALRITRO.Network.EntityChangedEventType evt, User user);
        public UserEventHandler UserEvent { get; set; }
        public delegate void ItemEventHandler(DALRITRO.Network.EntityChangedEventType evt, IMMOItem item);
        public ItemEventHandler ItemEvent { get; set; }
        public delegate void ExtensionResponseEventHandler(String cmd, ISFSObject data);
        public ExtensionResponseEventHandler ExtensionResponseEvent { get; set; }

        /// <summary>
        /// Both log helpers format the message only when their debug toggle is on, so string.Format
        /// costs nothing when logging is off.
        /// </summary>
        protected void Log( string format, params object[] para )
        {
            if( Target.Common.Tools.DebugToggles.NetLogEnabled)
                SCLogger.Log( "<color=#00FFFF>SmartFoxNetClient:{0}</color>", string.Format( format, para ) );
        }
        
        protected void LogData( string format, params object[] para )
        {
            if (Common.Tools.DebugToggles.NetDataLogEnabled)
                SCLogger.Log("<color=#00FFFF>SmartFoxNetClient:{0}</color>", string.Format(format, para));
        }

        public bool IsConnected
        {
            get { return mClientState.Equals( DALRITRO.Network.NetworkClientState.Connected ); }
        }

        public bool IsLogined
        {
            get { return mLoginState.Equals( DALRITRO.Network.UserLoginState.Logined ); }
        }

        // Functions:

        public void connect( String zone, String host, int port, bool useUDP=false  )
        {
            mConnectConfig.Host = host;
            mConnectConfig.Port = port;
            mConnectConfig.Zone = zone;

            mConnectConfig.UdpHost = host;
            mConnectConfig.UdpPort = port;
            this.mUseUDP = useUDP;
            this.reconnect();
        }

        public void reconnect()
        {
            // Only a client in None may start connecting; calls made while Connecting or Connected
            // are ignored.
            if ( mClientState.Equals( DALRITRO.Network.NetworkClientState.None ) )
            {
                doConnect();
                // Connecting is set after doConnect. The CONNECTION event waits in the queue until
                // Update calls ProcessEvents, so it cannot overwrite this state before it is set.
                ClientState = DALRITRO.Network.NetworkClientState.Connecting;
            }
        }

        public void disconnect()
        {
            if ( mClientState.Equals( DALRITRO.Network.NetworkClientState.Connected ) )
            {
                doDisconnect();
                ClientState = DALRITRO.Network.NetworkClientState.Disconnecting;
                // doDisconnect removed the listeners, so no event ends the session: end it here, the next connect starts from None
                onSmartFoxLogout( null );
                onSmartFoxDisconnected( null );
            }
        }

        /// <summary>
        /// Called before a connection exists, this only records the zone, user and extra data:
        /// doLogin returns early and the state stays None, so login must be called again after
        /// Connected.
        /// </summary>
        public void login( String zone, String uid, String uname, SFSObject extra )
        {
            if ( mLoginState.Equals( DALRITRO.Network.UserLoginState.None ) )
            {
                doLogin( zone, uid, uname, extra );
                if ( this.IsConnected )
                    mLoginState = DALRITRO.Network.UserLoginState.LoginPending;
            }
        }

        public void logout()
        {
            if ( mLoginState.Equals( DALRITRO.Network.UserLoginState.Logined ) )
            {
                // Only a Logined client sends LogoutRequest; the server's LOGOUT event then
                // returns the state to None through onSmartFoxLogout.
                doLogout();
                mLoginState = DALRITRO.Network.UserLoginState.LogoutPending;
            }
        }

        /// <summary>
        /// Null requests are dropped; all others are wrapped and sent by doSendRequest.
        /// </summary>
        public void postQuest( com.selritor.moba.data.AbsMessage request )
        {
            if ( request==null )
                return;

            doSendRequest( request );
        }

        public DALRITRO.Network.NetworkClientState ClientState
        {
            get { return mClientState; }

            // As with LoginState and RoomState, the change hook runs only when the value actually
            // changes, so writing the same state again raises no callback.
            protected set
            {
                if ( mClientState != value )
                {
                    var oldState = mClientState;
                    mClientState = value;

                    this.onClientStateChanged( oldState, mClientState );
                }
            }
        }

        public DALRITRO.Network.UserLoginState LoginState
        {
            get { return mLoginState; }

            protected set
            {
                if ( mLoginState != value )
                {
                    var oldState = mLoginState;
                    mLoginState = value;

                    this.onLoginStateChanged( oldState, mLoginState );
                }
            }
        }

        private void doConnect()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doConnect.begin");
            // A fresh SmartFox instance is built on every connection attempt, so every listener is
            // registered again on it and the field no longer points to the previous instance.
            this.mSmartFoxClient = new SmartFox(true);
            // In thread-safe mode, events are queued until ProcessEvents runs, so every handler
            // below runs inside Update on the thread that calls it.
            this.mSmartFoxClient.ThreadSafeMode = true;
            this.mSmartFoxClient.AddEventListener( SFSEvent.CONNECTION, onSmartFoxConnected );
            this.mSmartFoxClient.AddEventListener( SFSEvent.CONNECTION_LOST, onSmartFoxDisconnected );

            this.mSmartFoxClient.AddEventListener( SFSEvent.LOGIN, onSmartFoxLogin );
            this.mSmartFoxClient.AddEventListener( SFSEvent.LOGOUT, onSmartFoxLogout );
            this.mSmartFoxClient.AddEventListener( SFSEvent.LOGIN_ERROR, onSmartFoxLoginError );

            this.mSmartFoxClient.AddEventListener(SFSEvent.ROOM_JOIN, OnSmartFoxRoomJoin);
            this.mSmartFoxClient.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnSmartFoxRoomJoinError);
            this.mSmartFoxClient.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnSmartFoxUserExitRoom);

            this.mSmartFoxClient.AddEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, OnSmartFoxProximityListUpdate);
            this.mSmartFoxClient.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnSmartFoxUserVarsUpdate);
            this.mSmartFoxClient.AddEventListener(SFSEvent.MMOITEM_VARIABLES_UPDATE, OnSmartFoxItemVarListUpdate);

            this.mSmartFoxClient.AddEventListener( SFSEvent.EXTENSION_RESPONSE, onSmartFoxExtensionResponse );
            this.mSmartFoxClient.AddEventListener(SFSEvent.PUBLIC_MESSAGE, onSmartFoxPublicMessage);
            this.mSmartFoxClient.AddEventListener(SFSEvent.PING_PONG, onPingPongMessage);

            // Connect is asynchronous: the outcome arrives later as a CONNECTION event, handled by
            // onSmartFoxConnected.
            this.mSmartFoxClient.Connect( mConnectConfig );
            this.Log( "SFS2X API version: " + this.mSmartFoxClient.Version );
            this.Log( "Connection mode is: " + this.mSmartFoxClient.ConnectionMode );
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doConnect.end");
        }

        private void doDisconnect()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doDisconnect:");
            if ( this.mSmartFoxClient != null )
            {
                this.mSmartFoxClient.RemoveAllEventListeners();
                this.mSmartFoxClient.Disconnect();
            }
        }

        private void doLogin( String zone, String uid, String uname, SFSObject extra )
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doLogin:");
            this.Zone = zone;
            this.UserID = uid;
            this.UserName = uname;
            this.LoginData = extra;

            if ( this.mSmartFoxClient == null )
                return;

            if ( !this.IsConnected )
                return;

            if ( this.IsLogined )
                return;

            // The password is an empty string, so the server receives only the user name, the zone
            // and the extra LoginData object; UserID is not sent.
            this.mSmartFoxClient.Send( new LoginRequest( UserName, "", Zone, LoginData ) );
        }

        private void doLogout()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doLogout:");
            if ( this.mSmartFoxClient == null )
                return;

            if ( !this.IsConnected )
                return;

            if ( !this.IsLogined )
                return;

            this.mSmartFoxClient.Send( new LogoutRequest() );
        }

        private void doSendRequest( com.selritor.moba.data.AbsMessage request )
        {
            DALRITRO.Basic.Logging.CriticalEvent.Trace(DALRITRO.Basic.Logging.CriticalEventType.SFSClient, string.Format("doSendRequest:{0}", request.getName()));

            if(this.mSmartFoxClient==null)
                return;
    
            DALRITRO.Basic.Logging.SmartProfiler.Instance.BeginSample(DALRITRO.Basic.Logging.SmartProfiler.Category.Network, "sfs");
            // encode must return an ISFSObject, because the cast on the next lines throws
            // otherwise.
            object data = request.encode();

            // The payload sent is {data: encoded message, seq: counter}. seq is post-incremented,
            // so the first message carries 0 and the next 1. The counter is never reset, not even
            // by a reconnect.
            ISFSObject param = new SFSObject();
            param.PutSFSObject("data", (ISFSObject)data);
            param.PutLong("seq", mOutMessageSeq++);

            // The message name becomes the extension command and no room is given. The UDP flag
            // follows mUseUDP, so once UDP init has failed, requests go by TCP.
            var req = new ExtensionRequest(request.getName(), param, null, mUseUDP);
            if (Target.Common.Tools.DebugToggles.NetDataLogEnabled)
                this.LogData("doSend:{0}", param.GetDump());
            this.mSmartFoxClient.Send(req);
            DALRITRO.Basic.Logging.SmartProfiler.Instance.EndSample(DALRITRO.Basic.Logging.SmartProfiler.Category.Network, "sfs");
            // Each message name is counted in Statistic after it is sent.
            Statistic.SendMsg(request.getName());
            // Recycle is called on the request here, so callers should not touch it again after
            // postQuest returns.
            request.Recycle();
        }

        /// <summary>
        /// These virtual hooks let a subclass add behaviour; the base versions only set the state
        /// properties, which raise the change callbacks.
        /// </summary>
        protected virtual void onConnected()
        {
            this.ClientState = DALRITRO.Network.NetworkClientState.Connected;
        }

        protected virtual void onDisconnected()
        {
            this.ClientState = DALRITRO.Network.NetworkClientState.None;
        }

        protected virtual void onLogin()
        {
            this.LoginState = DALRITRO.Network.UserLoginState.Logined;
        }

        protected virtual void onLogout()
        {
            this.LoginState = DALRITRO.Network.UserLoginState.None;
        }

        protected virtual void onClientStateChanged( DALRITRO.Network.NetworkClientState oldState, DALRITRO.Network.NetworkClientState newState )
        {
            if ( this.NetworkClientStateChanged != null )
                this.NetworkClientStateChanged( oldState, newState );
        }

        protected virtual void onLoginStateChanged( DALRITRO.Network.UserLoginState oldState, DALRITRO.Network.UserLoginState newState )
        {
            if ( this.LoginStateChanged != null )
                this.LoginStateChanged( oldState, newState );
        }

        protected virtual void onErrorEvent()
        {

        }

        protected void onSmartFoxConnected( BaseEvent evt )
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, string.Format("onSmartFoxConnected:{0}", evt.ToString()));

            // A failed connect is handled as a disconnect, which returns the client to None so
            // reconnect can try again.
            bool isSuccess = (Boolean)evt.Params[ "success" ];
            if ( isSuccess )
            {
                this.Log( "SFS2X API version: " + this.mSmartFoxClient.Version );
                this.Log( "Connection mode is: " + this.mSmartFoxClient.ConnectionMode );

                this.onConnected();
            }
            else
            {
                this.onSmartFoxDisconnected( null );
                this.Log( "Connection failed!, ConnectionMode: " + this.mSmartFoxClient.ConnectionMode );
            }
        }

        protected void onSmartFoxDisconnected( BaseEvent evt )
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxDisconnected");

            // Room state is reset before client state, so RoomStateChanged listeners run before
            // NetworkClientStateChanged reports None. Login state is left unchanged here;
            // disconnect() resets it by calling onSmartFoxLogout first.
            RoomState = DALRITRO.Network.RoomState.None;
            this.onDisconnected();
       }

        protected void onSmartFoxLogin( BaseEvent evt )
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, string.Format("onSmartFoxLogin:{0}", evt.ToString()));
            // A login event without a User is handled as a logout, which resets both login and
            // room state.
            var user = evt.Params[ "user" ] as User;
            if ( user != null )
            {
                var username = user.Name;
                var data = (SFSObject)evt.Params["data"];

                // The room name and faction mapping from the server's login data are written into
                // the shared battle session, where joinRoom later reads RoomName. A key missing
                // from the data leaves the earlier value in place.
                var session = OwnerSysten.Manager.Acquire<Session.SessionSystem>();
            
                if (data != null)
                {
                    if (data.ContainsKey("room_id"))
                    {
                        session.Battle.RoomName = data.GetUtfString("room_id");
                    }

                    if (data.ContainsKey("displayFaction"))
                    {
                        session.Battle.FactionMapping = data.GetInt("displayFaction");
                    }

                }


                Log("onSmartFoxLogin: username:{0} roomid:{1}", username, session.Battle.RoomName);
                // onLogin runs after the session has been filled, so LoginStateChanged listeners
                // already see the new room name.
                this.onLogin();
            }
            else
            {
                this.onSmartFoxLogout( null );
            }
        }

        protected void onSmartFoxLogout( BaseEvent evt )
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxLogout");
            this.onLogout();
            // Login is reset before room, so LoginStateChanged fires before RoomStateChanged.
            RoomState = DALRITRO.Network.RoomState.None;
        }

        protected void onSmartFoxLoginError( BaseEvent evt )
        {
            CriticalEvent.Trace(CriticalEventType.Error, "onSmartFoxLoginError");
            // A login error takes the logout path: a LoginPending state is replaced by None, and
            // LoginStateChanged fires with LoginPending as the old state.
            this.onSmartFoxLogout( null );
        }

        protected void OnSmartFoxRoomJoin( BaseEvent evt )
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "OnSmartFoxRoomJoin");
            //Joined
            RoomState = DALRITRO.Network.RoomState.Joined;
        }

        protected void OnSmartFoxRoomJoinError( BaseEvent evt )
        {
            // msg stays empty when the server sends no errorMessage. The error is still traced,
            // and the room returns to None so joinRoom can be called again.
            string msg = string.Empty;
            if ( evt.Params.Contains( "errorMessage" ) )
            {
                msg = string.Format( "OnSmartFoxRoomJoinError:{0}", evt.Params[ "errorMessage" ] as string );
            }
            CriticalEvent.Trace(CriticalEventType.Error, msg);
            OnSmartFoxUserExitRoom( null );
        }

        protected void OnSmartFoxUserExitRoom( BaseEvent evt )
        {
            CriticalEvent.Begin(CriticalEventType.SFSClient, "OnSmartFoxUserExitRoom");
            // The handler does not read evt, which lets OnSmartFoxRoomJoinError call it with null.
            RoomState = DALRITRO.Network.RoomState.None;
            CriticalEvent.Begin(CriticalEventType.SFSClient, "OnSmartFoxUserExitRoom");
        }

        protected void OnSmartFoxProximityListUpdate( BaseEvent evt )
        {
            this.Log( "OnSmartFoxProximityListUpdate" );
            // Removals are delivered before additions, and users before items. Each list is passed
            // on only when the event carries it and the matching handler is set.
            var removedUsers = (List<User>)evt.Params[ "removedUsers" ];
            if ( removedUsers!=null && this.UserEvent!=null )
            {
                foreach ( User user in removedUsers )
                    this.UserEvent.Invoke(DALRITRO.Network.EntityChangedEventType.Removed, user );
            }
            var addedUsers = (List<User>)evt.Params[ "addedUsers" ];
            if ( addedUsers!=null && this.UserEvent!=null )
            {
                foreach ( User user in addedUsers )
                    this.UserEvent.Invoke(DALRITRO.Network.EntityChangedEventType.Added, user );
            }

            var removedItems = (List<IMMOItem>)evt.Params[ "removedItems" ];
            if ( removedItems!=null && this.ItemEvent!=null )
            {
                foreach ( IMMOItem item in removedItems )
                    this.ItemEvent.Invoke(DALRITRO.Network.EntityChangedEventType.Removed, item );
            }
            var addedItems = (List<IMMOItem>)evt.Params[ "addedItems" ];
            if ( addedItems!=null && this.ItemEvent!=null )
            {
                foreach ( IMMOItem item in addedItems )
                    this.ItemEvent.Invoke(DALRITRO.Network.EntityChangedEventType.Added, item );
            }
        }

        protected void OnSmartFoxUserVarsUpdate( BaseEvent evt )
        {
            this.Log( "OnSmartFoxUserVarsUpdate" );
            var user = evt.Params[ "user" ] as User;
            if ( user!=null && this.UserEvent!=null )
            {
                this.UserEvent.Invoke(DALRITRO.Network.EntityChangedEventType.Changed, user);
            }
        }

        protected void OnSmartFoxItemVarListUpdate( BaseEvent evt )
        {
            this.Log( "OnSmartFoxItemVarListUpdate" );
            // The cast is to the concrete MMOItem, so an item of any other IMMOItem type is not
            // forwarded.
            var mmoItem = evt.Params[ "mmoItem" ] as MMOItem;
            if ( mmoItem!=null && this.ItemEvent!=null )
            {
                this.ItemEvent.Invoke(DALRITRO.Network.EntityChangedEventType.Changed, mmoItem );
            }
        }

        protected void onSmartFoxExtensionResponse( BaseEvent evt )
        {
            var cmd = evt.Params[ "cmd" ] as String;
            var param = evt.Params[ "params" ] as ISFSObject;
            
            this.Log( "onSmartFoxExtensionResponse.cmd = " + cmd );
             if (Common.Tools.DebugToggles.NetDataLogEnabled)
                this.LogData("onSmartFoxExtensionResponse:{0}", param.GetDump());
            // Every response is counted by command name, whether or not a handler is set.
            Statistic.RecieveMsg(cmd);
            if( this.ExtensionResponseEvent!=null )
                this.ExtensionResponseEvent( cmd, param );
        }

        protected void onSmartFoxPublicMessage(BaseEvent evt)
        {
            // A public message's text is used as the command, and the message goes to the same
            // ExtensionResponseEvent as extension responses, so handlers can tell the two sources
            // apart only by cmd.
            var cmd = evt.Params["message"] as String;
            var param = evt.Params["params"] as ISFSObject;
            this.Log("onSmartFoxPublicMessage.cmd = " + cmd);
            Statistic.RecieveMsg(cmd);
            if (Common.Tools.DebugToggles.NetDataLogEnabled)
                this.LogData("onSmartFoxPublicMessage:{0}", param.GetDump());

            if (this.ExtensionResponseEvent != null)
                this.ExtensionResponseEvent(cmd, param);
        }

        protected void onPingPongMessage(BaseEvent evt)
        {
            // The lag value comes from the lag monitor started in onRoomStateChanged and feeds the
            // delay statistic.
            int lag = (int)evt.Params["lagValue"];
            Statistic.UpdateDelay(lag);
        }

        public bool IsInRoom
        {
            get { return mRoomState.Equals( DALRITRO.Network.RoomState.Joined ); }
        }

        /// <summary>
        /// Counts the users of the first joined room only; returns 0 when the state is not Joined
        /// or when the client lists no joined rooms.
        /// </summary>
        public int UserCount
        {
            get
            {
                if ( this.IsInRoom )
                {
                    var rooms = this.mSmartFoxClient.JoinedRooms;
                    if ( rooms != null && rooms.Count > 0 )
                        return rooms[0].UserCount;
                }
                return 0;
            }
        }

        private int mOutMessageSeq = 0;

        DALRITRO.Network.RoomState mRoomState;
        
        public DALRITRO.Network.RoomState RoomState
        {
            get
            {
                return mRoomState;
            }

            protected set
            {
                if ( mRoomState != value )
                {
                    var oldState = mRoomState;
                    mRoomState = value;

                    this.onRoomStateChanged( oldState, mRoomState );
                }
            }
        }

        /// <summary>
        /// Works only from None: doJoinRoom resets Statistic and starts the join, then Joining is
        /// written straight to the field. No RoomStateChanged callback fires until ROOM_JOIN sets
        /// Joined.
        /// </summary>
        public void joinRoom()
        {
            if ( mRoomState.Equals( DALRITRO.Network.RoomState.None ) )
            {
                doJoinRoom();
                mRoomState = DALRITRO.Network.RoomState.Joining;
            }
        }

        /// <summary>
        /// Sends the join in both cases. On success it goes over UDP; on failure mUseUDP is cleared
        /// first, so later extension requests use TCP. The listener is removed after this one use,
        /// and doJoinRoom adds it again for each UDP join.
        /// </summary>
        private void OnUdpInit(BaseEvent evt)
        {
            var session = OwnerSysten.Manager.Acquire<Session.SessionSystem>();
            if ((bool) evt.Params["success"])
            {
                mSmartFoxClient.Send(new JoinRoomRequest(session.Battle.RoomName));
            }
            else
            {
                mUseUDP = false;
                CriticalEvent.Trace(CriticalEventType.SFSClient, "SFSClient.doJoinRoom.TCP");
                mSmartFoxClient.Send(new JoinRoomRequest(session.Battle.RoomName));
            }

            mSmartFoxClient.RemoveEventListener(SFSEvent.UDP_INIT, OnUdpInit);
        }

        /// <summary>
        /// The room name comes from the battle session filled in at login. With UDP, the join
        /// request is sent only after the UDP_INIT event arrives.
        /// </summary>
        protected void doJoinRoom()
        {
            Statistic.Reset();
            if (mUseUDP)
            {
                CriticalEvent.Trace(CriticalEventType.SFSClient, "SFSClient.doJoinRoom.UDP");
                mSmartFoxClient.AddEventListener(SFSEvent.UDP_INIT, OnUdpInit);
                mSmartFoxClient.InitUDP();
            }
            else
            {
                var session = OwnerSysten.Manager.Acquire<Session.SessionSystem>();
                mSmartFoxClient.Send(new JoinRoomRequest(session.Battle.RoomName));
            }
            
        }

        /// <summary>
        /// Works only from Joined; Leaving is written directly, and the next RoomState change, to
        /// None, comes from the USER_EXIT_ROOM handler.
        /// </summary>
        public void leaveRoom()
        {
            if ( mRoomState.Equals( DALRITRO.Network.RoomState.Joined ) )
            {
                doLeaveRoom();
                mRoomState = DALRITRO.Network.RoomState.Leaving;
            }
        }

        protected void doLeaveRoom()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "SFSClient.doLeaveRoom");
            this.mSmartFoxClient.Send( new LeaveRoomRequest() );
        }

        /// <summary>
        /// When the room becomes Joined on a connected client, the lag monitor is started with an
        /// interval argument of 1. This happens only inside the subscriber check, so it requires
        /// RoomStateChanged to have a handler.
        /// </summary>
        protected void onRoomStateChanged( DALRITRO.Network.RoomState oldState, DALRITRO.Network.RoomState newState )
        {       
            CriticalEvent.Begin(CriticalEventType.SFSClient, "onRoomStateChanged");
        
            if ( this.RoomStateChanged != null )
            {
                this.RoomStateChanged( oldState, newState );

                if(newState == DALRITRO.Network.RoomState.Joined && this.mSmartFoxClient != null)
                {
                    try
                    {
                        if(this.mSmartFoxClient.IsConnected)
                            this.mSmartFoxClient.EnableLagMonitor(true, 1);
                    }
                    catch(Exception)
                    {

                    }
                }
            }

            CriticalEvent.End(CriticalEventType.SFSClient, "onRoomStateChanged");
        }

        /// <summary>
        /// Must be called regularly: it advances Statistic and dispatches the queued SmartFox
        /// events, so every handler and callback runs inside this call. Exceptions they throw are
        /// logged here and do not reach the caller.
        /// </summary>
        public void Update( float delta )
        {
            if ( this.mSmartFoxClient != null )
            {
                Statistic.Update(delta);
                try
                {
                    this.mSmartFoxClient.ProcessEvents();
                }
                catch(System.Exception e)
                {
                    SCLogger.LogException(e);
                }
            }
        }
    }

}
