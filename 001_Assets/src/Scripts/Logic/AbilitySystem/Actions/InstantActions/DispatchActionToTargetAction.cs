/*
 * Instant action that picks every logic role in the owner's context that matches the filter. For
 * each one it builds a fresh action with the creator delegate and runs it through the owner's
 * action manager.
 */
using System;
using System.Collections.Generic;
using selritor.sync.controllers.game.actors.role;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class DispatchActionToTargetAction : InstantAbilityAction
    {
        Predicate<LogicRole> mFilter = null;
        ActionCreatorWithTarget mActionCreator = null;
        public DispatchActionToTargetAction(Predicate<LogicRole> filter, ActionCreatorWithTarget actionCreator)
        {
            mFilter = filter;
            mActionCreator = actionCreator;
        }
        
        protected override void onPerform()
        {
            base.onPerform();
            List<LogicRole> targets = new List<LogicRole>();
            // targets starts empty and is read only when Filter reports success; otherwise nothing
            // is run.
            if ( Owner.context.LogicObjectMgr.Filter(mFilter, targets))
            {
                foreach (var target in targets)
                {
                    Owner.AbilitySystem.Actions.RunAction(mActionCreator(target));
                }
            }

        }
    }
}
