/*
 * Tick hooks: logic processors get a SyncLogicContext, and render processors get a frame delta
 * time.
 */
using UnityEngine;

namespace DALRITRO.Sync.Controllers {
    public interface ISyncLogicProcessor {
        void TickLogicFrame(SyncLogicContext context);
    }

    public interface ISyncRenderProcessor {
        void TickRenderFrame(float deltaTime);
    }

}
