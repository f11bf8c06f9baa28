/*
 * Chases one enemy role chosen at construction. On attach it paths to the target's current
 * position, then re-paths every 0.5 seconds or whenever the path is empty. While a step is
 * available it clicks Fire and Move along the path. It ends when its duration passes, the path is
 * stuck, or the target is dead.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Basic.FixNum;
using selritor.sync.controllers.game.actors.role;
using UnityEngine;
using Assets.Target.Common.Controllers;

namespace Assets.Target.App.Game.AI.Actions
{
    public class AIPlayerSeekAction : IAIAction
    {
        /// <summary>
        /// Set only in the constructor; this class never retargets.
        /// </summary>
        protected LogicRole mCurrentTarget;
        private AIActionPathComponent mPathComponent;
        public AIPlayerSeekAction(AIPlayer pAiPlayer,LogicRole enemyNearBy)
        {
            this.mActionType = AIActionType.Seek;
            this.mAIPlayer = pAiPlayer;
            this.mCurrentTarget = enemyNearBy;
            this.mPathComponent = pAiPlayer.AIPathComponent;
            this.mPathComponent.reset();
        }

        /// <summary>
        /// Asks the controller for roles matched and sorted as nearby enemies, with range arguments
        /// 1 and 10. It returns the first one, so the sorter decides which enemy is picked, or null
        /// when none match.
        /// </summary>
        public LogicRole getNearestEmeny()
        {
            var items = AIPlayerController.singleton.FindRolesInRange(this.mAIPlayer.GetRole(), Fix.Ratio(1,1), Fix.Ratio(10,1), 
                mAIPlayer.GetTargetMatcher(this.mAIPlayer.GetRole(), TargetType.EnemyNearBy),
                mAIPlayer.GetTargetSorter(this.mAIPlayer.GetRole(), TargetType.EnemyNearBy)
            );
            if (items.Count > 0) {
                return items[0];
            }
            return null;
        }

        /// <summary>
        /// Seconds accumulated since the last path refresh; reset to 0 on each refresh.
        /// </summary>
        protected float mSeekDelta = 0;
        protected override void onAttach()
        {
            base.onAttach();
            this.mPathComponent.findAPathToTarget(FixHelper.ToNoneFix(this.mCurrentTarget.Position));      
        }

        protected override void onDettach()
        {
            base.onDettach();
        }

        protected override void onTickCheck()
        {
            base.onTickCheck();
            if (this.mRunningTime > mDuration)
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
            // 目标已死亡则结束追击
            if (this.mCurrentTarget != null && this.mCurrentTarget.AbilitySystem.IsOwnerDead)
            {
                this.IsRunning = false;
            }

            this.mSeekDelta += delta;
            // 每0.5s刷一次路径
            if (this.mSeekDelta > 0.5f || this.mPathComponent.mPath.Count == 0)
            {
                this.mSeekDelta = 0;
                this.mPathComponent.findAPathToTarget(FixHelper.ToNoneFix(this.mCurrentTarget.Position));
            }

            Fix currDelta;
            FixVec2? moveForward = this.mPathComponent.moveForwardAlongPath(out currDelta);
            if (moveForward.HasValue)
            {
                // Fire is clicked on every tick that has a step, not only when a new path is
                // found.
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Fire, InputButtonState.Clicked);
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Move, InputButtonState.Clicked);
                this.mAIPlayer.InputPayload.MoveForward = moveForward.Value.Normalize();
                this.mAIPlayer.InputPayload.FaceForward = moveForward.Value.Normalize();
            }
            else
            {
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Fire, InputButtonState.None);
                this.mAIPlayer.InputPayload.SetButtonState(InputButton.Move, InputButtonState.None);
                this.mAIPlayer.InputPayload.MoveForward = FixVec2.Zero;
                this.mAIPlayer.InputPayload.FaceForward = FixVec2.Zero;
            }
        }

        /// <summary>
        /// Same path drawing as the other actions, in red.
        /// </summary>
        public override void renderDebugObject()
        {
            GL.Begin(GL.LINES);
            GL.Color(UnityEngine.Color.red);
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
