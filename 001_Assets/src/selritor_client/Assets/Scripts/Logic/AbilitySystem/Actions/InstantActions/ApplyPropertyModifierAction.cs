/*
 * Instant action that adds the named property modifier, with its Fix parameter, to a unit target's
 * modifier set. Both values are fixed at construction, and nothing happens when the target is not
 * a unit.
 */
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class ApplyPropertyModifierAction : InstantAbilityAction
    {
        public string ModifierName { get; private set; }
        public FixNum.Fix Param { get; private set; }

        public ApplyPropertyModifierAction(string modifierName, FixNum.Fix param)
        {
            ModifierName = modifierName;
            Param = param;
        }
        
        protected override void onPerform()
        {
            if (Target.HasUnitTarget)
            {
                this.Target.Unit.AbilitySystem.Modifiers.AddPropertyModifer(ModifierName, Param);
            }
        }
    }
}
