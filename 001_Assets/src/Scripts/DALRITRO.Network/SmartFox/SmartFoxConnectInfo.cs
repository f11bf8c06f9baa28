/*
 * Holds the host, port and zone for a SmartFox connection, starting from fixed defaults that
 * callers can overwrite.
 */
namespace DALRITRO.Network.SmartFox
{
	public class SmartFoxConnectInfo :IConnectInfo
	{
		protected string mHost="203.0.113.10";
		protected int mPort=80;
		protected string mZone = "Moba";

		public string Host {
			get{ return mHost; }
			set{ mHost = value; }
		}

		public int Port {
			get{ return mPort; }
			set{ mPort = value; }
		}

		public string Zone {
			get { return mZone; }
			set { mZone = value; }
		}
	}
}
