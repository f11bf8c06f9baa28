// Stand-in for the SmartFox client's requests (Sfs2X.Requests): zone login and logout, joining and leaving
// a room by name, and an extension request (a command name with its SFSObject parameters). SmartFox.Send
// writes each as one message of the stand-in protocol (Wire.cs).
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Wire;

namespace Sfs2X.Requests
{
    public abstract class BaseRequest
    {
        internal abstract byte[] ToMessage();
    }

    public class LoginRequest : BaseRequest
    {
        private readonly string mUserName;
        private readonly string mZoneName;
        private readonly ISFSObject mParams;

        /// <summary>The server stand-in asks for no password.</summary>
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            mUserName = userName;
            mZoneName = zoneName;
            mParams = parameters;
        }

        internal override byte[] ToMessage()
        {
            return Codec.Message("login", w =>
            {
                w.WriteString("user", mUserName);
                w.WriteString("zone", mZoneName);
                w.WritePropertyName("params");
                Codec.WriteObject(w, mParams ?? new SFSObject());
            });
        }
    }

    public class LogoutRequest : BaseRequest
    {
        internal override byte[] ToMessage()
        {
            return Codec.Message("logout", null);
        }
    }

    public class JoinRoomRequest : BaseRequest
    {
        private readonly string mRoomName;

        public JoinRoomRequest(string roomName)
        {
            mRoomName = roomName;
        }

        internal override byte[] ToMessage()
        {
            return Codec.Message("join", w => w.WriteString("room", mRoomName));
        }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        internal override byte[] ToMessage()
        {
            return Codec.Message("leave", null);
        }
    }

    public class ExtensionRequest : BaseRequest
    {
        private readonly string mExtCmd;
        private readonly ISFSObject mParams;

        /// <summary>
        /// room and useUDP are kept for the caller's sake: the request goes to the room the user is in, over the
        /// one TCP connection.
        /// </summary>
        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP)
        {
            mExtCmd = extCmd;
            mParams = parameters;
        }

        internal override byte[] ToMessage()
        {
            return Codec.Message("ext", w =>
            {
                w.WriteString("cmd", mExtCmd);
                w.WritePropertyName("params");
                Codec.WriteObject(w, mParams ?? new SFSObject());
            });
        }
    }
}
