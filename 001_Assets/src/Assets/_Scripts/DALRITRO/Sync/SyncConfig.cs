/*
 * The mutable SYNC_CLIENT_VERSION starts from the readonly configured version, 4.
 */
namespace DALRITRO.Sync
{
	public class SyncConfig
	{
		public static readonly int SYNC_CLIENT_VERSION_CONFIG = 4;

		public static int SYNC_CLIENT_VERSION = SYNC_CLIENT_VERSION_CONFIG;

		public SyncConfig()
		{
		}
	}
}
