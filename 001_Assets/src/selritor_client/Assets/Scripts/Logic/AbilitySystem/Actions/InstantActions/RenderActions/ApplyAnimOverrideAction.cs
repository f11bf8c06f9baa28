/*
 * Sets the target unit's animation override to the given state when performed, replacing whatever
 * override was there; a target without a unit is ignored.
 */
using selritor.sync.controllers.game.actors.role;

namespace DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions
{
    public class ApplyAnimOverrideAction : InstantAbilityAction
    {
        private RoleAnimState mAnimState;

        public ApplyAnimOverrideAction(RoleAnimState animState)
        {
            mAnimState = animState;
        }

        protected override void onPerform()
        {
            base.onPerform();
            if (this.Target.HasUnitTarget)
            {
                // 渲染端优先播放覆盖的动作
                this.Target.Unit.AbilitySystem.AnimStateOverride = mAnimState;
            }
        }
    }
}
