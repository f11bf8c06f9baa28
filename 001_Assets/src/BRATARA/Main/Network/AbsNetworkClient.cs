/*
 * Defines the connection and login state machine shared by concrete network clients, which supply
 * the transport through the abstract do* methods. Public calls are guarded by the current state:
 * connect and reconnect act only from None, disconnect only from Connected, login only from None
 * and logout only from Logined. Each one starts its operation, then moves to a pending state.
 * Subclasses report completion through onConnected, onDisconnected, onLogin and onLogout, which
 * set the final state through setters that raise change events only on an actual change.
 * handleRequestQueue drains queued requests once the client is both connected and logged in.
 */
using System;
using System.Collections;
using DALRITRO.Basic.Logging;

namespace DALRITRO.Network
{
    public abstract class AbsNetworkClient
    {
        public delegate void LoginStateChangedHandler(UserLoginState oldState, UserLoginState newState);

        public delegate void NetworkClientStateChangedHandler(NetworkClientState oldState, NetworkClientState newState);

        public LoginStateChangedHandler LoginStateChanged { get; set; }

        public NetworkClientStateChangedHandler NetworkClientStateChanged { get; set; }

        public bool IsConnected
        {
            get
            {
                return mClientState == NetworkClientState.Connected;
            }
        }

        public bool IsLogined
        {
            get
            {
                return mLoginState == UserLoginState.Logined;
            }
        }

        /// <summary>
        /// Stores the info for the subclass's doConnect. If the client is already connecting or
        /// connected, the info is replaced but no new attempt starts.
        /// </summary>
        public void connect(IConnectInfo info)
        {
            mConnectInfo = info;
            reconnect();
        }

        public void reconnect()
        {
            switch (mClientState)
            {
                case NetworkClientState.None:
                    // doConnect is invoked before the state moves to Connecting; any state other
                    // than None makes reconnect do nothing.
                    doConnect();
                    ClientState = NetworkClientState.Connecting;
                    break;
            }
        }

        public void disconnect()
        {
            switch (mClientState)
            {
                case NetworkClientState.Connected:
                    doDisconnect();
                    ClientState = NetworkClientState.Disconnecting;
                    break;
            }
        }

        public void login()
        {
            switch (mLoginState)
            {
                case UserLoginState.None:
                    doLogin();
                    // The field is assigned directly, so LoginStateChanged is not raised for the
                    // pending state; onLogin and onLogout go through the setter and do raise it.
                    mLoginState = UserLoginState.LoginPending;
                    break;
            }
        }

        public void logout()
        {
            switch (mLoginState)
            {
                case UserLoginState.Logined:
                    doLogout();
                    mLoginState = UserLoginState.LogoutPending;
                    break;
            }
        }

        /// <summary>
        /// Sends at once through doSendRequest, whatever the connection or login state, without
        /// using the pending queue; null requests are dropped.
        /// </summary>
        public void postQuest(com.selritor.moba.data.AbsMessage request)
        {
            if(request != null)
            {
                doSendRequest(request);
            }
        }

        public void update()
        {
            doUpdate();
        }

        protected NetworkClientState mClientState;

        public NetworkClientState ClientState
        {
            get
            {
                return mClientState;
            }
            protected set
            {
                // The event fires only on a real change, with the previous state passed first;
                // assigning the same state is silent.
                if (mClientState != value)
                {
                    NetworkClientState oldState = mClientState;
                    mClientState = value;
                    onClientStateChanged(oldState, mClientState);
                }
            }
        }

        protected UserLoginState mLoginState;
        public UserLoginState LoginState
        {
            get
            {
                return mLoginState;
            }
            protected set
            {
                if (mLoginState != value)
                {
                    UserLoginState oldState = mLoginState;
                    mLoginState = value;
                    onLoginStateChanged(oldState, mLoginState);
                }
            }
        }

        protected IConnectInfo mConnectInfo;

        protected abstract void doConnect();

        protected abstract void doDisconnect();

        protected abstract void doUpdate();

        protected abstract void doLogin();

        protected abstract void doLogout();

        protected abstract void doSendRequest(com.selritor.moba.data.AbsMessage request);

        /// <summary>
        /// Requests waiting for connection and login, sent in FIFO order by handleRequestQueue.
        /// </summary>
        protected ArrayList mRequestPendingQueue = new ArrayList();

        /// <summary>
        /// Sent requests, keyed by the request object itself; adding the same instance twice makes
        /// Hashtable.Add throw.
        /// </summary>
        protected Hashtable mRequestSended = new Hashtable();

        protected void handleRequestQueue()
        {
            if( !IsConnected)
            {
                return;
            }

            if( !IsLogined)
            {
                return;
            }

            if( mRequestPendingQueue.Count <= 0)
            {
                return;
            }

            // Each request is sent and recorded, and only then removed from the head, so a request
            // whose send or record throws stays queued.
            while( mRequestPendingQueue.Count > 0)
            {
                com.selritor.moba.data.AbsMessage request = (com.selritor.moba.data.AbsMessage)mRequestPendingQueue[0];
                doSendRequest(request);
                mRequestSended.Add(request, request);
                mRequestPendingQueue.RemoveAt(0);
            }
        }

        protected virtual void onConnected()
        {
            ClientState = NetworkClientState.Connected;
        }

        protected virtual void onDisconnected()
        {
            // Returning to None rather than to a separate disconnected state is what lets
            // reconnect start a new attempt.
            ClientState = NetworkClientState.None;
        }

        protected virtual void onLogin()
        {
            LoginState = UserLoginState.Logined;
        }

        protected virtual void onLogout()
        {
            // Logout likewise returns to None, so login can be called again.
            LoginState = UserLoginState.None;
        }

        protected virtual void onClientStateChanged(NetworkClientState oldState, NetworkClientState newState)
        {
            if (NetworkClientStateChanged != null)
            {
                NetworkClientStateChanged(oldState, newState);
            }
        }

        protected virtual void onLoginStateChanged(UserLoginState oldState, UserLoginState newState)
        {
            if (LoginStateChanged != null)
            {
                LoginStateChanged(oldState, newState);
            }
        }

        protected virtual void onErrorEvent()
        {
        }
    }

}
