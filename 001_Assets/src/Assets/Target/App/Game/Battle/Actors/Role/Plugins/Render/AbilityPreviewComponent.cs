/*
 * Listens for local payload pushes on the bound role's input queue from construction until
 * Release. Release detaches the handler and clears LogicBinder, so it can run only once per
 * instance.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Sync.Controllers;

namespace selritor.sync.controllers.game.actors.role
{
    public class AbilityPreviewComponent
    {
        public AbilityPreviewComponent(LogicRole logicBinder)
        {
            LogicBinder = logicBinder;
            LogicBinder.context.InputQueue.OnPushLocalPayload += OnPushLocalPayload;
        }

        public LogicRole LogicBinder { get; private set; }

        public void Release()
        {
            LogicBinder.context.InputQueue.OnPushLocalPayload -= OnPushLocalPayload;
            LogicBinder = null;
        }

        private void OnPushLocalPayload(Assets.Target.Common.Controllers.GSGameInputPayload payload)
        {
        }
    }
}
