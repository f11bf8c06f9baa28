/*
 * Holds the battle parameters of the current session; SFSClient writes RoomName and FactionMapping
 * here from the login response and reads RoomName when joining a room.
 */
using System;

namespace Assets.Target.App.Game.Systems.Session
{

    class BattleSession
    {
        public int Model { get; set; } = 3;

        public Int64 PlayerId { get; set; }
        public string PlayerName { get; set; }
        public int Profession { get; set; }
        public int RoleDbId { get; set; }
        public int FactionMapping { get; set; }
        public bool IsTutorial { get; set; }
        public int Pos { get; set; }
        public int Mapid { get; set; }
        public string RoomName { get; set; }
        /// <summary>
        /// The setter is private, so callers keep the one ConnectionInfo and change its Host, Port
        /// and Zone in place.
        /// </summary>
        public ConnectionInfo Connection { get; private set; } = new ConnectionInfo();

        public class ConnectionInfo
        {
            public string Host { get; set;}
            public int Port { get; set; }
            public string Zone{ get; set;}
        }



    }
}
