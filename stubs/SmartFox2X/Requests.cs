// Stand-in for the SmartFox client's requests (Sfs2X.Requests): zone login and logout, joining and leaving
// a room by name, and an extension request (a command name with its SFSObject parameters). SmartFox.Send
// writes each as one message of the stand-in protocol (Wire.cs).
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Wire;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public abstract class BaseRequest : IRequest
    {
        internal abstract byte[] ToMessage();
    }

    public class LoginRequest : BaseRequest
    {
        private readonly string mUserName;
        private readonly string mPassword;
        private readonly string mZoneName;
        private readonly ISFSObject mParams;

        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            mUserName = userName;
            mPassword = password;
            mZoneName = zoneName;
            mParams = parameters;
        }

        internal override byte[] ToMessage()
        {
            return Codec.Message("login", w =>
            {
                w.WriteString("user", mUserName);
                w.WriteString("password", mPassword);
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
        private readonly Room mRoom;

        /// <summary>useUDP is kept for the caller's sake: every message goes over the one TCP connection.</summary>
        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP)
        {
            mExtCmd = extCmd;
            mParams = parameters;
            mRoom = room;
        }

        internal override byte[] ToMessage()
        {
            return Codec.Message("ext", w =>
            {
                w.WriteString("cmd", mExtCmd);
                w.WritePropertyName("params");
                Codec.WriteObject(w, mParams ?? new SFSObject());
                if (mRoom != null)
                {
                    w.WriteNumber("room", mRoom.Id);
                }
            });
        }
    }
}
