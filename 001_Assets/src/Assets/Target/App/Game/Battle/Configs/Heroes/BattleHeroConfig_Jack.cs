/*
 * Builds the battle configuration for the hero keyed "jack" by filling in the hooks of
 * BattleHeroConfigDefault: named values, then a speed buff modifier, then the attack ability.
 * Named values are stored under string keys and read back inside the ability's event handlers
 * through GetNamedValueByLevel, so every key a handler reads has to be created in
 * onDefineNamedValues. The attack fires a linear projectile at the auto-attack target, paints
 * ground along its path and hurts the units it hits. When it finishes, it clears the slow,
 * animation, effects and sound it started. The buff swaps the attack for another ability name
 * while it lasts and restores it when unapplied.
 */
using Assets.Target.App.Game.Battle.Actors.Component;
using DALRITRO.AbilitySystem;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Actions.InstantActions;
using DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions;
using DALRITRO.AbilitySystem.Actions.NoneInstantActions;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Modifiers;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.Targets;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Basic.FixNum;
using System;
using UnityEngine;
using Assets.Target.App.Game.Battle.Actors;
using DALRITRO.Sync;

namespace Assets.Target.App.Game.Battle.Configs.Defines.Heros
{
    /// <summary>
    /// The enum members below are turned into config names with ToString(), so each member's
    /// spelling is the exact key looked up for sounds, effects, abilities and modifiers; renaming a
    /// member changes the key.
    /// </summary>
    public class BattleHeroConfig_Jack : BattleHeroConfigDefault
    {
        /// <summary>
        /// Passes the hero key "jack" to the base config.
        /// </summary>
        public BattleHeroConfig_Jack() : base("jack")
        {

        }

        #region AudioName
        /// <summary>
        /// 英雄杰克使用到的音频配置名
        /// </summary>
        public enum AudioNames
        {
            /// <summary>
            /// 移动
            /// </summary>
            jack_move,
            /// <summary>
            /// 普通攻击
            /// </summary>
            jack_attack,
            /// <summary>
            /// 技能攻击
            /// </summary>
            jack_trick,
        }
        #endregion AudioName

        #region EffectName
        /// <summary>
        /// 英雄杰克使用到的特效配置名
        /// </summary>
        public enum EffectNames
        {
            /// <summary>
            /// 普通攻击
            /// </summary>
            jack_attack,
            /// <summary>
            /// 技能攻击
            /// </summary>
            jack_trick,
            /// <summary>
            /// 子弹击中时的特效
            /// </summary>
            jack_bullet_impact,
            /// <summary>
            /// 枪口的特效
            /// </summary>
            jack_bullet_muzzle_flare,
            /// <summary>
            /// 子弹的弹壳
            /// </summary>
            jack_bullet_shell
        }
        #endregion EffectName

        #region AbilityName
        /// <summary>
        /// 英雄杰克使用到的技能配置名
        /// </summary>
        public enum AbilityNames
        {
            /// <summary>
            /// 普通攻击
            /// </summary>
            hero_jack_attack,
            /// <summary>
            /// 技能攻击
            /// </summary>
            hero_jack_trick_attack,
            /// <summary>
            /// 技能
            /// </summary>
            hero_jack_trick,
        }
        #endregion AbilityName

        #region ModifierName
        /// <summary>
        /// 英雄杰克使用到的属性修改器配置名
        /// </summary>
        public enum ModifierNames
        {
            /// <summary>
            /// 释放技能时的buff配置名
            /// </summary>
            jack_trick_buff
        }
        #endregion ModifierName

        #region result
        /// <summary>
        /// Registers every tunable number for this hero under a ValueNames key, either as one float
        /// or as a per-level float array.
        /// </summary>
        protected override void onDefineNamedValues()
        {
            // The base definitions run first, and the values below are created after them.
            base.onDefineNamedValues();

            #region none
            //生命
            CreateNamedValue(ValueNames.hero_hp_max.ToString(), 100f);
            //内力
            CreateNamedValue(ValueNames.hero_power_max.ToString(), 200f);
            //攻击力
            CreateNamedValue(ValueNames.hero_attack_projectile_damage.ToString(), 40f);
            #endregion none

            #region grow
            // Reads the growth table for role id 1; both the level count and the per-level values
            // come from it.
            UT_Data.DRoleGrow _role_grow = UT_Data.DRoleGrow.GetRoleGrow(1);

            // The life table's max level sizes all three arrays, so power and attack growth are
            // also read for levels 1 to this count.
            int _max_level = _role_grow.LifeGrowMaxLevel;

            //基础3个属性：
            float _lif_grow_level_base = _role_grow.GetLifeGrow(1);
            float _power_grow_level_base = _role_grow.GetPowerGrow(1);
            float _attack_grow_level_base = _role_grow.GetAttackGrow(1);
            // Index i - 1 holds level i, so each array has exactly one slot per level.
            float[] _hp_grow = new float[_max_level];
            float[] _power_grow = new float[_max_level];
            float[] _attack_grow = new float[_max_level];

            // Each slot stores the gain over level 1, not the absolute value. For example, life
            // growth of 100 at level 1 and 130 at level 3 gives _hp_grow[2] = 30, and slot 0 is
            // always 0.
            for (int i = 1; i <= _max_level; i++)
            {
                _hp_grow[i - 1] = _role_grow.GetLifeGrow(i) - _lif_grow_level_base;
                _power_grow[i - 1] = _role_grow.GetPowerGrow(i) - _power_grow_level_base;
                _attack_grow[i - 1] = _role_grow.GetAttackGrow(i) - _attack_grow_level_base;
            }
            // The arrays become level-indexed named values that sit beside the flat base values
            // for hp, power and attack.
            CreateNamedValue(ValueNames.hero_hp_grow.ToString(), _hp_grow);
            CreateNamedValue(ValueNames.hero_power_grow.ToString(), _power_grow);
            CreateNamedValue(ValueNames.hero_attack_projectile_damage_grow.ToString(), _attack_grow);
            #endregion grow

            #region the common attack
            //普通攻击
            CreateNamedValue(ValueNames.hero_attack_cooldown.ToString(), 0.8f);
            CreateNamedValue(ValueNames.hero_attack_spell_time.ToString(), 1f);

            // With a client sync version of 3 or higher, the normal attack costs 0 mana; otherwise
            // it costs 14.
            if (SyncConfig.SYNC_CLIENT_VERSION >= 3)
                CreateNamedValue(ValueNames.hero_attack_mana_cost.ToString(), 0f);
            else
                CreateNamedValue(ValueNames.hero_attack_mana_cost.ToString(), 14f);

            CreateNamedValue(ValueNames.hero_attack_projectile_speed.ToString(), 30f);      //弹道速度，每秒飞行格子数
            CreateNamedValue(ValueNames.hero_attack_projectile_range.ToString(), 8f);     //弹道范围，可飞行格子数
            CreateNamedValue(ValueNames.hero_attack_projectile_collier_radius.ToString(), 1.8f);  //弹道碰撞半径
            CreateNamedValue(ValueNames.hero_attack_projectile_think_interval.ToString(), 0.01f);  //弹道检测间隔
            // OnProjectileThink casts this value to int, so only whole ring counts take effect.
            CreateNamedValue(ValueNames.hero_attack_projectile_paint_level.ToString(), 7f);  //弹道绘制从飞行中心向外沿的格子层数
            // Passed as the value of the movespeed_sub_scale_autohold modifier that OnChannelStart
            // applies while firing.
            CreateNamedValue(ValueNames.hero_attack_speed_drop.ToString(), 0.6f);    //攻击时的移动速度缩放比
            CreateNamedValue(ValueNames.hero_power_regen_by_attack_hurt.ToString(), 1f);   //单次攻击击中单位时恢复的内力
            CreateNamedValue(ValueNames.hero_attack_power_regen_by_kill.ToString(), 40f);   //单次击杀单位后额外恢复的内力
            #region My modify
            CreateNamedValue(ValueNames.hero_power_regen_by_trick_hurt.ToString(), 40f);   //单次技能击中的单位时额外恢复的内力
            // This overload takes only the key and returns a holder whose Content is set
            // afterwards; the tile factor read by PaintGroundAction comes from here.
            CreateNamedValue(ValueNames.hero_power_regen_tile_factor_scale.ToString()).Content.Set(2f);   //击中地图地格子时额外恢复的内力
            CreateNamedValue(ValueNames.hero_power_regen_by_attack_hurt.ToString()).Content.Set(1f);   //单次攻击击中单位时恢复的内力
            CreateNamedValue(ValueNames.hero_power_regen_by_trick_hurt.ToString()).Content.Set(0f);   //单次技能击中的单位时额外恢复的内力
            CreateNamedValue(ValueNames.hero_attack_power_regen_by_kill.ToString()).Content.Set(30f);   //单次击杀单位后额外恢复的内力
            #endregion
            #endregion the common attack

            #region the trick attack
            //技能攻击
            #region My modify
            CreateNamedValue(ValueNames.hero_trick_cooldown.ToString(), 3);
            // The values in this region fill the trick keys; the attack handlers in this class
            // read only the hero_attack_* and regen keys.
            CreateNamedValue(ValueNames.hero_trick_spell_time.ToString(), 2.5f);
            CreateNamedValue(ValueNames.hero_trick_power_cost.ToString(), 200);
            #endregion
            CreateNamedValue(ValueNames.hero_trick_attack_cooldown.ToString(), 0.4f);
            CreateNamedValue(ValueNames.hero_trick_attack_spelltime.ToString(), 0.5f);
            CreateNamedValue(ValueNames.hero_trick_attack_manacost.ToString(), 0f);
            CreateNamedValue(ValueNames.hero_trick_attack_projectile_speed.ToString(), 60f);
            CreateNamedValue(ValueNames.hero_trick_attack_projectile_range.ToString(), 10f);
            CreateNamedValue(ValueNames.hero_trick_attack_projectile_collier_radius.ToString(), 1.8f);
            CreateNamedValue(ValueNames.hero_trick_attack_projectile_think_interval.ToString(), 0.01f);
            CreateNamedValue(ValueNames.hero_trick_attack_projectile_paint_level.ToString(), 5);
            CreateNamedValue(ValueNames.hero_trick_attack_speed_drop.ToString(), 0.6f);
            CreateNamedValue(ValueNames.hero_trick_attack_projectile_damage.ToString(), 100f);
            #endregion the trick attack
        }
        #endregion result

        #region modifier
        /// <summary>
        /// Defines the jack_trick_buff modifier. Its OnApply and OnUnApply are paired, so anything
        /// turned on in one must be turned off in the other.
        /// </summary>
        protected override void onDefinePropertyModifierConfigs()
        {
            base.onDefinePropertyModifierConfigs();

            #region my modify
            //杰克的技能Buff
            var my_cfg_modifier_trick_buff = CreatePropertyModifierConfigByName(ModifierNames.jack_trick_buff.ToString());
            // AddScale adds a scale to the target property, here MoveSpeed, rather than setting a
            // flat amount.
            my_cfg_modifier_trick_buff.Operation = Property.ModifiyOperation.AddScale;
            //目标属性值：移动速度百分比，上限为一倍
            my_cfg_modifier_trick_buff.TargetKey = PropertyKey.MoveSpeed;
            // MaxMoveSpeed and MinMoveSpeed are given as the protector keys for the MoveSpeed
            // change.
            my_cfg_modifier_trick_buff.MaxProtectorTargetKey = PropertyKey.MaxMoveSpeed;
            my_cfg_modifier_trick_buff.MinProtectorTargetKey = PropertyKey.MinMoveSpeed;
            //持续时间5秒，被动
            my_cfg_modifier_trick_buff.Duration = Fix.Ratio(5, 1);
            my_cfg_modifier_trick_buff.Passive = true;
            // Removing the buff also unapplies it, and unapplying runs the OnUnApply cleanup
            // below.
            my_cfg_modifier_trick_buff.UnapplyWhenRemove = true;

            //开始
            my_cfg_modifier_trick_buff.OnApply = delegate (PropertyModifier modifier)
            {
                //特效
                modifier.Owner.AbilitySystem.Actions.RunAction(
                    new ApplyEffectAction(
                        EffectNames.jack_trick.ToString()
                    ) { Target = { Unit = modifier.Owner, Type = RuntimeTargetType.Unit } }
                    );

                //修改平A动作
                modifier.Owner.AbilitySystem.Actions.RunAction(
                    new ApplyAbilityOverrideAction(
                    Actors.Component.AbilitySystemComponent.AbilityTiggerType.Attack,
                    AbilityNames.hero_jack_trick_attack.ToString()
                    ) { Target = { Unit = modifier.Owner, Type = RuntimeTargetType.Unit } }
                );
            };

            //结束
            my_cfg_modifier_trick_buff.OnUnApply = delegate (PropertyModifier modifier)
            {
                // 清除状态
                modifier.Owner.AbilitySystem.Actions.RunAction(
                    new ClearEffectAction(
                        EffectNames.jack_trick.ToString()
                    ) { Target = { Unit = modifier.Owner, Type = RuntimeTargetType.Unit } }
                    );

                //恢复平A动作
                modifier.Owner.AbilitySystem.Actions.RunAction(
                    new ClearAbilityOverrideAction(
                    Actors.Component.AbilitySystemComponent.AbilityTiggerType.Attack
                    )
                    { Target = { Unit = modifier.Owner, Type = RuntimeTargetType.Unit } }
                );
            };
            #endregion my modify. 

        }
        #endregion modifier

        #region ability
        /// <summary>
        /// Builds the normal attack. Its cost, cooldown and spell time are set once from named
        /// values, while its handlers read level-scaled values each time they fire.
        /// </summary>
        protected override AbilityCfg onDefineAttackAbility()
        {
            var my_cfg_ability_attack = CreateAbilityConfigByName(AbilityNames.hero_jack_attack.ToString());

            // The cooldown, spell time and cost come from the flat named values, looked up with
            // GetNamedValues rather than by level.
            my_cfg_ability_attack.Cooldown.Set(GetNamedValues(ValueNames.hero_attack_cooldown.ToString()));      //冷却时间
            my_cfg_ability_attack.SpellTime.Set(GetNamedValues(ValueNames.hero_attack_spell_time.ToString()));      //施法前摇
            my_cfg_ability_attack.Cost.Set(GetNamedValues(ValueNames.hero_attack_mana_cost.ToString()));      //法力消耗

            // The cost is taken from the Mana property, which is why the version check above can
            // set it to 0.
            my_cfg_ability_attack.CostTargetPropery = PropertyKey.Mana;               // 法力通过 Mana属性计数
            my_cfg_ability_attack.Behavior = AbilityBehavior.NoTarget;                // 无目标施法

            // Runs when channeling starts. It first launches the projectile, because the render
            // action needs the projectile object that RunAction returns.
            my_cfg_ability_attack.EventHandlers.OnChannelStart = delegate (Ability ability)
            {
                //射出子弹，目标为自动攻击锁定的敌人
                var _target = ability.Caster.LogicAutoAttack.TargetEnemy;
                // The projectile flies in a straight line from the caster toward the locked
                // enemy's position at that moment, at the level's speed and up to its range in
                // tiles. For example, a speed of 30 with a range of 8 covers the full range in
                // about 0.27 s.
                var _projectile = ability.Caster.AbilitySystem.Actions.RunAction(
                    new LinearProjectileAction(ability, ability.Caster.Position, _target.Position,
                        GetNamedValueByLevel(ValueNames.hero_attack_projectile_speed.ToString(), ability.Level),
                        GetNamedValueByLevel(ValueNames.hero_attack_projectile_range.ToString(), ability.Level)
                    )
                    {
                        // With no fixed target, hits are decided by the projectile's radius
                        // checks, which run every ThinkIterval seconds.
                        Target = { Type = RuntimeTargetType.None },                                                 //使用策略获取的无目标, 
                        ThinkIterval = GetNamedValueByLevel(ValueNames.hero_attack_projectile_think_interval.ToString(), ability.Level),               //碰撞检查间隔
                        Radius = GetNamedValueByLevel(ValueNames.hero_attack_projectile_collier_radius.ToString(), ability.Level),                      //碰撞半径
                    }
                );

                //子弹特效,从枪口出发
                string _path = "herocommon/prefab/bullets/goldfire_small/bullet_goldfire_small_projectile.assetbundle";

                // Attaches the bullet prefab to the projectile so it starts at the caster's
                // "weapon_muzzle" point and follows the projectile's flight.
                ability.Caster.AbilitySystem.Actions.RunAction(new LinearProjectileRenderAction(_projectile, _path, "weapon_muzzle") { Target = { Type = RuntimeTargetType.None } });


                //攻击此目标时降速
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ApplyPropertyModifierAction(
                        BattleHeroConfigDefault.ModifierNames.movespeed_sub_scale_autohold.ToString(),
                        GetNamedValueByLevel(ValueNames.hero_attack_speed_drop.ToString(), ability.Level)
                    )
                    { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });

                //动作
                ability.Caster.AbilitySystem.Actions.RunAction(
                   new ApplyAnimOverrideAction(RoleAnimState.Fire)
                   { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });
                //枪口的特效
                ability.Caster.AbilitySystem.Actions.RunAction(
                   new ApplyEffectAction(
                       EffectNames.jack_bullet_muzzle_flare.ToString()
                   ) { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });
                //弹壳的特效
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ApplyEffectAction(
                        EffectNames.jack_bullet_shell.ToString()
                    ) { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });

                //播放音频
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new PlaySoundAction(
                            AudioNames.jack_attack.ToString()
                        )
                    { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } }
                );


            };

            //飞行经过位置时
            my_cfg_ability_attack.EventHandlers.OnProjectileThink = delegate (Ability ability, FixVec2 location)
            {
                //涂地板
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new PaintGroundAction(
                        (int)GetNamedValueByLevel(ValueNames.hero_attack_projectile_paint_level.ToString(), ability.Level),
                        GetNamedValueByLevel(ValueNames.hero_power_regen_tile_factor_scale.ToString(), ability.Level)
                    )
                    { Target = { Location = location, Type = RuntimeTargetType.Location } });
            };

            //击中单位时
            my_cfg_ability_attack.EventHandlers.OnProjectileHit = delegate (Ability ability, LogicRole target, FixVec2 location)
            {
                // A hit that reports no unit does nothing, so no damage is dealt and no impact
                // effect is played.
                if (target == null)
                    return;

                //物理伤害加 攻击力值
                Fix _physic_damage = GetNamedValueByLevel(ValueNames.hero_attack_projectile_damage.ToString(), 1) + ability.Caster.AbilitySystem.Properties[PropertyKey.ArmorAttackBonus].Value;
                // Damage is the level-1 projectile damage plus the caster's ArmorAttackBonus,
                // subtracted as a constant. For example, 40 + 10 bonus deals 50. The power regen
                // values for a hit and for a kill are passed along so the hurt action can grant
                // them.
                target.AbilitySystem.Actions.RunAction(
                        new ApplyAbilityHurtAction(
                            ability,
                            Property.ModifiyOperation.ConstantSub,
                            _physic_damage,
                            GetNamedValueByLevel(ValueNames.hero_power_regen_by_attack_hurt.ToString(), ability.Level),
                            GetNamedValueByLevel(ValueNames.hero_attack_power_regen_by_kill.ToString(), ability.Level)
                            )
                        { Target = { Unit = target, Type = RuntimeTargetType.Unit } }
                    );


                //受击特效
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ApplyEffectAction(
                        EffectNames.jack_bullet_impact.ToString()
                    ) { Target = { Unit = target, Type = RuntimeTargetType.Unit } });
            };

            //信号：技能结束
            my_cfg_ability_attack.EventHandlers.OnAbilityFinish = delegate (Ability ability, bool interrupted)
            {
                //恢复速度
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ClearPropertyModifierAction(
                        BattleHeroConfigDefault.ModifierNames.movespeed_sub_scale_autohold.ToString()
                    )
                    { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });

                //动作
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ClearAnimOverrideAction(RoleAnimState.Fire)
                    { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });

                //枪口的特效
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ClearEffectAction(
                        EffectNames.jack_bullet_muzzle_flare.ToString()
                    ) { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });
                //弹壳的特效
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ClearEffectAction(
                        EffectNames.jack_bullet_shell.ToString()
                    ) { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } });


                //停止音频
                ability.Caster.AbilitySystem.Actions.RunAction(
                    new ClearSoundAction(
                        AudioNames.jack_attack.ToString()
                        )
                    { Target = { Unit = ability.Caster, Type = RuntimeTargetType.Unit } }
                );
            };

            // Returns the finished config. Its OnAbilityFinish handler ignores the interrupted
            // flag, so the slow, the Fire animation, the muzzle and shell effects and the sound
            // are cleared whether or not the attack was interrupted.
            return my_cfg_ability_attack;
        }

        /// <summary>
        /// This hero's override supplies no trick ability config and returns null.
        /// </summary>
        protected override AbilityCfg onDefineTrickAbility()
        {
            return null;
        }
        #endregion ability

        #region additionalAbility

        /// <summary>
        /// Adds nothing beyond the base class's additional abilities.
        /// </summary>
        protected override void onDefineAdditionalAbilities()
        {
            // Defers entirely to the base class, so any extra ability for this hero would have to
            // be defined after this call.
            base.onDefineAdditionalAbilities();
        }
        #endregion additionalAbility
    }
}
