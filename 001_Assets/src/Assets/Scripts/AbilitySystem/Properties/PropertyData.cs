/*
 * Keys naming each numeric property a unit can hold: health, mana, power, move speed, score, last
 * hurt time and armor bonuses.
 */
namespace DALRITRO.AbilitySystem.Properties {
    public enum PropertyKey {
        /// <summary>
        /// Health, Mana and Power each list the value, its Min and Max bounds, a regen rate and
        /// faction regen scales.
        /// </summary>
        Health,
        MinHealth,
        MaxHealth,
        HealthRegen,
        HealthRegenFaction,
        HealthRegenFactionBonusScale,
        HealthRegenFactionPunishmentScale,

        Mana,
        MinMana,
        MaxMana,
        LowManaThreshold,
        ManaRegen,
        ManaRegenFaction,
        ManaRegenFactionBonusScale,
        ManaRegenFactionPunishmentScale,
        Power,
        MinPower,
        MaxPower,
        PowerRegen,
        PowerRegenFaction,
        PowerRegenFactionBonusScale,
        PowerRegenFactionPunishmentScale,
        /// <summary>
        /// Power also has extra regen sources: painting tiles, hurting with attacks or tricks, and
        /// killing units.
        /// </summary>
        PowerRegenPaintTile,
        PowerRegenAttackMakeHurt,
        PowerRegenTrickMakeHurt,
        PowerRegenKillUnit,

        MoveSpeed,
        MinMoveSpeed,
        MaxMoveSpeed,
        MoveSpeedFactionScale, // 投降ing的速度
        MoveSpeedFactionBonusScale, // 胜利阵营的速度
        MoveSpeedFactionPunishmentScale, // 失败阵营的速度
        MoveSpeedAttackDropScale, // 攻击后的速度变化
        Score,
        MinScore,

        LastHurtTime,

        // 护甲
        ArmorAttackBonus, // 降低弱化攻击效果/破甲 增强强化攻击效果
        ArmorTrickPowerCostBonus, // 技能大招增减耗(+-)
    }

}
