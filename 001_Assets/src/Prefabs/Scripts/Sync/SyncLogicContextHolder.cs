/*
 * Base for sync controllers: keeps the shared SyncLogicContext given at construction and offers
 * logging by category. Each log method checks its own DebugToggles flag before formatting, so a
 * disabled category skips string.Format entirely. Enabled messages get a category prefix and a
 * color tag and go to SCLogger, with errors going through LogError.
 */
namespace DALRITRO.Sync.Controllers
{
    public class SyncLogicContextHolder
    {
        /// <summary>
        /// Set once by the constructor; subclasses reach the shared caches and managers through it.
        /// </summary>
        internal SyncLogicContext Context { get; private set; }

        public SyncLogicContextHolder(SyncLogicContext context) { Context = context; }

        //----------------------------------------------------------------------
        public void TurnLog(string format, params object[] para)
        {
            // Format and arguments follow string.Format rules, so a placeholder without a matching
            // argument throws, but only while the toggle is on.
            if (Assets.Target.Common.Tools.DebugToggles.SyncTurnLogEnabled)
            {
                DALRITRO.Basic.Logging.SCLogger.Log("<color=#FF0000>Sync.Turn:{0}</color>", string.Format(format, para));
            }
        }
        public void LogicLog(string format, params object[] para)
        {
            if (Assets.Target.Common.Tools.DebugToggles.SyncLogicLogEnabled)
            {
                DALRITRO.Basic.Logging.SCLogger.Log("<color=#00FF00>Sync.Logic:{0}</color>", string.Format(format, para));
            }
        }
        public void RenderLog(string format, params object[] para)
        {
            if (Assets.Target.Common.Tools.DebugToggles.SyncRenderLogEnabled)
            {
                DALRITRO.Basic.Logging.SCLogger.Log("<color=#FF000>Sync.Render:{0}</color>", string.Format(format, para));
            }
        }
        public void InputLog(string format, params object[] para)
        {
            if (Assets.Target.Common.Tools.DebugToggles.SyncInputLogEnabled)
            {
                DALRITRO.Basic.Logging.SCLogger.Log("<color=#0000FF>Sync.Input:{0}</color>", string.Format(format, para));
            }
        }
        public void SyncErrorLog(string format, params object[] para)
        {
            if (Assets.Target.Common.Tools.DebugToggles.SyncErrorLogEnabled)
            {
                DALRITRO.Basic.Logging.SCLogger.LogError("<color=#0000FF>Sync.Error:{0}</color>", string.Format(format, para));
            }
        }
    }
}
