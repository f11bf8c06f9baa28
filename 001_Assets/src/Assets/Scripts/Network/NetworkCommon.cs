/*
 * Lifecycle enums for the network client connection, user login and room membership, an entity
 * change kind, and connection settings of host, port and zone.
 */
using UnityEngine;

namespace DALRITRO.Network {
    #region network data structure
    public enum NetworkClientState {
        /// <summary>
        /// None is the first, default member of each lifecycle enum.
        /// </summary>
        None,
        Connecting,
        Connected,
        Disconnecting,
        Disconnected,
    }

    public enum UserLoginState {
        None,
        LoginPending,
        Logined,
        LogoutPending,
        NotLogined,
    }

    public enum RoomState {
        None,
        Joining,
        Joined,
        Leaving,
        Left,
    }

    public enum EntityChangedEventType {
        Added,
        Removed,
        Changed,
    }
    public interface IConnectInfo {
        string Host { get; set; }
        int Port { get; set; }
        string Zone { get; set; }
    }


    #endregion
}
