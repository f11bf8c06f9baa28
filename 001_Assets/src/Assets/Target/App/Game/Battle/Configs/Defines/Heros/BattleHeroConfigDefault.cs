/*
 * Sets up the default hero's battle configuration: per-hero named numeric values, move speed
 * property modifiers, state modifiers and a passive sneak ability. Every entry is keyed by the
 * ToString text of an enum member. Each onDefine override calls its base version first and then
 * adds its own entries. Entries refer to each other only by those name strings. The sneak
 * ability's channel start applies the sneak state modifier, whose apply handler then applies the
 * sneak speed property modifier using the sneak speed bonus value. The death state modifier plays
 * death visuals at once, queues the born sequence and a reset after a fixed delay, and its unapply
 * handler clears the overrides and sounds.
 */
using DALRITRO.AbilitySystem;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Actions;
using DALRITRO.AbilitySystem.Actions.InstantActions;
using DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions;
using DALRITRO.AbilitySystem.Actions.NoneInstantActions;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Events;
using DALRITRO.AbilitySystem.Modifiers;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.States;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;
using selritor.sync.controllers.game.actors.role;
using System;

namespace Assets.Target.App.Game.Battle.Configs.Defines.Heros
{
    /// <summary>
    /// Hero config for the default hero; its attack and trick hooks return null, so the one ability
    /// it defines is sneak.
    /// </summary>
    public class BattleHeroConfigDefault : BattleHeroConfig
    {
        /// <summary>
        /// Members are used only through ToString, so the member name is the lookup key; renaming
        /// one changes the key, and the numeric values play no part in this file.
        /// </summary>
        public enum AbilityNames
        {
            hero_common_sneak = 0,
        }

        /// <summary>
        /// Audio keys, both played by the death modifier: the dead sound at once, the other after
        /// the born delay.
        /// </summary>
        public enum AudioNames
        {
            hero_default_bron = 0,

            hero_default_dead = 1,
        }

        /// <summary>
        /// Effect keys; born and dead are used by the death modifier and sneak by the sneak
        /// modifier.
        /// </summary>
        public enum EffectNames
        {
            hero_default_born = 0,

            hero_default_dead = 1,

            hero_default_harm = 2,

            hero_default_sneak = 3,
        }

        /// <summary>
        /// Names shared by the property and state modifier configs created below and by the apply
        /// and clear actions that refer to them, so a name must match everywhere it appears.
        /// </summary>
        public enum ModifierNames
        {
            mana_add_constact = 0,

            mana_sub_constant = 1,

            hp_add_constact = 2,

            hp_sub_constact = 3,

            fight_engaged_autohold = 4,

            movespeed_sub_scale_autohold = 5,

            sneak_movespeed_add_scale_autohold = 6,

            death_autohold = 7,

            channellock_autohold = 8,

            sneak_autohold = 9,
        }

        /// <summary>
        /// Fixed-point 4, in the same units as the modifier durations. The born effect, born
        /// animation, born sound and death reset wait this long. At 4 they start one unit before
        /// the death modifier's 5-unit duration ends, and its unapply handler then clears the Born
        /// override and sound.
        /// </summary>
        Fix m_BornDelay = Fix.Ratio(4, 1);

        /// <summary>
        /// Passes the name straight to the base config; nothing else is set up here.
        /// </summary>
        public BattleHeroConfigDefault(string name) : base(name)
        {
        
        }

        /// <summary>
        /// Each value is created with an empty default and then set to a one-element array; the
        /// sneak handler reads a value back at level 1 through GetNamedValueByLevel.
        /// </summary>
        protected override void onDefineNamedValues()
        {
            base.onDefineNamedValues();
            this.CreateNamedValue(ValueNames.hero_move_speed.ToString(), new float[0]).Content.Set(new float[]
            {
                5f
            });
            this.CreateNamedValue(ValueNames.hero_hp_regen.ToString(), new float[0]).Content.Set(new float[]
            {
                20f
            });
            this.CreateNamedValue(ValueNames.hero_hp_max.ToString(), new float[0]).Content.Set(new float[]
            {
                100f
            });
            this.CreateNamedValue(ValueNames.hero_mana_max.ToString(), new float[0]).Content.Set(new float[]
            {
                100f
            });
            this.CreateNamedValue(ValueNames.hero_mana_regen.ToString(), new float[0]).Content.Set(new float[]
            {
                5f
            });
            // new float[1] holds a single 0, so power starts at 0.
            this.CreateNamedValue(ValueNames.hero_power_init.ToString(), new float[0]).Content.Set(new float[1]);
            this.CreateNamedValue(ValueNames.hero_power_regen.ToString(), new float[0]).Content.Set(new float[]
            {
                1f
            });
            this.CreateNamedValue(ValueNames.hero_power_max.ToString(), new float[0]).Content.Set(new float[]
            {
                100f
            });

            // Read by the sneak state's apply handler as the AddScale amount, 0.2, for the sneak
            // move speed modifier.
            this.CreateNamedValue(ValueNames.hero_sneak_speed_bonus_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                0.2f
            });

            // Bonus and punishment scales come in pairs for each stat: move speed, mana regen, hp
            // regen and power regen.
            this.CreateNamedValue(ValueNames.hero_faction_speed_bonus_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                0.3f
            });
            this.CreateNamedValue(ValueNames.hero_faction_speed_punishment_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                0.6f
            });
            this.CreateNamedValue(ValueNames.hero_faction_mana_regen_bonus_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                7f
            });
            this.CreateNamedValue(ValueNames.hero_faction_mana_regen_punishment_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                0.3f
            });
            this.CreateNamedValue(ValueNames.hero_faction_hp_regen_bonus_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                0.75f
            });
            this.CreateNamedValue(ValueNames.hero_faction_hp_regen_punishment_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                1.5f
            });
            this.CreateNamedValue(ValueNames.hero_faction_power_regen_bonus_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                2f
            });
            // A single 0, so the power regen punishment scale is zero.
            this.CreateNamedValue(ValueNames.hero_faction_power_regen_punishment_scale.ToString(), new float[0]).Content.Set(new float[1]);
            this.CreateNamedValue(ValueNames.hero_power_regen_tile_factor_scale.ToString(), new float[0]).Content.Set(new float[]
            {
                0.3f
            });

            // Power regained from attack hurt and from trick hurt, 1 each, and 30 from an attack
            // kill.
            this.CreateNamedValue(ValueNames.hero_power_regen_by_attack_hurt.ToString(), new float[0]).Content.Set(new float[]
            {
                1f
            });
            this.CreateNamedValue(ValueNames.hero_power_regen_by_trick_hurt.ToString(), new float[0]).Content.Set(new float[]
            {
                1f
            });

            this.CreateNamedValue(ValueNames.hero_attack_power_regen_by_kill.ToString(), new float[0]).Content.Set(new float[]
            {
                30f
            });
        }

        /// <summary>
        /// Defines two move speed property modifiers that differ only in operation, SubScale versus
        /// AddScale. Both have infinite duration, are passive and are unapplied when removed.
        /// </summary>
        protected override void onDefinePropertyModifierConfigs()
        {
            base.onDefinePropertyModifierConfigs();
            PropertyModifierCfg cfg1 = this.CreatePropertyModifierConfigByName(ModifierNames.movespeed_sub_scale_autohold.ToString());
            cfg1.Operation = Property.ModifiyOperation.SubScale;
            cfg1.TargetKey = PropertyKey.MoveSpeed;
            // The protector keys tie the modified MoveSpeed to the MaxMoveSpeed and MinMoveSpeed
            // properties.
            cfg1.MaxProtectorTargetKey = PropertyKey.MaxMoveSpeed;
            cfg1.MinProtectorTargetKey = PropertyKey.MinMoveSpeed;
            cfg1.Duration = BattleConfig.FIX_DURATION_INIFANITE;
            cfg1.Passive = true;
            cfg1.UnapplyWhenRemove = true;

     

            // The sneak state applies this modifier with the 0.2 bonus and clears it by this same
            // name when sneak ends.
            PropertyModifierCfg cfg3 = this.CreatePropertyModifierConfigByName(ModifierNames.sneak_movespeed_add_scale_autohold.ToString());
            cfg3.Operation = Property.ModifiyOperation.AddScale;
            cfg3.TargetKey = PropertyKey.MoveSpeed;
            cfg3.MaxProtectorTargetKey = PropertyKey.MaxMoveSpeed;
            cfg3.MinProtectorTargetKey = PropertyKey.MinMoveSpeed;
            cfg3.Duration = BattleConfig.FIX_DURATION_INIFANITE;
            cfg3.Passive = true;
            cfg3.UnapplyWhenRemove = true;
        }

        /// <summary>
        /// Defines four state modifiers: channel lock, a timed fight-engaged state, sneak and a
        /// timed death state. Their handlers build actions aimed at the modifier's owner and run
        /// them through the owner's ability system.
        /// </summary>
        protected override void onDefineStateModifierConfigs()
        {
            base.onDefineStateModifierConfigs();
    
            // Infinite channel lock with no handlers; it holds until removed.
            StateModifierCfg cfg2 = this.CreateStateModifierConfigByName(ModifierNames.channellock_autohold.ToString());
            cfg2.Passive = true;
            cfg2.UnapplyWhenRemove = true;
            cfg2.Duration = BattleConfig.FIX_DURATION_INIFANITE;
            cfg2.Operation = StateModifierOperation.Enabled;
            cfg2.StateKey = StateType.ChannelLock;
        


            // Lasts 3 units. On apply it stamps the owner's LastHurtTime property with the current
            // logic time; the unapply handler is empty, so the stamp stays after the state ends.
            StateModifierCfg cfg3 = this.CreateStateModifierConfigByName(ModifierNames.fight_engaged_autohold.ToString());
            cfg3.Passive = true;
            cfg3.UnapplyWhenRemove = true;
            cfg3.Duration = Fix.Ratio(3, 1);
            cfg3.Operation = StateModifierOperation.Enabled;
            cfg3.StateKey = StateType.FightEngaged;
            cfg3.OnApply = delegate (StateModifier modifier)
            {
                modifier.Owner.AbilitySystem.Properties[PropertyKey.LastHurtTime].Value = modifier.Owner.context.LogicTime;
            };
            cfg3.OnUnApply = delegate (StateModifier modifier)
            {
            };

            // Infinite sneak state; the sneak ability's channel start and finish decide how long
            // it lasts.
            StateModifierCfg cfg4 = this.CreateStateModifierConfigByName(ModifierNames.sneak_autohold.ToString());
            cfg4.Passive = true;
            cfg4.UnapplyWhenRemove = true;
            cfg4.Duration = BattleConfig.FIX_DURATION_INIFANITE;
            cfg4.Operation = StateModifierOperation.Enabled;
            cfg4.StateKey = StateType.Sneak;
            cfg4.OnApply = (StateModifier modifier) =>
            {
                // Level 1 of the sneak speed bonus value, 0.2, becomes the AddScale amount on move
                // speed.
                ApplyPropertyModifierAction action1 = new ApplyPropertyModifierAction(ModifierNames.sneak_movespeed_add_scale_autohold.ToString(), this.GetNamedValueByLevel(ValueNames.hero_sneak_speed_bonus_scale.ToString(), 1));
                action1.Target.Type = RuntimeTargetType.Unit;
                action1.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action1);


                // Starts the sneak effect on the owner, then overrides the owner's animation with
                // Sneak.
                ApplyEffectAction action2 = new ApplyEffectAction(new string[1]
                {
                    EffectNames.hero_default_sneak.ToString()
                });
                action2.Target.Type = RuntimeTargetType.Unit;
                action2.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action2);
                
                ApplyAnimOverrideAction action3 = new ApplyAnimOverrideAction(RoleAnimState.Sneak);
                action3.Target.Type = RuntimeTargetType.Unit;
                action3.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action3);

            };
            // Reverses the three apply steps, using the same names: the speed modifier, the sneak
            // effect and the Sneak animation override.
            cfg4.OnUnApply = (StateModifier modifier) =>
            {

                ClearPropertyModifierAction action1 = new ClearPropertyModifierAction(ModifierNames.sneak_movespeed_add_scale_autohold.ToString());
                action1.Target.Type = RuntimeTargetType.Unit;
                action1.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action1);


                ClearEffectAction action2 = new ClearEffectAction(new string[1] {
                    EffectNames.hero_default_sneak.ToString()
                });
                action2.Target.Type = RuntimeTargetType.Unit;
                action2.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action2);




                ClearAnimOverrideAction action3 = new ClearAnimOverrideAction(RoleAnimState.Sneak);
                action3.Target.Type = RuntimeTargetType.Unit;
                action3.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action3);
            };


            // Held for 5 units; on apply it plays the death effect, animation and sound at once
            // and queues the born sequence 4 units later.
            StateModifierCfg cfg5 = this.CreateStateModifierConfigByName(ModifierNames.death_autohold.ToString());
            cfg5.Passive = true;
            cfg5.UnapplyWhenRemove = true;
            cfg5.Duration = Fix.Ratio(5, 1);
            cfg5.Operation = StateModifierOperation.Enabled;
            cfg5.StateKey = StateType.Dead;
            cfg5.OnApply = (StateModifier modifier) =>
            {
                ApplyEffectAction action1 = new ApplyEffectAction(new string[1]
                {
                    EffectNames.hero_default_dead.ToString()
                });
                action1.Target.Type = RuntimeTargetType.Unit;
                action1.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action1);

                ApplyAnimOverrideAction action2 = new ApplyAnimOverrideAction(RoleAnimState.Death);
                action2.Target.Type = RuntimeTargetType.Unit;
                action2.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action2);


                PlaySoundAction actionsound1 = new PlaySoundAction(new string[1]
                {
                    AudioNames.hero_default_dead.ToString()
                });
                actionsound1.Target.Type = RuntimeTargetType.Unit;
                actionsound1.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(actionsound1);

                // The born effect is only built here; it runs through the DelayAction below, and
                // both the effect and the delay target the owner.
                ApplyEffectAction bornEffectAction = new ApplyEffectAction(new string[1]
                {
                    EffectNames.hero_default_born.ToString()
                });
                bornEffectAction.Target.Type = RuntimeTargetType.Unit;
                bornEffectAction.Target.Unit = modifier.Owner;


                // Each delayed step wraps its own inner action, and both the wrapper and the inner
                // action are given the owner as target.
                DelayAction delayBronEffectAction = new DelayAction(m_BornDelay, bornEffectAction);
                delayBronEffectAction.Target.Type = RuntimeTargetType.Unit;
                delayBronEffectAction.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(delayBronEffectAction);


                ApplyAnimOverrideAction bornAnimOverrideAction = new ApplyAnimOverrideAction(RoleAnimState.Born);
                bornAnimOverrideAction.Target.Type = RuntimeTargetType.Unit;
                bornAnimOverrideAction.Target.Unit = modifier.Owner;

                DelayAction delayBronAction = new DelayAction(m_BornDelay, bornAnimOverrideAction);
                delayBronAction.Target.Type = RuntimeTargetType.Unit;
                delayBronAction.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(delayBronAction);

                PlaySoundAction actionsound2 = new PlaySoundAction(new string[1]
                {
                    AudioNames.hero_default_bron.ToString()
                });
                actionsound2.Target.Type = RuntimeTargetType.Unit;
                actionsound2.Target.Unit = modifier.Owner;

                DelayAction delaySoundAction = new DelayAction(m_BornDelay, actionsound2);
                delaySoundAction.Target.Type = RuntimeTargetType.Unit;
                delaySoundAction.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(delaySoundAction);

                // Queued last, with the same delay as the born effect, animation and sound.
                DeathResetAction action4 = new DeathResetAction();
                action4.Target.Type = RuntimeTargetType.Unit;
                action4.Target.Unit = modifier.Owner;
                DelayAction delayResetAction = new DelayAction(m_BornDelay, action4);
                delayResetAction.Target.Type = RuntimeTargetType.Unit;
                delayResetAction.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(delayResetAction);

            };


            // Clears the Death and Born animation overrides and both sounds. If the state runs its
            // full 5 units, the Born override has been active for about one unit when this runs.
            cfg5.OnUnApply = (StateModifier modifier) =>
            {
                ClearAnimOverrideAction action3 = new ClearAnimOverrideAction(RoleAnimState.Death);
                action3.Target.Type = RuntimeTargetType.Unit;
                action3.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(action3);

                ClearSoundAction actionsound3 = new ClearSoundAction(new string[1]
                {
                    AudioNames.hero_default_dead.ToString()
                });
                actionsound3.Target.Type = RuntimeTargetType.Unit;
                actionsound3.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(actionsound3);
                ClearAnimOverrideAction animEffectAction2 = new ClearAnimOverrideAction(RoleAnimState.Born);
                animEffectAction2.Target.Type = RuntimeTargetType.Unit;
                animEffectAction2.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(animEffectAction2);

                ClearSoundAction actionsound4 = new ClearSoundAction(new string[1]
                {
                    AudioNames.hero_default_bron.ToString()
                });
                actionsound4.Target.Type = RuntimeTargetType.Unit;
                actionsound4.Target.Unit = modifier.Owner;
                modifier.Owner.AbilitySystem.Actions.RunAction(actionsound4);

            };


        }

        /// <summary>
        /// Channel time is infinite, so sneak lasts until the channel is stopped, which the
        /// ChannelStopable flag allows.
        /// </summary>
        protected override AbilityCfg onDefineSeakAbility()
        {
            var ability = this.CreateAbilityConfigByName(AbilityNames.hero_common_sneak.ToString());

            ability.ChannelTime.Set(new float[]
            {
                BattleConfig.DURATION_INIFANITE,
            });

            ability.Behavior = (AbilityBehavior.Passive | AbilityBehavior.NoTarget | AbilityBehavior.ChannelStopable);

            // Channel start applies the sneak state to the caster, and that state's apply handler
            // adds the speed modifier, effect and animation.
            ability.EventHandlers.OnChannelStart = (x) =>
            {
                ApplyStateModifierAction action1 = new ApplyStateModifierAction(ModifierNames.sneak_autohold.ToString());
                action1.Target.Type = RuntimeTargetType.Unit;
                action1.Target.Unit = x.Caster;
                x.Caster.AbilitySystem.Actions.RunAction(action1);
            };
            // Clears the sneak state whether or not the channel was interrupted; the interrupted
            // flag is not read.
            ability.EventHandlers.OnChannelFinish = (x, interrupted) =>
            {
                ClearStateModifierAction action = new ClearStateModifierAction(ModifierNames.sneak_autohold.ToString());
                action.Target.Type = RuntimeTargetType.Unit;
                action.Target.Unit = x.Caster;
                x.Caster.AbilitySystem.Actions.RunAction(action);
                };
            return ability;
    
        }

        /// <summary>
        /// Returns null, so the default hero defines no attack ability of its own; the trick hook
        /// below does the same.
        /// </summary>
        protected override AbilityCfg onDefineAttackAbility()
        {
            return null;
        }

        protected override AbilityCfg onDefineTrickAbility()
        {
            return null;
        }
    }
}
