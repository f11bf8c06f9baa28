/*
 * Runs one battle connection over the SmartFox client library, on top of AbsNetworkClient's
 * connect, login and send flow. doConnect builds the client, wires each SmartFox event to a
 * handler and connects. With ThreadSafeMode the library only dispatches events from ProcessEvents
 * in doUpdate, so every handler here runs on the thread that drives doUpdate. Login sends the
 * player's battle parameters, and the login reply supplies the room name and faction that a later
 * joinRoom uses. Room events move mRoomState and raise RoomStateChanged. Proximity, variable and
 * extension messages are forwarded through the delegate properties, and counts and lag are
 * recorded in Statistic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using DALRITRO.Basic.Logging;
using Assets.Target.Common.Tools;

namespace DALRITRO.Network.SmartFox
{
    /// <summary>
    /// SmartFox 房间客户端(模块架构): 连接、以战斗参数登录、进入登录应答指定的房间,
    /// 转发房间内的用户、物件与扩展消息
    /// </summary>
    public class SmartFoxNetClient : AbsNetworkClient
    {
        public delegate void RoomStateChangedHandler(RoomState oldState, RoomState newState);

        public delegate void UserEventHandler(EntityChangedEventType evt, User user);

        public delegate void ItemEventHandler(EntityChangedEventType evt, IMMOItem item);

        public delegate void ExtensionResponseEventHandler(string cmd, ISFSObject data);

        /// <summary>
        /// These callback slots are plain delegate properties: assigning one replaces any earlier
        /// handler, and each is null-checked before it is raised.
        /// </summary>
        public RoomStateChangedHandler RoomStateChanged { get; set; }

        public UserEventHandler UserEvent { get; set; }

        public ItemEventHandler ItemEvent { get; set; }

        public ExtensionResponseEventHandler ExtensionResponseEvent { get; set; }

        /// <summary>
        /// Reset on each room join, advanced by frame time in doUpdate, and fed with the names of
        /// sent and received messages and with ping lag.
        /// </summary>
        public NetworkStatistic Statistic { get; private set; }

        /// <summary>
        /// 登录应答指定的房间名(战斗令牌)
        /// </summary>
        public string RoomName { get; private set; }

        /// <summary>
        /// 登录应答指定的阵营视角
        /// </summary>
        public int DisplayFaction { get; private set; }

        /// <summary>
        /// These are the battle parameters given at construction. mPlayerName becomes the login
        /// user name; buildLoginData sends the others as login data.
        /// </summary>
        private long mPlayerId;
        private string mPlayerName;
        private int mProfession;
        private int mRoleDbId;
        private int mModel;
        private bool mIsTutorial;
        private int mPos;
        private int mMapId;

        private Sfs2X.SmartFox mSmartFoxClient;
        /// <summary>
        /// Read and then incremented for each outgoing extension request, so the first message
        /// carries seq 0 and the next 1. Nothing here resets it, including a new doConnect on the
        /// same instance.
        /// </summary>
        private int mOutMessageSeq = 0;
        /// <summary>
        /// Disconnects and logouts set this straight back to None without raising RoomStateChanged,
        /// leaving that news to the connection and login state.
        /// </summary>
        private RoomState mRoomState;

        public SmartFoxNetClient(long playerId, string playerName, int profession, int roleDbId, int model, bool isTutorial, int pos, int mapId)
        {
            mPlayerId = playerId;
            mPlayerName = playerName;
            mProfession = profession;
            mRoleDbId = roleDbId;
            mModel = model;
            mIsTutorial = isTutorial;
            mPos = pos;
            mMapId = mapId;

            // RoomName stays empty unless a login reply carries room_id, and doJoinRoom sends
            // whatever it holds at that moment.
            RoomName = string.Empty;
            Statistic = new NetworkStatistic();
        }

        /// <summary>
        /// There are two log channels: Log follows NetLogEnabled, and LogData follows
        /// NetDataLogEnabled and is used for message dumps. The text is formatted only when the
        /// toggle is on.
        /// </summary>
        protected void Log(string format, params object[] para)
        {
            if (DebugToggles.NetLogEnabled)
            {
                SCLogger.Log("<color=#00FFFF>SmartFoxNetClient:{0}</color>", string.Format(format, para));
            }
        }

        protected void LogData(string format, params object[] para)
        {
            if (DebugToggles.NetDataLogEnabled)
            {
                SCLogger.Log("<color=#00FFFF>SmartFoxNetClient:{0}</color>", string.Format(format, para));
            }
        }

        public bool IsInRoom
        {
            get { return mRoomState == RoomState.Joined; }
        }

        /// <summary>
        /// Raises the callback only on a real transition, so a join error followed by a user-exit
        /// event notifies Left once.
        /// </summary>
        private void setRoomState(RoomState newState)
        {
            if (mRoomState != newState)
            {
                RoomState oldState = mRoomState;
                mRoomState = newState;
                onRoomStateChanged(oldState, mRoomState);
            }
        }

        /// <summary>
        /// Sets Joining directly rather than through setRoomState, so no callback fires for None to
        /// Joining; the first notification is Joining to Joined or Joining to Left. Calls made in
        /// any other state are ignored. doConnect must already have run, because doJoinRoom uses
        /// mSmartFoxClient without a null check.
        /// </summary>
        public void joinRoom()
        {
            if (mRoomState == RoomState.None)
            {
                mRoomState = RoomState.Joining;
                doJoinRoom();
            }
        }

        #region AbsNetworkClient
        protected override void doConnect()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doConnect.begin");
            mSmartFoxClient = new Sfs2X.SmartFox(true);
            // In this mode the library queues its events until ProcessEvents is called, which is
            // why doUpdate must keep running for any callback to fire.
            mSmartFoxClient.ThreadSafeMode = true;
            // Every doConnect builds a fresh client and registers the full listener set on it.
            mSmartFoxClient.AddEventListener(SFSEvent.CONNECTION, onSmartFoxConnected);
            mSmartFoxClient.AddEventListener(SFSEvent.CONNECTION_LOST, onSmartFoxDisconnected);

            mSmartFoxClient.AddEventListener(SFSEvent.LOGIN, onSmartFoxLogin);
            mSmartFoxClient.AddEventListener(SFSEvent.LOGOUT, onSmartFoxLogout);
            mSmartFoxClient.AddEventListener(SFSEvent.LOGIN_ERROR, onSmartFoxLoginError);

            mSmartFoxClient.AddEventListener(SFSEvent.ROOM_JOIN, onSmartFoxRoomJoin);
            mSmartFoxClient.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, onSmartFoxRoomJoinError);
            mSmartFoxClient.AddEventListener(SFSEvent.USER_EXIT_ROOM, onSmartFoxUserExitRoom);

            mSmartFoxClient.AddEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, onSmartFoxProximityListUpdate);
            mSmartFoxClient.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, onSmartFoxUserVarsUpdate);
            mSmartFoxClient.AddEventListener(SFSEvent.MMOITEM_VARIABLES_UPDATE, onSmartFoxItemVarListUpdate);

            mSmartFoxClient.AddEventListener(SFSEvent.EXTENSION_RESPONSE, onSmartFoxExtensionResponse);
            mSmartFoxClient.AddEventListener(SFSEvent.PUBLIC_MESSAGE, onSmartFoxPublicMessage);
            mSmartFoxClient.AddEventListener(SFSEvent.PING_PONG, onPingPongMessage);

            // TcpNoDelay disables Nagle batching, so small battle messages go out at once. Host,
            // port and zone come from the base class's mConnectInfo.
            ConfigData config = new ConfigData();
            config.Debug = false;
            config.TcpNoDelay = true;
            config.Host = mConnectInfo.Host;
            config.Port = mConnectInfo.Port;
            config.Zone = mConnectInfo.Zone;

            mSmartFoxClient.Connect(config);
            Log("Connect {0}:{1} zone:{2}", config.Host, config.Port, config.Zone);
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doConnect.end");
        }

        protected override void doDisconnect()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doDisconnect");
            if (mSmartFoxClient != null)
            {
                // Listeners are removed before Disconnect, so the resulting connection-lost event
                // reaches no handler of this client.
                mSmartFoxClient.RemoveAllEventListeners();
                mSmartFoxClient.Disconnect();
            }
        }

        protected override void doUpdate()
        {
            if (mSmartFoxClient != null)
            {
                Statistic.Update(Time.deltaTime);
                // Exceptions from any handler surface through ProcessEvents; they are logged here
                // so that they do not escape the update.
                try
                {
                    mSmartFoxClient.ProcessEvents();
                }
                catch (Exception e)
                {
                    SCLogger.LogError("SmartFoxNetClient.update:{0}", e.ToString());
                }
            }
        }

        protected override void doLogin()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doLogin");
            // Ignored when there is no client, the connection is not up yet, or a login has
            // already succeeded.
            if (mSmartFoxClient == null || !IsConnected || IsLogined)
            {
                return;
            }

            // The login names the same zone used to connect and carries the battle parameters as
            // its extra data object.
            mSmartFoxClient.Send(new LoginRequest(mPlayerName, "", mConnectInfo.Zone, buildLoginData()));
        }

        protected override void doLogout()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doLogout");
            // Mirrors doLogin: a logout is sent only while connected and logged in.
            if (mSmartFoxClient == null || !IsConnected || !IsLogined)
            {
                return;
            }

            mSmartFoxClient.Send(new LogoutRequest());
        }

        protected override void doSendRequest(com.selritor.moba.data.AbsMessage request)
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, string.Format("doSendRequest:{0}", request.getName()));
            if (mSmartFoxClient == null)
            {
                return;
            }

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Network, "sfs");
            // On the wire, the encoded message goes under "data" and the running counter under
            // "seq", and the message name becomes the extension command.
            ISFSObject param = new SFSObject();
            param.PutSFSObject("data", (ISFSObject)request.encode());
            param.PutLong("seq", mOutMessageSeq++);

            if (DebugToggles.NetDataLogEnabled)
            {
                LogData("doSend:{0}", param.GetDump());
            }
            // A null room sends the request to the zone-level extension, and false selects TCP
            // rather than UDP.
            mSmartFoxClient.Send(new ExtensionRequest(request.getName(), param, null, false));
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Network, "sfs");
            Statistic.SendMsg(request.getName());
            // The request's name is read for statistics before Recycle, which is called last.
            request.Recycle();
        }

        /// <summary>
        /// 断开后不再重连, 通知上层离开
        /// </summary>
        protected override void onDisconnected()
        {
            // Only the state changes here, and the base implementation is not called.
            ClientState = NetworkClientState.Disconnected;
        }

        protected override void onLogout()
        {
            LoginState = UserLoginState.NotLogined;
        }
        #endregion

        /// <summary>
        /// 登录参数: 玩家、职业、角色、客户端版本、房间模式、地图位置
        /// </summary>
        private SFSObject buildLoginData()
        {
            SFSObject data = new SFSObject();
            data.PutInt("gameuid", (int)mPlayerId);
            data.PutInt("role", mProfession);
            data.PutInt("role_db_id", mRoleDbId);
            data.PutInt("blv", DALRITRO.Sync.SyncConfig.SYNC_CLIENT_VERSION);
            data.PutBool("supportUDP", true);
            data.PutInt("model", mModel);
            // A tutorial login names its own room from the player id, so player 42 asks for
            // Tutorial_42, and flags robots. Other logins send no room_id.
            if (mIsTutorial)
            {
                data.PutUtfString("room_id", string.Format("Tutorial_{0}", mPlayerId));
                data.PutBool("isRobot", true);
            }
            data.PutInt("pos", mPos);
            data.PutInt("mapid", mMapId);
            // isFrameSync is left out entirely when the toggle is off, rather than sent as false.
            if (DebugToggles.UserFrameSync)
            {
                data.PutBool("isFrameSync", true);
            }
            return data;
        }

        private void doJoinRoom()
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "doJoinRoom");
            // Statistics restart with each join, so they describe only the current room.
            Statistic.Reset();
            mSmartFoxClient.Send(new JoinRoomRequest(RoomName));
        }

        private void onRoomStateChanged(RoomState oldState, RoomState newState)
        {
            CriticalEvent.Begin(CriticalEventType.SFSClient, "onRoomStateChanged");
            if (RoomStateChanged != null)
            {
                RoomStateChanged(oldState, newState);
            }

            // RoomStateChanged listeners run before lag monitoring starts. The monitor pings every
            // 1 second while joined and connected, and its replies arrive as PING_PONG events.
            if (newState == RoomState.Joined && mSmartFoxClient != null && mSmartFoxClient.IsConnected)
            {
                mSmartFoxClient.EnableLagMonitor(true, 1);
            }
            CriticalEvent.End(CriticalEventType.SFSClient, "onRoomStateChanged");
        }

        #region SmartFox events
        private void onSmartFoxConnected(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxConnected");
            // The CONNECTION event also reports failure through its success flag, and a failed
            // attempt takes the same path as a lost connection.
            bool isSuccess = (bool)evt.Params["success"];
            if (isSuccess)
            {
                Log("Connected, SFS2X API version: {0}", mSmartFoxClient.Version);
                onConnected();
            }
            else
            {
                Log("Connection failed");
                onSmartFoxDisconnected(null);
            }
        }

        private void onSmartFoxDisconnected(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxDisconnected");
            // 连接断开, 房间随之失效, 由连接状态通知上层
            mRoomState = RoomState.None;
            onDisconnected();
        }

        private void onSmartFoxLogin(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxLogin");
            // A login event without a user is handled as a logout.
            User user = evt.Params["user"] as User;
            if (user == null)
            {
                onSmartFoxLogout(null);
                return;
            }

            // Both keys are optional, and when one is absent the value from any earlier login
            // stays. They are stored before onLogin, so anything it triggers already sees them.
            ISFSObject data = evt.Params["data"] as ISFSObject;
            if (data != null)
            {
                if (data.ContainsKey("room_id"))
                {
                    RoomName = data.GetUtfString("room_id");
                }
                if (data.ContainsKey("displayFaction"))
                {
                    DisplayFaction = data.GetInt("displayFaction");
                }
            }

            Log("onSmartFoxLogin: username:{0} roomid:{1}", user.Name, RoomName);
            onLogin();
        }

        private void onSmartFoxLogout(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxLogout");
            // 登出后房间随之失效, 由登录状态通知上层
            mRoomState = RoomState.None;
            onLogout();
        }

        private void onSmartFoxLoginError(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.Error, "onSmartFoxLoginError");
            // A refused login resets the room state and marks the client as not logged in, exactly
            // as a logout does.
            onSmartFoxLogout(null);
        }

        private void onSmartFoxRoomJoin(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxRoomJoin");
            setRoomState(RoomState.Joined);
        }

        private void onSmartFoxRoomJoinError(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.Error, string.Format("onSmartFoxRoomJoinError:{0}", evt.Params["errorMessage"]));
            // A failed join ends in Left, not None, so joinRoom will not try again until a
            // disconnect or logout resets the state.
            setRoomState(RoomState.Left);
        }

        private void onSmartFoxUserExitRoom(BaseEvent evt)
        {
            CriticalEvent.Trace(CriticalEventType.SFSClient, "onSmartFoxUserExitRoom");
            setRoomState(RoomState.Left);
        }

        private void onSmartFoxProximityListUpdate(BaseEvent evt)
        {
            Log("onSmartFoxProximityListUpdate");
            // Removals are raised before additions, and users before items. Lists missing from the
            // event, or with no listener set, are skipped.
            var removedUsers = evt.Params["removedUsers"] as List<User>;
            if (removedUsers != null && UserEvent != null)
            {
                foreach (User user in removedUsers)
                {
                    UserEvent(EntityChangedEventType.Removed, user);
                }
            }
            var addedUsers = evt.Params["addedUsers"] as List<User>;
            if (addedUsers != null && UserEvent != null)
            {
                foreach (User user in addedUsers)
                {
                    UserEvent(EntityChangedEventType.Added, user);
                }
            }

            var removedItems = evt.Params["removedItems"] as List<IMMOItem>;
            if (removedItems != null && ItemEvent != null)
            {
                foreach (IMMOItem item in removedItems)
                {
                    ItemEvent(EntityChangedEventType.Removed, item);
                }
            }
            var addedItems = evt.Params["addedItems"] as List<IMMOItem>;
            if (addedItems != null && ItemEvent != null)
            {
                foreach (IMMOItem item in addedItems)
                {
                    ItemEvent(EntityChangedEventType.Added, item);
                }
            }
        }

        private void onSmartFoxUserVarsUpdate(BaseEvent evt)
        {
            // The whole user is reported as Changed; which variables changed is not passed on.
            User user = evt.Params["user"] as User;
            if (user != null && UserEvent != null)
            {
                UserEvent(EntityChangedEventType.Changed, user);
            }
        }

        private void onSmartFoxItemVarListUpdate(BaseEvent evt)
        {
            IMMOItem item = evt.Params["mmoItem"] as IMMOItem;
            if (item != null && ItemEvent != null)
            {
                ItemEvent(EntityChangedEventType.Changed, item);
            }
        }

        private void onSmartFoxExtensionResponse(BaseEvent evt)
        {
            // The message is counted even with no listener, and its dump is built only when data
            // logging is on.
            string cmd = evt.Params["cmd"] as string;
            ISFSObject param = evt.Params["params"] as ISFSObject;

            if (DebugToggles.NetDataLogEnabled && param != null)
            {
                LogData("onSmartFoxExtensionResponse[{0}]:{1}", cmd, param.GetDump());
            }
            Statistic.RecieveMsg(cmd);
            if (ExtensionResponseEvent != null)
            {
                ExtensionResponseEvent(cmd, param);
            }
        }

        private void onSmartFoxPublicMessage(BaseEvent evt)
        {
            // Public room messages reuse the extension channel with the message text as the
            // command, so listeners can tell them apart only by that text.
            string cmd = evt.Params["message"] as string;
            ISFSObject param = evt.Params["params"] as ISFSObject;

            Statistic.RecieveMsg(cmd);
            if (ExtensionResponseEvent != null)
            {
                ExtensionResponseEvent(cmd, param);
            }
        }

        private void onPingPongMessage(BaseEvent evt)
        {
            // The lag value, in milliseconds, comes from the monitor enabled on room join.
            int lag = (int)evt.Params["lagValue"];
            Statistic.UpdateDelay(lag);
        }
        #endregion
    }
}
