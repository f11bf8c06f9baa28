/*
 * Instant action that puts a unit target back into a respawn-ready state. It restores the position
 * and facing saved in its ability system, refills health and mana, and cuts power to a third. It
 * also clears the last hitter and any pending input, then makes the bound render role catch up
 * with the new position.
 */
using Assets.Target.App.Game.Battle.Actors.Component;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class DeathResetAction : InstantAbilityAction
    {
        public DeathResetAction()
        {
        }


        protected override void onPerform()
        {
            base.onPerform();
            if (this.Target.HasUnitTarget)
            {
                this.Target.Unit.Position = this.Target.Unit.AbilitySystem.InitPosition;
                
                this.Target.Unit.MoveForward = this.Target.Unit.AbilitySystem.InitForward;
                this.Target.Unit.FaceForward = this.Target.Unit.AbilitySystem.InitForward;

                var ability = this.Target.Unit.AbilitySystem;

                // 满血 平脸 满蓝
                ability.Properties[PropertyKey.Health].Value = ability.Properties[PropertyKey.MaxHealth].Value;
                // Power is scaled rather than reset, so 90 power becomes 30 (90 times 1/3);
                // Fix.Ratio keeps the maths in fixed point.
                ability.Properties[PropertyKey.Power].Value = ability.Properties[PropertyKey.Power].Value * FixNum.Fix.Ratio(1, 3);
                ability.Properties[PropertyKey.Mana].Value = ability.Properties[PropertyKey.MaxMana].Value;
                

                // 清除上一击
                ability.LastHitterAbility = null;

                // 清除操作
                this.Target.Unit.SetInput(false, FixNum.FixVec2.Zero, FixNum.FixVec2.Zero);

                if (this.Target.Unit.Session.Input != null
                   && this.Target.Unit.Session.Input.Payload != null)
                {
                    this.Target.Unit.Session.Input.Payload.Reset();
                }

                // The render object bound to this logic unit is looked up so its visual moves to
                // the reset position at once; when no bound render role exists the step is
                // skipped.
                var renderRole = Target.Unit.context.RenderObjectMgr.Find<RenderRole>(role => role.LogicBinding == Target.Unit);
                if (renderRole != null)
                {
                    renderRole.ForceTickMove();
                }
            }
        }
    }
}
