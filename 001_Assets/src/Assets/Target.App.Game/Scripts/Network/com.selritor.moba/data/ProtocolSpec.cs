/*
 * Holds one lazily created, process-wide protocol setting that the shown entity readers and
 * writers consult to choose between full and short field keys.
 */
using com.selritor.moba.entitys;

namespace Assets.Target.App.Game.Network.com.selritor.moba.data
{
	internal class ProtocolSpec
	{
		private static ProtocolSpec m_Singleton = null;
		protected ProtocolConfig mConfig = new ProtocolConfig();

		public ProtocolSpec() { }

		public static ProtocolSpec singleton {
			get {
				if (m_Singleton == null) {
					m_Singleton = new ProtocolSpec();
				}
				return m_Singleton;
			}
		}

		public bool UseShortKey { 
			// Stored as 1 or 0; the getter treats any positive value as true.
			set { mConfig.setUseshortkey(value == false ? 0 : 1); }
			get { return mConfig.getUseshortkey() > 0; }
		}
	}
}
