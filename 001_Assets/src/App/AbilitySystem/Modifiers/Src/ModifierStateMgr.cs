/*
 * Implements a modifier that switches one flag in its owner's state set. Applying turns the flag
 * on or off according to the configured operation, and reversing does the opposite. NoAction
 * leaves state alone but still fires the callbacks. Attach, think and detach all reach onApply
 * through the base Modifier.
 */
using DALRITRO.AbilitySystem.Configs;

namespace DALRITRO.AbilitySystem.Modifiers {
    public class StateModifier : Modifier {

        protected override void onAttached()
        {
            // Cached before base.onAttached, because the base calls onApply, which reads this
            // field.
            mStateModifierConfig = this.Config as StateModifierCfg;
            base.onAttached();
            if(mStateModifierConfig.OnAttach != null)
            {
                mStateModifierConfig.OnAttach(this);
            }
        }

        protected override void onDettached()
        {
            if(mStateModifierConfig.OnDettach != null)
            {
                mStateModifierConfig.OnDettach(this);
            }
            base.onDettached();
            // Cleared after the base detach, which may still reverse the state through onApply.
            mStateModifierConfig = null;
        }

        protected override void onApply(bool reverse = false)
        {
            switch(mStateModifierConfig.Operation)
            {
                case StateModifierOperation.Enabled:
                {
                    if(reverse)
                    {
                        Owner.AbilitySystem.States.setStateOff(mStateModifierConfig.StateKey);
                    }
                    else
                    {
                        Owner.AbilitySystem.States.setStateOn(mStateModifierConfig.StateKey);
                    }
                    break;
                }
                case StateModifierOperation.Disabled:
                    if(reverse)
                    {
                        Owner.AbilitySystem.States.setStateOn(mStateModifierConfig.StateKey);
                    }
                    else
                    {
                        Owner.AbilitySystem.States.setStateOff(mStateModifierConfig.StateKey);
                    }
                    break;
                case StateModifierOperation.NoAction:
                    break;
            }

            // Only the forward apply fires OnApply and only the reverse fires OnUnApply, so each
            // think that reapplies fires OnApply again.
            if(mStateModifierConfig.OnApply != null
                && reverse == false)
            {
                mStateModifierConfig.OnApply(this);
            }
            if(mStateModifierConfig.OnUnApply != null
                && reverse)
            {
                mStateModifierConfig.OnUnApply(this);
            }
        }

        StateModifierCfg mStateModifierConfig;
    }
}
