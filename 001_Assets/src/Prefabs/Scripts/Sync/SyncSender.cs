/*
 * Builds and sends requests for the battle room: each turn's input actions, the turn verification
 * hashes and GM commands. Each request object comes from the shared data cache and is stamped with
 * the current TurnFrameID or the local player's ID. Every send goes either through the
 * BattleSystem's room agent or through the BattleRoomAgent singleton, chosen by the
 * UseApp_System_Module_Arch toggle. Input sending also pushes the local player's payload into the
 * input queue with the serial it sends.
 */
namespace DALRITRO.Sync.Controllers
{
    using System;
    using System.Collections.Generic;

    public class SyncSender : SyncLogicContextHolder
    {
        internal SyncSender(SyncLogicContext context) : base(context) { }

        public void SendInputData(Data.PlayerSession self, Basic.Collections.SortedDataMap<byte, Data.PlayerSession> sessions)
        {
            List<Data.PlayerSession> sessionToSend = new List<Data.PlayerSession>();
            foreach (var pair in sessions)
            {
                Data.PlayerSession playerInfo = pair.Value;
                // A session is sent only if it has an input, the GatherInput flag, and either the
                // Self or LocalRobot flag.
                bool hasInput = playerInfo.Input != null && (playerInfo.HasFlag(Data.PlayerSession.Flag.GatherInput));
                bool hasSessionToSend = playerInfo.HasFlag(Data.PlayerSession.Flag.Self) || playerInfo.HasFlag(Data.PlayerSession.Flag.LocalRobot);
                if (hasInput)
                {
                    if (hasSessionToSend)
                    {
                        sessionToSend.Add(playerInfo);
                    }
                }
            }


            if (true)
            {
                // The request may be a reused object whose action list still holds earlier
                // entries, so the list is resized below instead of rebuilt.
                var req = Context.DataCache.CreateOrReuse<com.selritor.moba.entitys.Req_Actions>();

                // The request carries the given self ID even when self has no action in the list.
                req.setPlayerid(self.ID);
                
                var actions = req.getActs();
                if (actions == null)
                {
                    actions = new System.Collections.Generic.List<com.selritor.moba.entitys.UserAction>();
                    req.setActs(actions);
                }
                // After resizing there is one action per selected session, in the same order. For
                // example, three old actions and two sessions remove one; one old action and two
                // sessions add one.
                if (actions.Count > sessionToSend.Count)
                {
                    actions.RemoveRange(sessionToSend.Count, actions.Count - sessionToSend.Count);
                }
                else if(actions.Count < sessionToSend.Count)
                {
                    int needToAdd = sessionToSend.Count - actions.Count;
                    for (int i = 0; i < needToAdd; i++)
                    {
                        actions.Add(new com.selritor.moba.entitys.UserAction());
                    }
                }


                for (int i = 0; i < sessionToSend.Count; i++)
                {
                    var session = sessionToSend[i];
                    var action = actions[i];

                    action.setPlayerid(session.ID);

                    // An action's input fields are filled only when the payload is a
                    // GSGameInputPayload.
                    var payload = session.Input.Payload as Assets.Target.Common.Controllers.GSGameInputPayload;
                    if (payload != null)
                    {
                        bool isSelf = session.HasFlag(Data.PlayerSession.Flag.Self);
                        
                        action.setButtonclickstate((int)payload.ClickedButtons);
                        
                        var encodedMoveFoward = Basic.FixNum.FixHelper.EncodeNormalizedFixVec2(payload.MoveForward);
                        action.setMoveforward(encodedMoveFoward);
                        
                        var encodedFaceForward = Basic.FixNum.FixHelper.EncodeNormalizedFixVec2(payload.FaceForward);

                        // Only the local player's action carries the current TurnFrameID as
                        // serial; local robots send 0.
                        int serial = 0;
                        if (isSelf)
                        {
                            serial = Context.TurnFrameID;
                        }
                        // Packs serial and encoded face direction into one int, which SyncReceiver
                        // splits with GetLeftBit and GetRightBit.
                        int bit = Assets.Target.App.Game.Utils.BitHelper.SetLeft(encodedFaceForward, serial); 
                        
                        action.setFaceforward(bit);

                        if (isSelf)
                        {
                            // A clone with the same serial goes into the local input queue,
                            // leaving the session's own payload object as it was.
                            var selfPayLoad = (Assets.Target.Common.Controllers.GSGameInputPayload)payload.Clone();
                            selfPayLoad.Serial = serial;
                            Context.InputQueue.PushLocalPayload(selfPayLoad);
                        }
                    }
                }//for

                if (Assets.Target.Common.Tools.DebugToggles.UseApp_System_Module_Arch)
                {
                    DALRITRO.App.AppBase.Instance.Systems.Acquire<BattleSystem>().m_BattleRoomAgent.sendRequest(req);
                }
                else
                {
                    DALRITRO.Network.BattleRoomAgent.singleton.sendRequest(req);
                }
            }
        }

        public void SendSyncVarifyData(Data.TurnVarifyData varifyData, SyncLogicContext context, List<com.selritor.moba.entitys.LogicObjectHash> logicObjHashDetails)
        {
            // Without a local player session nothing is sent and an error is logged.
            if (Context.PlayerSessionMgr.Self == null)
            {
                SyncErrorLog("current play id not set");
                return;
            }

            var req = Context.DataCache.CreateOrReuse<com.selritor.moba.entitys.Req_TurnSyncVarify>();
            req.setId(Context.TurnFrameID);
            req.setPlayerid(Context.PlayerSessionMgr.Self.ID);
            req.setTurndatahash(varifyData.TurnDataHash);
            req.setLogichash(varifyData.SyncObjctHash);
            // The global hash comes from the verify data's GetContentHashCode and is sent
            // alongside the separate turn-data and logic hashes.
            req.setGlobalhash(varifyData.GetContentHashCode());
            // The per-object hash list is attached only when one is given.
            if (logicObjHashDetails != null)
            {
                req.setLogicobjects(logicObjHashDetails);
            }

            if(Assets.Target.Common.Tools.DebugToggles.UseApp_System_Module_Arch)
            {
                DALRITRO.App.AppBase.Instance.Systems.Acquire<BattleSystem>().m_BattleRoomAgent.sendRequest(req);
            }
            else
            {
                DALRITRO.Network.BattleRoomAgent.singleton.sendRequest(req);
            }
        }

        public void RequestGameState(com.selritor.moba.entitys.GMCommand cmd, string reason = "")
        {
            if (Context.PlayerSessionMgr.Self == null)
            {
                SyncErrorLog("current play id not set");
                return;
            }

            var req = Context.DataCache.CreateOrReuse<com.selritor.moba.entitys.Req_GMCoommand>();
            req.setId(Context.TurnFrameID);
            req.setPlayerid(Context.PlayerSessionMgr.Self.ID);
            req.setCommand(cmd);
            req.setReason(reason);
            // Token is the product of turn frame ID and player ID as decimal text. Frame 12 and
            // player 3 give "36", and a zero in either gives "0".
            var token = req.getId() * req.getPlayerid();
            req.setToken(token.ToString());

            if (Assets.Target.Common.Tools.DebugToggles.UseApp_System_Module_Arch)
            {
                DALRITRO.App.AppBase.Instance.Systems.Acquire<BattleSystem>().m_BattleRoomAgent.sendRequest(req);
            }
            else
            {
                DALRITRO.Network.BattleRoomAgent.singleton.sendRequest(req);
            }
        }
    }
}
