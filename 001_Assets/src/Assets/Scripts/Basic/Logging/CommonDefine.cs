/*
 * Critical-event categories as bit flags, the operations on those events, and a logger interface
 * that takes a message, a stack and a Unity LogType.
 */
using UnityEngine;

namespace DALRITRO.Basic.Logging {
    public enum CriticalEventType : int {
        None = 0,
        /// <summary>
        /// Bit 0 is unused; UserSession starts at 1 &lt;&lt; 1.
        /// </summary>
        UserSession = 1 << 1,
        Network = 1 << 2,
        Module = 1 << 3,
        BattleState = 1 << 4,
        SFSClient = 1 << 5,
        Preload = 1 << 6,
        Helpshift = 1 << 7,
        GetTime = 1 << 8,

        Error = 1 << 15,



        All = ~0,   // ~0代表所有的事件都打印
    }

    public enum CriticalEventOp {
        None,
        Begin,
        End,
        Trace,
    }

    public interface ILogger {
        void Log(string msg, string stack, LogType type);
    }
}
