/*
 * Action whose work happens entirely in onPerform during Attach, after which it reports itself as
 * not running.
 */
namespace DALRITRO.AbilitySystem.Actions
{
    public class InstantAbilityAction : AbilityAction
    {
        public InstantAbilityAction()
        {
        }

        protected override void onAttach()
        {
            base.onAttach();
            onPerform();
            IsRunning = false;
        }

        protected virtual void onPerform()
        {
        }
    }
}
