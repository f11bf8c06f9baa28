/*
 * Instant action that adds the named state modifier to a unit target's modifiers;
 * ApplyAbilityHurtAction uses it for the fight and death states.
 */
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class ApplyStateModifierAction : InstantAbilityAction
    {
        public string ModifierName { get; private set; }

        public ApplyStateModifierAction(string modifierName)
        {
            ModifierName = modifierName;
        }

        protected override void onPerform()
        {
            if (Target.HasUnitTarget)
            {
                this.Target.Unit.AbilitySystem.Modifiers.AddStateModifer(ModifierName);
            }
        }
    }
}
