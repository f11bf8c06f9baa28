/*
 * Defines the hero configuration keyed "harley": its tunable stat table, a fan-shaped
 * ground-painting basic attack, and a full-power area blast as its trick. onDefineNamedValues
 * registers the stats, and both ability definitions read them back by name through GetNamedValues
 * or GetNamedValueByLevel, so a key renamed in one place must change in the other. The attack's
 * channel-start handler queues timed paint, sound and slowdown actions on the caster's action
 * system. Each finish handler undoes the visual, sound and modifier state its start handler
 * applied.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Actions;
using DALRITRO.AbilitySystem.Actions.InstantActions;
using DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions;
using DALRITRO.AbilitySystem.Actions.NoneInstantActions;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using UT_Data;

namespace Assets.Target.App.Game.Battle.Configs.Defines.Heros
{
    /// <summary>
    /// Overrides the base hero hooks for stats, attack and trick, and holds the attack pattern
    /// tables that the constructor fills in.
    /// </summary>
    class BattleHeroConfig_Harley : BattleHeroConfigDefault
    {
        static AbilityEventHandlerCfg.AbilityFinishEventHandler HandleUltimateAbilityFinish = null;
        static AbilityEventHandlerCfg.ChannelStartEventHandler HandleUltimateChannelStart = null;
        static AbilityEventHandlerCfg.AbilityFinishEventHandler HandleAttackerAbilityFinish = null;

        /// <summary>
        /// The ability names are passed to CreateAbilityConfigByName as strings through ToString,
        /// so renaming a member changes the key it registers under.
        /// </summary>
        public enum AbilityNames
        {
            hero_harley_attack,
            hero_harley_trick_attack,
            hero_harley_trick,
        }
        /// <summary>
        /// Used by ApplyEffectAction and ClearEffectAction as string keys, so the apply and clear
        /// calls for one effect must name the same member.
        /// </summary>
        public enum EffectNames
        {
            harley_attack,
            harley_trick,
        }
        public enum ModifierNames
        {
            harley_trick_buff
        }
        public enum AudioNames
        {
            harley_move,
            harley_attack,
            harley_trick,
        }
        /// <summary>
        /// The four attack tables work by shared index: the paint loop reads delay ratio i, angle i
        /// and length i together. A length and an angle at the same index describe one paint spot.
        /// </summary>
        public BattleHeroConfig_Harley()
            : base("harley")
        {
            // Index 0 has length zero, so the first spot is the caster's own position. Indices 1
            // to 3 sit at length 1 and indices 4 to 6 at length 2.2.
            this.HARLEY_ATTACK_ANGLE_LENGTHS = new List<Fix> { Fix.Zero, Fix.Ratio(3, 3), Fix.Ratio(3, 3), Fix.Ratio(3, 3), Fix.Ratio(22, 10), Fix.Ratio(22, 10), Fix.Ratio(22, 10) };
            // The angles mirror around zero, going 50, 0, -50 for the near ring and 35, 0, -35 for
            // the far ring, which sweeps across the facing direction.
            this.HARLEY_ATTACK_ANGLES = new List<Fix> { Fix.Ratio(0, 1), Fix.Ratio(50, 1), Fix.Ratio(0, 1), Fix.Ratio(-50, 1), Fix.Ratio(35, 1), Fix.Ratio(0, 1), Fix.Ratio(-35, 1) };
            // Each ratio is scaled by HERLAY_ATTACK_DURATION (0.35). This gives paint times 0, 0,
            // 0.0525, 0.105, 0.2275, 0.28 and 0.3325 seconds after channel start.
            this.HARLEY_DELAYED_TIME_RATIOS = new List<Fix> { Fix.Ratio(0, 20), Fix.Ratio(0,    20), Fix.Ratio(3, 20), Fix.Ratio(6, 20), Fix.Ratio(13, 20), Fix.Ratio(16, 20), Fix.Ratio(19, 20) };
            // These ratios give the two forward paint-and-sound times, 0.3 × 0.35 = 0.105 and 0.9
            // × 0.35 = 0.315 seconds.
            this.HARLEY_DELAYED_PROJECTILE_RATIOS = new List<Fix> { Fix.Ratio(3, 10), Fix.Ratio(9,      10) };
            this.HERLAY_ATTACK_DURATION = Fix.Ratio(7, 20);
        }
        /// <summary>
        /// Calls the base first, so the values registered here are added after the base's defaults.
        /// </summary>
        protected override void onDefineNamedValues()
        {
            base.onDefineNamedValues();
            CreateNamedValue(ValueNames.hero_hp_max.ToString(), 100f);
            CreateNamedValue(ValueNames.hero_power_max.ToString(), 300f);
            CreateNamedValue(ValueNames.hero_attack_projectile_damage.ToString(), 45f);//atk

            // Growth comes from row 2 of the role growth table. Each per-level value is stored as
            // its difference from level 1, so index 0 is always zero. For example, if life grow is
            // 10 at level 1 and 25 at level 3, diffLifeGrow[2] is 15.
            var info = DRoleGrow.GetRoleGrow(2);
            var growMaxLevel = info.LifeGrowMaxLevel;
            var actualLifeGrow = info.GetLifeGrow(1);
            var actualPowerGrow = info.GetPowerGrow(1);
            var actualAttackGrow = info.GetAttackGrow(1);
            // The arrays are sized growMaxLevel and indexed level - 1. The loop therefore fills
            // every slot from level 1 through LifeGrowMaxLevel, and the same bound is used for
            // power and attack too.
            var diffLifeGrow = new float[growMaxLevel];
            var diffPowerGrow = new float[growMaxLevel];
            var diffAttackGrow = new float[growMaxLevel];
            for ( var level = 1; level <= growMaxLevel; ++level)
            {
                diffLifeGrow[level - 1] = info.GetLifeGrow(level) - actualLifeGrow;
                diffPowerGrow[level - 1] = info.GetPowerGrow(level) - actualPowerGrow;
                diffAttackGrow[level - 1] = info.GetAttackGrow(level) - actualAttackGrow;
            }
            CreateNamedValue(ValueNames.hero_hp_grow.ToString(), diffLifeGrow);
            CreateNamedValue(ValueNames.hero_power_grow.ToString(), diffPowerGrow);
            CreateNamedValue(ValueNames.hero_attack_projectile_damage_grow.ToString(), diffAttackGrow);

            CreateNamedValue(ValueNames.hero_attack_cooldown.ToString(), 0.5f);
            CreateNamedValue(ValueNames.hero_attack_spell_time.ToString(), 0.6f);
            // The attack's mana cost depends on the sync client version: 0 from version 3 on, 13
            // before that.
            if (SyncConfig.SYNC_CLIENT_VERSION >= 3)
            {
                CreateNamedValue(ValueNames.hero_attack_mana_cost.ToString(), 0f);
            }
            else
            {
                CreateNamedValue(ValueNames.hero_attack_mana_cost.ToString(), 13f);
            }
            CreateNamedValue(ValueNames.hero_attack_projectile_speed.ToString(), 30f);
            CreateNamedValue(ValueNames.hero_attack_projectile_range.ToString(), 2f);
            CreateNamedValue(ValueNames.hero_attack_projectile_collier_radius.ToString(), 1.8f);
            CreateNamedValue(ValueNames.hero_attack_projectile_paint_level.ToString(), 4f);
            CreateNamedValue(ValueNames.hero_attack_speed_drop.ToString(), 0.7f);

            // These three are created empty and then filled through Content.Set, rather than
            // through the value overload used elsewhere.
            CreateNamedValue(ValueNames.hero_power_regen_tile_factor_scale.ToString()).Content.Set(2f);
            CreateNamedValue(ValueNames.hero_power_regen_by_attack_hurt.ToString()).Content.Set(1f);
            CreateNamedValue(ValueNames.hero_power_regen_by_trick_hurt.ToString()).Content.Set(1f);

            CreateNamedValue(ValueNames.hero_attack_power_regen_by_kill.ToString()).Content.Set(50f);
            CreateNamedValue(ValueNames.hero_trick_cooldown.ToString(), 0.5f);
            CreateNamedValue(ValueNames.hero_trick_channel_time.ToString(), 1.2f);
            CreateNamedValue(ValueNames.hero_trick_spell_time.ToString(), 0.1f);
            // The trick cost equals hero_power_max (300) and is charged against Power, so the
            // trick needs a full power bar.
            CreateNamedValue(ValueNames.hero_trick_power_cost.ToString(), 300f);
            CreateNamedValue(ValueNames.hero_trick_projectile_speed.ToString(), 0f);
            CreateNamedValue(ValueNames.hero_trick_projectile_range.ToString(), 0f);
            CreateNamedValue(ValueNames.hero_trick_projectile_collier_radius.ToString(), 5f);
            CreateNamedValue(ValueNames.hero_trick_projectile_paint_level.ToString(), 4f);
            CreateNamedValue(ValueNames.hero_trick_projectile_paint_size.ToString(), 3f);
            CreateNamedValue(ValueNames.hero_trick_projectile_damage.ToString(), 100f);


        }
        /// <summary>
        /// Filled only in the constructor. The angle list's count sets the clamp range in
        /// getAttackLocationOffset.
        /// </summary>
        List<Fix> HARLEY_ATTACK_ANGLE_LENGTHS;
        List<Fix> HARLEY_ATTACK_ANGLES;
        List<Fix> HARLEY_DELAYED_TIME_RATIOS;
        List<Fix> HARLEY_DELAYED_PROJECTILE_RATIOS;
        Fix HERLAY_ATTACK_DURATION;

        /// <summary>
        /// Returns the unrotated offset for one paint spot as (cos angle, sin angle) × length. An
        /// out-of-range index is clamped to the nearest end of the table, so an extra delay ratio
        /// would reuse the last spot. The lengths list is read with the same index, so it must be
        /// at least as long as the angle list.
        /// </summary>
        FixVec2 getAttackLocationOffset(int locationIndex)
        {
            locationIndex = Math.Max(0, locationIndex);
            locationIndex = Math.Min(locationIndex, HARLEY_ATTACK_ANGLES.Count - 1);
            Fix angle = HARLEY_ATTACK_ANGLES[locationIndex];
            FixVec2 result = new FixVec2();
            result.x = FixMath.Cos(angle);
            result.y = FixMath.Sin(angle);

            Fix lenth = HARLEY_ATTACK_ANGLE_LENGTHS[locationIndex];
            result *= lenth;

            return result;
        }

        /// <summary>
        /// Builds the basic attack as a no-target area ability that spends Mana. On channel start
        /// it schedules all ground paint and sound, and it applies the slowdown, fire animation and
        /// effect at once. Hits deal flat damage plus armor bonus, and finish removes the slowdown,
        /// animation, effect and sound.
        /// </summary>
        protected override AbilityCfg onDefineAttackAbility()
        {
            var aCfg = CreateAbilityConfigByName(AbilityNames.hero_harley_attack.ToString());
            aCfg.Cooldown.Set(GetNamedValues(ValueNames.hero_attack_cooldown.ToString()));
            aCfg.SpellTime.Set(GetNamedValues(ValueNames.hero_attack_spell_time.ToString()));
            aCfg.Cost.Set(GetNamedValues(ValueNames.hero_attack_mana_cost.ToString()));
            aCfg.CostTargetPropery = PropertyKey.Mana;
            aCfg.Behavior = AbilityBehavior.NoTarget | AbilityBehavior.AOE;
            aCfg.EventHandlers.OnChannelStart = (ability) =>
            {
                // One delayed paint per time ratio, seven in total. Index i also chooses the spot
                // through getAttackLocationOffset(i).
                for ( var i = 0;i < this.HARLEY_DELAYED_TIME_RATIOS.Count; ++i)
                {
                    var delayTimeRatio = this.HARLEY_DELAYED_TIME_RATIOS[i];
                    var time = delayTimeRatio * this.HERLAY_ATTACK_DURATION;
                   
                    var locationOffset = this.getAttackLocationOffset(i);
                    // This creator reads the caster's position, facing and level when it is
                    // invoked, not when the loop runs. Only locationOffset and time are fixed at
                    // channel start.
                    var paintAction = new AbilityAction.ActionCreator(() =>
                    {
                        PaintGroundAction action = new PaintGroundAction(
                            (int)this.GetNamedValueByLevel(ValueNames.hero_attack_projectile_paint_level.ToString(), ability.Level),
                            this.GetNamedValueByLevel(ValueNames.hero_power_regen_tile_factor_scale.ToString(), ability.Level)
                            );
                        Fix angle = FixHelper.CalcForwardAngle(ability.Caster.FaceForward);
                        // The table offset is normalized, rotated by the caster's facing angle,
                        // then scaled back by its length, which turns it from the table frame into
                        // world space. For index 4 that is a 2.2-long vector at angle 35, turned
                        // to follow the facing.
                        var rotateOffset = FixHelper.RotateForwardWithAngle(locationOffset.Normalize(), angle);
                        rotateOffset *= locationOffset.GetMagnitude();
                        action.Target.Location = ability.Caster.Position + rotateOffset;
                        action.Target.Type = RuntimeTargetType.Location;
                        return action;

                    });
                    var delay = new DelayCreateAction(time, paintAction);
                    ability.Caster.AbilitySystem.Actions.RunAction(delay);

                }

                // Two forward paints follow, each paired with an attack sound at the same delay.
                // The sound therefore plays twice, at about 0.105 and 0.315 seconds.
                for (var i = 0; i < this.HARLEY_DELAYED_PROJECTILE_RATIOS.Count; ++i)
                {
                    var delayTimeRatio = this.HARLEY_DELAYED_PROJECTILE_RATIOS[i];
                    var time = delayTimeRatio * this.HERLAY_ATTACK_DURATION;

                    // offsetLength is read once at channel start, and the collider radius (1.8)
                    // doubles as the forward distance of these paint spots.
                    var offsetLength = this.GetNamedValueByLevel(ValueNames.hero_attack_projectile_collier_radius.ToString(), ability.Level);
                    var paintAction = new AbilityAction.ActionCreator(() =>
                    {
                        var action = new PaintGroundAction(
                            (int)this.GetNamedValueByLevel(ValueNames.hero_attack_projectile_paint_level.ToString(), ability.Level),
                            this.GetNamedValueByLevel(ValueNames.hero_power_regen_tile_factor_scale.ToString(), ability.Level)
                            );
                        // Paints 1.8 units straight ahead of the caster's position at the time the
                        // creator runs.
                        var position = ability.Caster.Position + ability.Caster.FaceForward * offsetLength;
                        action.Target.Location = position;
                        action.Target.Type = RuntimeTargetType.Location;
                        return action;
                    });
                    var delay = new DelayCreateAction(time, paintAction);
                    ability.Caster.AbilitySystem.Actions.RunAction(delay);

                    var playActionCreator = new PlaySoundAction(BattleHeroConfig_Harley.AudioNames.harley_attack.ToString());
                    playActionCreator.Target.Type = RuntimeTargetType.Unit;
                    playActionCreator.Target.Unit = ability.Caster;
                    // The sound is wrapped in a plain DelayAction with the same time as the paint,
                    // so sound and paint line up.
                    var playaction = new DelayAction(time, playActionCreator);
                    playaction.Target.Type = RuntimeTargetType.Unit;
                    playaction.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(playaction);
                }
                // Slows the caster by hero_attack_speed_drop (0.7) for the duration of the attack.
                // OnAbilityFinish clears the same modifier name.
                var mod = new ApplyPropertyModifierAction(BattleHeroConfigDefault.ModifierNames.movespeed_sub_scale_autohold.ToString(), this.GetNamedValueByLevel(ValueNames.hero_attack_speed_drop.ToString(), ability.Level));
                mod.Target.Type = RuntimeTargetType.Unit;
                mod.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(mod);

                var rendereAction = new ApplyAnimOverrideAction(RoleAnimState.Fire);
                rendereAction.Target.Type = RuntimeTargetType.Unit;
                rendereAction.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(rendereAction);

                var renderEffectAction = new ApplyEffectAction(BattleHeroConfig_Harley.EffectNames.harley_attack.ToString());
                renderEffectAction.Target.Type = RuntimeTargetType.Unit;
                renderEffectAction.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(renderEffectAction);

            };

            // Targetless hits return early, so no damage action is built without a unit.
            aCfg.EventHandlers.OnProjectileHit = (ability, target, location) =>
            {
                if (target == null)
                {
                    return;
                }
                // Base damage is read at level 1, not ability.Level, and then the caster's
                // ArmorAttackBonus is added. For example, 45 plus a bonus of 5 subtracts 50.
                var setValue = this.GetNamedValueByLevel(ValueNames.hero_attack_projectile_damage.ToString(), 1);
                var armors = ability.Caster.AbilitySystem.Properties[PropertyKey.ArmorAttackBonus].Value;//升级增长不需要加甲
                var hurtValue = setValue + armors;
                // The last two arguments are the power regen per hurt and per kill. The hurt
                // action is run on the target's own action system.
                var action = new ApplyAbilityHurtAction(ability, Property.ModifiyOperation.ConstantSub, hurtValue, this.GetNamedValueByLevel(ValueNames.hero_power_regen_by_attack_hurt.ToString(), ability.Level), this.GetNamedValueByLevel(ValueNames.hero_attack_power_regen_by_kill.ToString(), ability.Level));
                action.Target.Type = RuntimeTargetType.Unit;
                action.Target.Unit = target;
                target.AbilitySystem.Actions.RunAction(action);
            };
            // Undoes each piece applied in OnChannelStart by the same name: the movement modifier,
            // the Fire animation override, the attack effect and the attack sound. Adding a new
            // applied state to the start handler needs a matching clear here.
            aCfg.EventHandlers.OnAbilityFinish = (ability, interrupted) =>
            {
                {
                    var mod = new ClearPropertyModifierAction(BattleHeroConfigDefault.ModifierNames.movespeed_sub_scale_autohold.ToString());
                    mod.Target.Type = RuntimeTargetType.Unit;
                    mod.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(mod);
                }
                {
                    var rendereAction = new ClearAnimOverrideAction(RoleAnimState.Fire);
                    rendereAction.Target.Type = RuntimeTargetType.Unit;
                    rendereAction.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(rendereAction);
                }
                {
                    var renderEffectAction = new ClearEffectAction(BattleHeroConfig_Harley.EffectNames.harley_attack.ToString());
                    renderEffectAction.Target.Type = RuntimeTargetType.Unit;
                    renderEffectAction.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(renderEffectAction);
                }
                var stopsoundActionCreator = new ClearSoundAction(BattleHeroConfig_Harley.AudioNames.harley_attack.ToString());
                stopsoundActionCreator.Target.Type = RuntimeTargetType.Unit;
                stopsoundActionCreator.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(stopsoundActionCreator);

            };
            return aCfg;
        }
        /// <summary>
        /// Builds the trick as a no-target area ability that spends Power over a 1.2-second
        /// channel. The channel locks and decorates the caster, the channel finish blasts nearby
        /// enemies and paints a circle, and the ability finish removes every state the channel
        /// applied.
        /// </summary>
        protected override AbilityCfg onDefineTrickAbility()
        {
            var aCfg = CreateAbilityConfigByName(AbilityNames.hero_harley_trick.ToString());
            aCfg.Cooldown.Set(GetNamedValues(ValueNames.hero_trick_cooldown.ToString()));
            aCfg.ChannelTime.Set(GetNamedValues(ValueNames.hero_trick_channel_time.ToString()));
            aCfg.SpellTime.Set(GetNamedValues(ValueNames.hero_trick_spell_time.ToString()));
            aCfg.Cost.Set(GetNamedValues(ValueNames.hero_trick_power_cost.ToString()));
            aCfg.CostTargetPropery = PropertyKey.Power;
            aCfg.Behavior = AbilityBehavior.NoTarget | AbilityBehavior.AOE;
            // The channel lock is applied first, before the animation, effect and sound. It is
            // held until OnAbilityFinish clears it.
            aCfg.EventHandlers.OnChannelStart = (ability) =>
            {
                var channelLockAc = new ApplyStateModifierAction(BattleHeroConfigDefault.ModifierNames.channellock_autohold.ToString());
                channelLockAc.Target.Type = RuntimeTargetType.Unit;
                channelLockAc.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(channelLockAc);

                var rendereAction = new ApplyAnimOverrideAction(RoleAnimState.Trick);
                rendereAction.Target.Type = RuntimeTargetType.Unit;
                rendereAction.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(rendereAction);

                var renderEffectAction = new ApplyEffectAction(BattleHeroConfig_Harley.EffectNames.harley_trick.ToString());
                renderEffectAction.Target.Type = RuntimeTargetType.Unit;
                renderEffectAction.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(renderEffectAction);

                var soundAciton = new PlaySoundAction(BattleHeroConfig_Harley.AudioNames.harley_trick.ToString());
                soundAciton.Target.Type = RuntimeTargetType.Unit;
                soundAciton.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(soundAciton);

            };
            // Runs the blast without reading interrupted. The radius is read once here and
            // captured by the predicate.
            aCfg.EventHandlers.OnChannelFinish = (ability, interrupted) =>
            {
                var trickAttackRadius = this.GetNamedValueByLevel(ValueNames.hero_trick_projectile_collier_radius.ToString(), ability.Level);
                // A unit qualifies only if it passes the Dead exclusion, is an enemy of the
                // caster, and is strictly closer than the radius (5). A unit at exactly 5 is left
                // out.
                Predicate<LogicRole> conditionPredicate = (target) =>
                {
                    if (!TargetSelectHelper.IsMatch(ExcludeType.Dead, ability.Caster, target))
                    {
                        return false;
                    }
                    if (!TargetSelectHelper.IsMatch( TeamType.Enemy, ability.Caster, target))
                    {
                        return false;
                    }
                    var distance = FixHelper.Distance(ability.Caster.Position , target.Position);
                    if ( distance < trickAttackRadius)
                    {
                        return true;
                    }
                    return false;
                };
                
                // Fires an immediate area projectile from the caster's position using the
                // predicate. The hits it reports are handled by OnProjectileHit below.
                var attackRender = new ImmediateProjectileAction(ability, ability.Caster.Position, trickAttackRadius, conditionPredicate);
                attackRender.Target.Type = RuntimeTargetType.Unit;
                attackRender.Target.Unit = ability.Caster;
                ability.Caster.AbilitySystem.Actions.RunAction(attackRender);
                {
                    // Paints a circle of size 3 at paint level 4 under the caster. Fix.Zero is
                    // passed where the attack passes hero_power_regen_tile_factor_scale.
                    var action = new PaintGroundAction(
                            (int)this.GetNamedValueByLevel(ValueNames.hero_trick_projectile_paint_level.ToString(), ability.Level),
                            Fix.Zero,
                            PaintGroundAction.PaintBehavior.Circle,
                            this.GetNamedValueByLevel(ValueNames.hero_trick_projectile_paint_size.ToString(), ability.Level)
                            );
                    var position = ability.Caster.Position;
                    action.Target.Location = position;
                    action.Target.Type = RuntimeTargetType.Location;
                    ability.Caster.AbilitySystem.Actions.RunAction(action);
                }

            };
            // Damage uses ability.Level, unlike the attack's fixed level 1, and no armor bonus is
            // added. Regen per hurt uses the trick key, but kill regen reuses the attack's key.
            aCfg.EventHandlers.OnProjectileHit = (ability, target, location) =>
            {
                var action = new ApplyAbilityHurtAction(ability, Property.ModifiyOperation.ConstantSub, this.GetNamedValueByLevel(ValueNames.hero_trick_projectile_damage.ToString(), ability.Level), this.GetNamedValueByLevel(ValueNames.hero_power_regen_by_trick_hurt.ToString(), ability.Level), this.GetNamedValueByLevel(ValueNames.hero_attack_power_regen_by_kill.ToString(), ability.Level));
                action.Target.Type = RuntimeTargetType.Unit;
                action.Target.Unit = target;
                // The hurt action is run on the caster's action system, while the attack runs its
                // hurt action on the target's.
                ability.Caster.AbilitySystem.Actions.RunAction(action);
            };
            // Clears the channel lock, trick effect, Trick animation override and trick sound by
            // the same names the channel start applied. Releasing the lock here is what frees the
            // caster again.
            aCfg.EventHandlers.OnAbilityFinish = (ability, interrupted) =>
            {
                {
                    var channelLockAc = new ClearStateModifierAction(BattleHeroConfigDefault.ModifierNames.channellock_autohold.ToString());
                    channelLockAc.Target.Type = RuntimeTargetType.Unit;
                    channelLockAc.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(channelLockAc);
                }
                {
                    var renderEffectAction = new ClearEffectAction(BattleHeroConfig_Harley.EffectNames.harley_trick.ToString());
                    renderEffectAction.Target.Type = RuntimeTargetType.Unit;
                    renderEffectAction.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(renderEffectAction);
                }
                {
                    var rendereAction = new ClearAnimOverrideAction(RoleAnimState.Trick);
                    rendereAction.Target.Type = RuntimeTargetType.Unit;
                    rendereAction.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(rendereAction);
                }
                {
                    var soundAciton = new ClearSoundAction(BattleHeroConfig_Harley.AudioNames.harley_trick.ToString());
                    soundAciton.Target.Type = RuntimeTargetType.Unit;
                    soundAciton.Target.Unit = ability.Caster;
                    ability.Caster.AbilitySystem.Actions.RunAction(soundAciton);
                }

            };
            return aCfg;
        }
    }
}
