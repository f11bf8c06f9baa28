/*
 * Builds LogicRole objects for players. CreatePlayer wraps an MMO_User in a session, sets input
 * and robot flags, registers the session with SyncLogic, creates and places the role, then fills
 * its ability properties from the hero configuration and the user's levels. CreateDummyUser fills
 * a local MMO_User with fixed starting values, runs it through CreatePlayer and tags it as ally or
 * enemy before SessionInited; CreateRobot adds local-robot input flags on top. One instance,
 * created lazily, is shared through Instance.
 */
using com.selritor.moba.entitys;
using UnityEngine;
using SC;
using DALRITRO.Basic.FixNum;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Sync.Data;
using DALRITRO.Sync.Controllers;
using selritor.sync.controllers.game.actors.role;
using Assets.Target.App.Game.Modules;
using Assets.Target.App.Game.Battle.Actors.Component;
using Assets.Target.App.Game.Battle.Configs.Defines;
using Assets.Target.App.Game.Battle.Configs;
using Assets.Target.Common.Controllers;

namespace Assets.Target.App.Game.Battle.Actors
{
    class ActorFactory
    {
        static ActorFactory sInstance;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static ActorFactory Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new ActorFactory();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Flags are added before AddPlayerSession, so they are already set when the session is
        /// registered; both the local user and a local robot get GatherInput.
        /// </summary>
        public LogicRole CreatePlayer(SyncLogic syncLogic, MMO_User user, bool isMyRobot = false)
        {
            GSGamePlayerSession userSession = new GSGamePlayerSession(user);
            if (user.IsMine)
            {
                userSession.AddFlag(PlayerSession.Flag.Self);
                userSession.AddFlag(PlayerSession.Flag.GatherInput);
            }
            if (isMyRobot)
            {
                userSession.AddFlag(PlayerSession.Flag.LocalRobot);
                userSession.AddFlag(PlayerSession.Flag.GatherInput);
            }
            syncLogic.AddPlayerSession(userSession);

            LogicRole role = syncLogic.CreateLogicObjectByType<LogicRole>();
            role.Session = userSession;

            {
                // The user's X and Z world coordinates become the role's 2D position, which is
                // also stored as the initial position.
                Vector2 pos = new Vector2(user.getX(), user.getZ());
                role.Position = FixHelper.ToFix(pos);
                role.AbilitySystem.InitPosition = role.Position;
            }
            {
                // One forward vector sets movement, facing and initial facing.
                Vector2 forward = new Vector2(user.getFwdfacex(), user.getFwdfacez());
                role.MoveForward = FixHelper.ToFix(forward);
                role.FaceForward = FixHelper.ToFix(forward);
                role.AbilitySystem.InitForward = role.FaceForward; // 沒有特別初始化朝向
            }

            // Create Hero
            // Lower Priority
            var heroType = (int)user.getDisplay();
            role.HeroName = HeroConfigManager.Instance.GetHeroNameById(heroType);
            AbilitySystemComponent abilitySystemComponent = role.AbilitySystem;

            // 禁止跨派系移动
            // Moving back to actor's mind so that we can tweak this number if things gone bad in the future
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.MinMoveSpeed, Fix.Zero);
            // 移速 (hero.hero_move_speed)
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.MoveSpeed, ValueNames.hero_move_speed.ToString(), 1);

            // 最大移速
            abilitySystemComponent.ApplyPropertyByValue(
                PropertyKey.MaxMoveSpeed, abilitySystemComponent.Properties[PropertyKey.MoveSpeed].Value * Fix.Ratio(2, 1));

            // 在同阵营移速额外加成
            // 在敌阵营移速减速惩罚
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.MoveSpeedFactionBonusScale, ValueNames.hero_faction_speed_bonus_scale.ToString(), 1);
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.MoveSpeedFactionPunishmentScale, ValueNames.hero_faction_speed_punishment_scale.ToString(), 1);

            // 禁止跨派系回血
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.MinHealth, Fix.Zero);
            // 最大血量 (hero.hero_hp_max)
            var health = abilitySystemComponent.HeroConfig.GetNamedValueByLevel(ValueNames.hero_hp_max.ToString(), 1)
                + abilitySystemComponent.HeroConfig.GetNamedValueByLevel(ValueNames.hero_hp_grow.ToString(), user.getLifeLv());

            // 初始血量
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.MaxHealth, health);
            // Current health starts equal to the computed maximum: the level-1 base plus growth at
            // the life level, so a base of 100 plus growth of 30 gives 130 of 130.
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.Health, health);

            // 血量回复 (hero.hero_hp_regen)
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.HealthRegen, ValueNames.hero_hp_regen.ToString(), 1);

            // 在同阵营玩家体内血回复额外加成
            // 在敌阵营玩家体内血回复削減惩罚
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.HealthRegenFactionBonusScale, ValueNames.hero_faction_hp_regen_bonus_scale.ToString(), 1);
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.HealthRegenFactionPunishmentScale, ValueNames.hero_faction_hp_regen_punishment_scale.ToString(), 1);

            // 禁止跨派系吃条
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.MinMana, Fix.Zero);
            // 最大子弹数 
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.MaxMana, ValueNames.hero_mana_max.ToString(), 1);
            // Reads the same config key as MaxMana, so mana starts full and mana over max mana
            // begins at 1.
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.Mana, ValueNames.hero_mana_max.ToString(), 1);

            // 回复资源条 (hero.hero_resource_regen )
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.ManaRegen, ValueNames.hero_mana_regen.ToString(), 1);

            // 在同阵营玩家体内资源回复额外加成
            // 在敌阵营玩家体内资源回复削減惩罚
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.ManaRegenFactionBonusScale, ValueNames.hero_faction_mana_regen_bonus_scale.ToString(), 1);
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.ManaRegenFactionPunishmentScale, ValueNames.hero_faction_mana_regen_punishment_scale.ToString(), 1);

            // 技力，目前技力只會是0&100


            // 禁止跨派系吃技力
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.MinPower, Fix.Zero);
            // 技力上限 (hero.hero_power_max)
            var power = abilitySystemComponent.HeroConfig.GetNamedValueByLevel(ValueNames.hero_power_max.ToString(), 1)
                + abilitySystemComponent.HeroConfig.GetNamedValueByLevel(ValueNames.hero_power_grow.ToString(), user.getPowerLv());
            // Max power follows the health pattern (level-1 base plus growth at the power level),
            // and the same growth value is also applied as ArmorTrickPowerCostBonus.
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.MaxPower, power);
            // 增加技力消耗
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.ArmorTrickPowerCostBonus, abilitySystemComponent.HeroConfig.GetNamedValueByLevel(ValueNames.hero_power_grow.ToString(), user.getPowerLv()));

            // 初始技力 (hero.hero_power_init)
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.Power, ValueNames.hero_power_init.ToString(), 1);

            // 技力回复 (hero.hero_power_regen)
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.PowerRegen, ValueNames.hero_power_regen.ToString(), 1);

            // 在同阵营角色身上回復的技力會多給 (技力回復數值的% (hero.hero_faction_power_regen_bonus_scale)
            // 在敌对阵营角色身上回復的技力會減少 (技力回復數值的% (hero.hero_faction_power_regen_punishment_scale)
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.PowerRegenFactionBonusScale, ValueNames.hero_faction_power_regen_bonus_scale.ToString(), 1);
            abilitySystemComponent.ApplyPropertyByConfigKey(
                PropertyKey.PowerRegenFactionPunishmentScale, ValueNames.hero_faction_power_regen_punishment_scale.ToString(), 1);

            // The attack bonus is the projectile damage growth at the user's attack level, with no
            // base term.
            int attackLv = user.getAttackLv();
            Fix attackFix = abilitySystemComponent.HeroConfig.GetNamedValueByLevel(ValueNames.hero_attack_projectile_damage_grow.ToString(), attackLv);
            abilitySystemComponent.ApplyPropertyByValue(PropertyKey.ArmorAttackBonus, attackFix);

            return role;
        }

        /// <summary>
        /// Shared counter for dummy users; it is pre-incremented, so the first id is 1.
        /// </summary>
        static int _DumpUserIDGenerator = 0;
        /// <summary>
        /// Uses fixed starting stats: life 100, power 0, and life, power and attack levels of 1.
        /// The position's x and y become the user's X and Z. isMyRobot stays false, so only IsMine
        /// decides the Self and GatherInput flags.
        /// </summary>
        public LogicRole CreateDummyUser(SyncLogic syncLogic, string name, bool isMine, bool isEnemy, PlayerDisplay display, Faction faction, Vector2 position, Vector2 forward)

        {
            MMO_User user = new MMO_User();

            user.setAvatar(1);
            user.setDisplay(display);
            user.setFaction(faction);
            user.setX(position.x);
            user.setZ(position.y);
            user.setFwdfacex(forward.x);
            user.setFwdfacez(forward.y);
            user.setLife(100);
            user.setPower(0);
            user.setLifeLv(1);
            user.setPowerLv(1);
            user.setAttackLv(1);
            user.setLifeframe(10);
            user.setScore(0);
            user.setParentid(0);
            user.IsMine = isMine;
            user.DisplayName = name;
            user.setId(++_DumpUserIDGenerator);
            LogicRole role = CreatePlayer(syncLogic, user);
            if (role != null)
            {
                if (isEnemy)
                {
                    // Ally or Enemy is tagged before SessionInited runs.
                    role.Session.AddFlag(PlayerSession.Flag.Enemy);
                }
                else
                {
                    role.Session.AddFlag(PlayerSession.Flag.Ally);
                }
            }
            role.SessionInited();
            return role;
        }

        public LogicRole CreateRobot(SyncLogic syncLogic, string name, bool isMine, bool isEnemy, PlayerDisplay display, Faction faction, Vector2 position, Vector2 forward)
        {
            LogicRole role = CreateDummyUser(syncLogic, name, isMine, isEnemy, display, faction, position, forward);
            // These flags are added after SessionInited, whereas CreatePlayer with isMyRobot adds
            // them before the session is registered.
            role.Session.AddFlag(PlayerSession.Flag.LocalRobot);
            role.Session.AddFlag(PlayerSession.Flag.GatherInput);
            return role;
        }
    }
}
