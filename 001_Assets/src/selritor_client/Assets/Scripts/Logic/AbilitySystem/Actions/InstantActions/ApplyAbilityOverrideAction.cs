/*
 * Instant action that asks a unit target's ability system to register the named ability as the
 * override for the stored trigger type. Both fields are public and can be changed before the
 * action runs. Nothing happens without a unit target.
 */
using Assets.Target.App.Game.Battle.Actors.Component;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class ApplyAbilityOverrideAction : InstantAbilityAction
    {
        //允许扩展修改的操作
        public AbilitySystemComponent.AbilityTiggerType mOverrideTigger;
        public string mAbilityName;


        public ApplyAbilityOverrideAction(AbilitySystemComponent.AbilityTiggerType trigger, string ability)
        {
            mOverrideTigger = trigger;
            mAbilityName = ability;
        }
       
        protected override void onPerform()
        {
            if (this.Target.HasUnitTarget)
            {
                //施加到目标
                this.Target.Unit.AbilitySystem.ApplyAbilityOverride(mOverrideTigger, mAbilityName);
            }
        }
    }
}
