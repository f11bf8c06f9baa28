/*
 * Applies battle-server messages to the shared sync context. A turn message becomes a TurnData
 * from the cache, with one input per action, and is handed to the turn data manager. A hash-error
 * message is logged, and can end the game when the debug toggles allow.
 */
namespace DALRITRO.Sync.Controllers
{
    public class SyncReceiver : SyncLogicContextHolder
    {
        internal SyncReceiver(SyncLogicContext context) : base(context) { }

        
        public void Receive_s2c_turn(com.selritor.moba.entitys.s2c_turn data)
        {
            var turnData = Context.DataCache.CreateOrReuse<Data.TurnData>();
            
            // The short casts keep only the low 16 bits of the server's id and frame.
            turnData.TurnID = (short)data.getId();
            turnData.NextTurnLogicFrameID = (short)data.getFrame();
            
            foreach (var action in data.getAct())
            {
                var input = turnData.Inputs.EnsureGetDataByID(Context.DataCache, (byte)action.getPlayerid());

                // An input without a payload gets a GSGameInputPayload from the cache, so every
                // action has something to decode into.
                if (input.Payload == null)
                {
                    input.Payload = Context.DataCache.CreateOrReuse<Assets.Target.Common.Controllers.GSGameInputPayload>();
                }
                if (input.Payload != null)
                {
                    var payload = input.Payload as Assets.Target.Common.Controllers.GSGameInputPayload;
                    if (payload != null)
                    {
                        payload.ClickedButtons = (Assets.Target.Common.Controllers.InputButton)action.getButtonclickstate();

                        payload.MoveForward = Basic.FixNum.FixHelper.DecodeNormalizedFixVec2(action.getMoveforward());

                        // This one field packs two values: the left bits carry the sender's serial
                        // and the right bits the encoded face direction, matching SyncSender.
                        int bit = action.getFaceforward();
                        payload.Serial = Assets.Target.App.Game.Utils.BitHelper.GetLeftBit(bit) ;
                        payload.FaceForward = Basic.FixNum.FixHelper.DecodeNormalizedFixVec2(Assets.Target.App.Game.Utils.BitHelper.GetRightBit(bit));
                    }
                }
            }

            Context.TurnDataMgr.AddData(turnData);
        }
        //----------------------------------------------------------------------
        public void Receive_s2c_hashError(com.selritor.moba.entitys.s2c_hashError data)
        {
            // Nothing happens unless CheckSyncFail is on; the game-over request also needs
            // SyncVarifyLocalDebug.
            if (Assets.Target.Common.Tools.DebugToggles.CheckSyncFail)
            {
                SyncErrorLog("OnReceive_s2c_hashError:{0}", data.dump());

                if (Assets.Target.Common.Tools.DebugToggles.SyncVarifyLocalDebug)
                {
                    Context.Sender.RequestGameState(com.selritor.moba.entitys.GMCommand.Over, "OnReceive_s2c_hashError");
                }
            }    
        }
    }
}
