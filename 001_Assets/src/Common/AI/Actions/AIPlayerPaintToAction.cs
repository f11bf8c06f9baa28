/*
 * Steers an AI player toward tiles owned by another faction or by none, writing button and
 * direction states into the player's input payload. When the shared path component has no path, it
 * draws a random minimum range and first searches with bounds minRange and 10. If that yields no
 * path, it searches from the center with minRange and 40, and clicks Fire once a path is built.
 * Each tick it then steps along the path and may toggle sneaking. It ends when its duration
 * passes, the bullet percentage drops to zero, or the path is stuck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DALRITRO.Basic.FixNum;
using selritor.sync.controllers.game.actors.role;
using Assets.Target.Common.Controllers;

namespace Assets.Target.App.Game.AI.Actions
{
    public class AIPlayerPaintToAction : IAIAction
    {
        private AIActionPathComponent mPathComponent;
        /// <summary>
        /// One entry is drawn whenever a new target is needed; each value from 4 to 8 appears
        /// exactly twice, so each is equally likely.
        /// </summary>
        private List<int> mMinRangeList = new List<int>{6,7,4,8,7,5,5,6,8,4};
        private bool mCanSneak;
        public AIPlayerPaintToAction(AIPlayer pAiPlayer)
        {
            this.mActionType = AIActionType.PaintTo;
            this.mAIPlayer = pAiPlayer;
            this.mPathComponent = pAiPlayer.AIPathComponent;
            // The path component is shared through the AI player, so building this action drops
            // any path a previous action left behind.
            this.mPathComponent.reset();
            // Range(0,10) yields 0 to 9, so only 6 to 9 enable sneaking: a 40% chance, fixed for
            // this action's lifetime.
            this.mCanSneak = UnityEngine.Random.Range(0,10) > 5;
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
            // 先看看跑了多久
            if (this.mRunningTime > mDuration ) {
                this.IsRunning = false;
                return;
            }

            // There is no return here, so the stuck check below still runs; both checks only clear
            // IsRunning.
            if (mAIPlayer.CheckBulletPercent() < Mathf.Epsilon) 
            {
                this.IsRunning = false;
            }

            // 卡住了
            if(this.mPathComponent.isStuck()){
                this.IsRunning = false;
            }
        }

        protected override void onTick(float delta)
        {
            base.onTick(delta);
            if ( this.mPathComponent.mPath.Count == 0) {
                // Range(0, Count) excludes Count, so every list index can be picked.
                int minRange = mMinRangeList[UnityEngine.Random.Range(0,mMinRangeList.Count)];
                // 优先从下一块找
                Vector2? targetNextTilePos = AIPlayerController.singleton.GetFactionTileInRange(this.mAIPlayer.GetRole(),  minRange,10,
                    mAIPlayer.GetFactionFilter(this.mAIPlayer.GetRole(),TargetFaction.OtherSideAndEmptySide));
                if (targetNextTilePos.HasValue && this.mPathComponent.findAPathToTarget(targetNextTilePos.Value))
                {
                    this.mAIPlayer.InputPayload.SetButtonState(InputButton.Fire, InputButtonState.Clicked);
                }
                
                // Also runs when the first search found a tile but no path to it could be built.
                if( this.mPathComponent.mPath.Count == 0){ // 改成从中心开始
                    Vector2? targetTilePos = AIPlayerController.singleton.GetFactionTileInRangeFromCenter(this.mAIPlayer.GetRole(),  minRange,40,
                        mAIPlayer.GetFactionFilter(this.mAIPlayer.GetRole(),TargetFaction.OtherSideAndEmptySide));
                    if (targetTilePos.HasValue && this.mPathComponent.findAPathToTarget(targetTilePos.Value))
                    {
                        this.mAIPlayer.InputPayload.SetButtonState(InputButton.Fire, InputButtonState.Clicked);
                    }
                }
            }

            Fix currDelta;
            FixVec2? moveForward = this.mPathComponent.moveForwardAlongPath(out currDelta);
            // 每到一个新的泊块就开启潜隐
            if ((float)currDelta < 8f && this.mAIPlayer.IsStandOnMyFaction()&& this.mAIPlayer.AILevel > 1 && this.mCanSneak) {
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Sneak, InputButtonState.Clicked);
            }else{
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Sneak, InputButtonState.None);
            }
            if (moveForward.HasValue)
            {
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Move, InputButtonState.Clicked);
                this.mAIPlayer.InputPayload.MoveForward = moveForward.Value.Normalize();
                this.mAIPlayer.InputPayload.FaceForward = moveForward.Value.Normalize();
            }
            else
            {
                // With no step left, Fire and Move are released and both directions are zeroed, so
                // the payload does not repeat the last step.
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Fire, InputButtonState.None);
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Move, InputButtonState.None);
                this.mAIPlayer.InputPayload.MoveForward = FixVec2.Zero;
                this.mAIPlayer.InputPayload.FaceForward = FixVec2.Zero;
            }

        }

        /// <summary>
        /// Draws black GL lines from the role's position through each remaining path point at
        /// height 0.1, mapping 2D x/y onto world x/z; an empty path draws nothing because a segment
        /// needs two points.
        /// </summary>
        public override void renderDebugObject()
        {
            GL.Begin(GL.LINES);
            GL.Color(UnityEngine.Color.black);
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
