/*
 * Instant action that asks a unit target's ability system to clear the ability override registered
 * for the stored trigger type. It does nothing when the target is not a unit.
 */
using Assets.Target.App.Game.Battle.Actors.Component;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class ClearAbilityOverrideAction : InstantAbilityAction
    {
        //允许扩展修改的操作
        public AbilitySystemComponent.AbilityTiggerType mOverrideTigger;


        public ClearAbilityOverrideAction(AbilitySystemComponent.AbilityTiggerType trigger)
        {
            mOverrideTigger = trigger;
        }
       
        protected override void onPerform()
        {
            if (this.Target.HasUnitTarget)
            {
                //施加到目标
                this.Target.Unit.AbilitySystem.ClearAbilityOverride(mOverrideTigger);
            }
        }
    }
}
