/*
 * Exposes SyncLogic's base Context and its DataCache publicly, and forwards the game mode to the
 * base constructor.
 */
using DALRITRO.Sync.Controllers;

namespace DALRITRO.Sync
{
	public class SyncLogicDebugable : SyncLogic
	{
		public SyncLogicContext Context { get { return base.Context; } }
		public SyncDataCache DataCache { get { return Context.DataCache; } }


		public SyncLogicDebugable(SyncLogic.GameMode mode = SyncLogic.GameMode.Default) : base(mode) { }
		
	}
}
