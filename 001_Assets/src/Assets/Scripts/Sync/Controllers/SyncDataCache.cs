/*
 * Object cache that also keeps a reference to its sync logic context.
 */
namespace DALRITRO.Sync.Controllers
{
    using DALRITRO.Basic.Cache;

    public class SyncDataCache : ObjectCache
    {
        SyncLogicContext mContext;

        public SyncDataCache(SyncLogicContext context)
        {
            mContext = context;
        }
    }
}
