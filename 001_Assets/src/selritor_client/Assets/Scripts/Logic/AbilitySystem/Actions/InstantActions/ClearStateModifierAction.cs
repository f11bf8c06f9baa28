/*
 * Instant action that asks a unit target's modifier set to clear the named state modifier. The
 * class is internal to its assembly and does nothing without a unit target.
 */
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    class ClearStateModifierAction : InstantAbilityAction
    {
        public string ModifierName { get; private set; }

        public ClearStateModifierAction(string modifierName)
        {
            ModifierName = modifierName;
        }

        protected override void onPerform()
        {
            if (this.Target.HasUnitTarget)
            {
                this.Target.Unit.AbilitySystem.Modifiers.ClearStateModifer(ModifierName);
            }
        }
    }
}
