/*
 * Holds at most one current AI action. changeAction detaches the previous action before attaching
 * the new one. update ticks the stored action only while it reports IsRunning, so a finished
 * action stays stored until it is replaced or cleared.
 */
using DALRITRO.Basic.FixNum;
using selritor.sync.controllers.game.actors.role;
using Assets.Target.Common.Controllers;

namespace Assets.Target.App.Game.AI.Actions
{
    public class AIActionManager
    {
        public IAIAction mRunningAction = null;
        public AIActionManager()
        {
        }

        public void changeAction(IAIAction action)
        {
            // Detach the old action before the new one is assigned, so this manager never keeps
            // two attached actions.
            this.clearAction();
            this.mRunningAction = action;
            this.mRunningAction.Attach();
        }

        public void clearAction()
        {
            if (this.mRunningAction != null)
            {
                this.mRunningAction.Dettach();
                this.mRunningAction = null;
            }
        }

        public void update(float delta)
        {
            if (this.mRunningAction != null && this.mRunningAction.IsRunning)
            {
                this.mRunningAction.Tick(delta);
            }
        }

        public IAIAction getRunningAction() { 
            return this.mRunningAction;
        }

    }
}
