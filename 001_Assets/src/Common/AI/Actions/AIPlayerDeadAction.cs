/*
 * AI action used while the player is dead, and it issues no input of its own. Once the role's
 * ability system stops reporting the owner dead, each tick check counts down a random 5 to 9
 * frames. When the count reaches zero, the action marks itself no longer running.
 */
using System;
using UnityEngine;
using DALRITRO.Basic.FixNum;
using selritor.sync.controllers.game.actors.role;
using Assets.Target.Common.Controllers;

namespace Assets.Target.App.Game.AI.Actions
{
    public class AIPlayerDeadAction : IAIAction
    {
        private int mRandomIdleFrames = 0;
        public AIPlayerDeadAction(AIPlayer pAiPlayer)
        {
            this.mActionType = AIActionType.Dead;
            this.mAIPlayer = pAiPlayer;
            // The int overload of Range excludes its upper bound, so the result is 5 to 9.
            this.mRandomIdleFrames = UnityEngine.Random.Range(5,10);
        }

        protected override void onTickCheck()
        {
            base.onTickCheck();
            if (!this.mAIPlayer.GetRole().AbilitySystem.IsOwnerDead)
            {
                // Counts tick checks, not seconds, and only starts after the owner is alive again.
                this.mRandomIdleFrames--;
                if (this.mRandomIdleFrames <= 0) {
                    this.IsRunning = false;
                }
            }
        }

        protected override void onTick(float delta)
        {
        }

        protected override void onAttach()
        {
        }

        protected override void onDettach()
        {
        }

    }
}
