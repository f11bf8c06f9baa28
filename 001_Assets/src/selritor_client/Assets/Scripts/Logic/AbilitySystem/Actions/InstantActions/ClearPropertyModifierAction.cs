/*
 * Instant action that asks a unit target's modifier set to clear the property modifier with the
 * given name; without a unit target it does nothing.
 */
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    class ClearPropertyModifierAction : InstantAbilityAction
    {
        public string ModifierName { get; private set; }

        public ClearPropertyModifierAction(string modifierName)
        {
            ModifierName = modifierName;
        }

        protected override void onPerform()
        {
            if (this.Target.HasUnitTarget)
            {
                this.Target.Unit.AbilitySystem.Modifiers.ClearPropertyModifer(ModifierName);
            }
        }
    }
}
