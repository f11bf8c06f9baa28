/*
 * Records a battle through a writer proxy: Begin locks it and starts a log with the context's
 * battle token, users and room, Record appends each turn's data with its verification data, and
 * End closes the log.
 */
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Data;
using DALRITRO.Sync.Data.BattleLog;
using System.Collections.Generic;
using com.selritor.moba.entitys;
using Assets.Target.Common.Tools;

namespace DALRITRO.Sync.Controllers
{
    public class BattleLogRecorder : SyncLogicContextHolder
    {
        private BattleLogWriterProxy mWriterProxy = new BattleLogWriterProxy();

        internal BattleLogRecorder(SyncLogicContext context) : base(context)
        {
        }

        private void Log(string format, params object[] para)
        {
            if (DebugToggles.BattleLogRecorderLogEnabled)
            {
                // Output appears only when the debug toggle is on, wrapped in a green rich-text
                // color tag.
                SCLogger.Log("<color=#00FF00>BattleLogRecorder:{0}</color>", string.Format(format, para));
            }
        }

        public void Begin(List<MMO_User> mmoUsers, int roomId)
        {
            if (mWriterProxy.LockForWrite(Context))
            {
                mWriterProxy.Writer.Begin(Context.BattleToken, mmoUsers, roomId);
            }
        }

        public void Record(TurnData turnData, TurnVarifyData turnVarifyData)
        {
            // Record and End check IsWriteReady rather than a lock result, so each call is skipped
            // silently whenever the proxy is not ready.
            if (mWriterProxy.IsWriteReady)
            {
                mWriterProxy.Writer.Append(turnData, turnVarifyData);
            }
        }

        public void End()
        {
            if (mWriterProxy.IsWriteReady)
            {
                mWriterProxy.Writer.End();
            }
        }
    }
}
