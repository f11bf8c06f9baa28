/*
 * Instant action that applies a health modification to a living unit target, with MinHealth and
 * MaxHealth passed as range protectors. It then tags the target as fight-engaged, with this
 * ability as its last hitter. When health drops, the ability's caster gains power in proportion to
 * the loss. When health reaches MinHealth, the target gets the death state modifier, a dead
 * notification is raised, and the caster gains a fixed power amount.
 */
using selritor.sync.controllers.game.actors.role;
using Assets.Target.App.Game.Battle.Configs.Defines.Heros;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class ApplyAbilityHurtAction : InstantAbilityAction
    {
        /// <summary>
        /// May be null. Then no power is granted, but the hurt and death effects still apply.
        /// </summary>
        private Ability mAbility;
        //允许扩展修改的操作
        private Property.ModifiyOperation mOperation;
        //允许扩展修改的参数
        private FixNum.Fix mParam;
        //添加额外回复能量逻辑，这个应该直接写在aciton里面
        private FixNum.Fix mPowerGenenRatioWhenHurt;
        private FixNum.Fix mPowerGenenConstantWhenTargetDead;

        public ApplyAbilityHurtAction(Ability ability, Property.ModifiyOperation operation, FixNum.Fix param,
            FixNum.Fix powerGenenRatioWhenHurt, FixNum.Fix powerGenenConstantWhenTargetDead)
        {
            mAbility = ability;
            mOperation = operation;
            mParam = param;
            mPowerGenenRatioWhenHurt = powerGenenRatioWhenHurt;
            mPowerGenenConstantWhenTargetDead = powerGenenConstantWhenTargetDead;
        }


        //目标死亡
        private void onTargetDead(LogicRole role)
        {
            //替换死亡的状态
            ApplyStateModifierAction novigateAction = new ApplyStateModifierAction(BattleHeroConfigDefault.ModifierNames.death_autohold.ToString());
            // Being instant, this runs at once through the dying unit's own action manager and
            // adds the death_autohold state modifier to that unit.
            novigateAction.Target.Type = RuntimeTargetType.Unit;
            novigateAction.Target.Unit = role;
            role.AbilitySystem.Actions.RunAction(novigateAction);

            role.AbilitySystem.Events.NotifyUnitDead(role);


            if (mAbility != null)
            {
                //加固定能量
                FixNum.Fix powerGenenConstant = mPowerGenenConstantWhenTargetDead;
                // Power is added as a ConstantAdd, with MinPower and MaxPower passed as range
                // protectors.
                mAbility.Caster.AbilitySystem.Properties.ApplyModificationWithRangeProtectors(PropertyKey.Power,
                    Property.ModifiyOperation.ConstantAdd, powerGenenConstant, PropertyKey.MinPower, PropertyKey.MaxPower);
            }
        }

        /// <summary>
        /// Runs after every modification on a living target, including heals.
        /// </summary>
        private void onTargetHurt(LogicRole role, FixNum.Fix valueChanged)
        {
            //攻击目标进入混战状态
            role.AbilitySystem.LastHitterAbility = mAbility;

            //技能命中动作
            ApplyStateModifierAction novigateAction = new ApplyStateModifierAction(BattleHeroConfigDefault.ModifierNames.fight_engaged_autohold.ToString());
            novigateAction.Target.Type = RuntimeTargetType.Unit;
            novigateAction.Target.Unit = role;
            role.AbilitySystem.Actions.RunAction(novigateAction);

            // A valueChanged at or below zero is negated, so with ratio 0.5 and -40 the caster
            // gains 20; positive changes grant nothing.
            if (mAbility != null && valueChanged <= FixNum.Fix.Zero)
            {
                //加根据伤害比例能量
                FixNum.Fix powerGenenRatio = mPowerGenenRatioWhenHurt * (-valueChanged);
                mAbility.Caster.AbilitySystem.Properties.ApplyModificationWithRangeProtectors(PropertyKey.Power,
                    Property.ModifiyOperation.ConstantAdd, powerGenenRatio, PropertyKey.MinPower, PropertyKey.MaxPower);
            }
        }

        /// <summary>
        /// Dead targets are skipped entirely, so there is no fight tag, no power and no second
        /// death. After the change, death fires when MinHealth is at or above Health and the unit
        /// is not yet flagged dead.
        /// </summary>
        private void performOnTarget(LogicRole target)
        {
            //目标已经死亡
            if (target.AbilitySystem.IsOwnerDead)
            {
                return;
            }

            //计算目标的属性的结果
            var hpChanged = target.AbilitySystem.Properties.ApplyModificationWithRangeProtectors(
                PropertyKey.Health, mOperation, mParam, PropertyKey.MinHealth, PropertyKey.MaxHealth);

            //目标被伤害
            onTargetHurt(target, hpChanged);

            //死亡的判定
            if (target.AbilitySystem.Properties[PropertyKey.MinHealth].Value >= this.Target.Unit.AbilitySystem.Properties[PropertyKey.Health].Value
                && !target.AbilitySystem.IsOwnerDead)
            {
                //目标死亡
                onTargetDead(target);
            }
        }

        protected override void onPerform()
        {
            if (this.Target.HasUnitTarget)
            {
                //施加到目标
                performOnTarget(Target.Unit);
            }
        }
    }
}
