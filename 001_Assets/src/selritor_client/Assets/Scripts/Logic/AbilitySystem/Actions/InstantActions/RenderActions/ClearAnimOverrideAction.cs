/*
 * Removes the target unit's animation override when performed, but only if it still equals the
 * state this action was built with; any other override stays, and a target without a unit is
 * ignored.
 */
using selritor.sync.controllers.game.actors.role;

namespace DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions
{
    public class ClearAnimOverrideAction : InstantAbilityAction
    {
        private RoleAnimState mAnimState;

        public ClearAnimOverrideAction(RoleAnimState animState)
        {
            mAnimState = animState;
        }

        protected override void onPerform()
        {
            base.onPerform();
            if (this.Target.HasUnitTarget)
            {
                // 只清除自己覆盖的动作, 之后覆盖上的(如死亡)保留
                var abilitySystem = this.Target.Unit.AbilitySystem;
                if (abilitySystem.AnimStateOverride == mAnimState)
                {
                    abilitySystem.AnimStateOverride = null;
                }
            }
        }
    }
}
