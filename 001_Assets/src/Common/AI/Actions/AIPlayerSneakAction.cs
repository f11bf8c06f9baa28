/*
 * Moves the AI player toward tiles of its own faction or of none, with Sneak pressed. When the
 * shared path is empty, it searches with range arguments 4 and 20 and clicks Sneak if a path is
 * built. Each tick it steps along the path, and releases Sneak and Move once no step remains. It
 * ends when the bullet percentage equals 1 or the path is stuck. Unlike the paint, seek and wander
 * actions, its check has no duration limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DALRITRO.Basic.FixNum;
using selritor.sync.controllers.game.actors.role;
using Assets.Target.Common.Controllers;

namespace Assets.Target.App.Game.AI.Actions
{
    public class AIPlayerSneakAction : IAIAction
    {
        private AIActionPathComponent mPathComponent;
        public AIPlayerSneakAction(AIPlayer pAiPlayer)
        {
            this.mActionType = AIActionType.Sneak;
            this.mAIPlayer = pAiPlayer;
            this.mPathComponent = pAiPlayer.AIPathComponent;
            // Drops any path left in the shared component by the previous action.
            this.mPathComponent.reset();
        }

        protected override void onAttach()
        {
            base.onAttach();
        }
        protected override void onDettach()
        {
            base.onDettach();
        }

        protected override void onTickCheck()
        {
            base.onTickCheck();
            // The epsilon comparison treats a float bullet percentage of 1 as full, which ends the
            // action.
            if (Mathf.Abs(this.mAIPlayer.CheckBulletPercent()-1) < Mathf.Epsilon)
            {
                this.IsRunning = false;
                return;
            }
            
            if (this.mPathComponent.isStuck())
            {
                this.IsRunning = false;
            }
        }

        protected override void onTick(float delta)
        {
            base.onTick(delta);
            if ( this.mPathComponent.mPath.Count == 0) {
                // Searched only when the path is empty, so a chosen target is kept until the path
                // component consumes or drops the path.
                Vector2? targetTilePos = AIPlayerController.singleton.GetFactionTileInRange(this.mAIPlayer.GetRole(),  4,20,
                    mAIPlayer.GetFactionFilter(this.mAIPlayer.GetRole(),TargetFaction.MySideAndEmptySide));
                if (targetTilePos.HasValue && this.mPathComponent.findAPathToTarget(targetTilePos.Value))
                {
                    // Sneak is set only when a new path is found; later ticks leave it alone until
                    // no step remains.
                    this.mAIPlayer.InputPayload.SetButtonState(InputButton.Sneak, InputButtonState.Clicked);
                }
            }
           
            Fix currDelta;
            FixVec2? moveForward = this.mPathComponent.moveForwardAlongPath(out currDelta);
            if (moveForward.HasValue)
            {
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Move, InputButtonState.Clicked);
                this.mAIPlayer.InputPayload.MoveForward = moveForward.Value.Normalize();
                this.mAIPlayer.InputPayload.FaceForward = moveForward.Value.Normalize();
            }
            else
            {
                // With no step left, Sneak and Move are released and both directions zeroed so the
                // player stops.
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Sneak, InputButtonState.None);
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Move, InputButtonState.None);
                this.mAIPlayer.InputPayload.MoveForward = FixVec2.Zero;
                this.mAIPlayer.InputPayload.FaceForward = FixVec2.Zero;
            }

        }


        /// <summary>
        /// Same path drawing as the other actions, in green.
        /// </summary>
        public override void renderDebugObject()
        {
            GL.Begin(GL.LINES);
            GL.Color(UnityEngine.Color.green);
            List<UnityEngine.Vector2> v2List = new List<UnityEngine.Vector2>();
            v2List.Add(FixHelper.ToNoneFix(this.mAIPlayer.GetRole().Position));
            foreach (FixVec2 fixV2 in this.mPathComponent.mPath)
            {
                v2List.Add(new UnityEngine.Vector2((float)fixV2.x,(float)fixV2.y));   
            }
            for (int i = 0; i < v2List.Count - 1; i ++) {
                GL.Vertex3(v2List[i].x, 0.1f, v2List[i].y);
                GL.Vertex3(v2List[i + 1].x, 0.1f, v2List[i + 1].y);   
            }
            GL.End();
        }
    }
}
