// Stand-in for the SmartFox client's events (Sfs2X.Core): an event has its type and its parameters by
// name; the SmartFox stand-in hands them to the listeners added for that type.
using System.Collections;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public BaseEvent(string type, IDictionary args)
        {
            Type = type;
            Params = args ?? new Hashtable();
        }

        public string Type { get; private set; }

        /// <summary>The parameters by name; a missing one reads as null.</summary>
        public IDictionary Params { get; private set; }

        public override string ToString()
        {
            return Type;
        }
    }

    public class SFSEvent : BaseEvent
    {
        public static readonly string CONNECTION = "connection";
        public static readonly string CONNECTION_LOST = "connectionLost";
        public static readonly string LOGIN = "login";
        public static readonly string LOGIN_ERROR = "loginError";
        public static readonly string LOGOUT = "logout";
        public static readonly string ROOM_JOIN = "roomJoin";
        public static readonly string ROOM_JOIN_ERROR = "roomJoinError";
        public static readonly string USER_EXIT_ROOM = "userExitRoom";
        public static readonly string PROXIMITY_LIST_UPDATE = "proximityListUpdate";
        public static readonly string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public static readonly string MMOITEM_VARIABLES_UPDATE = "mmoItemVariablesUpdate";
        public static readonly string EXTENSION_RESPONSE = "extensionResponse";
        public static readonly string PUBLIC_MESSAGE = "publicMessage";
        public static readonly string PING_PONG = "pingPong";
        public static readonly string UDP_INIT = "udpInit";

        public SFSEvent(string type, IDictionary args) : base(type, args)
        {
        }
    }
}
