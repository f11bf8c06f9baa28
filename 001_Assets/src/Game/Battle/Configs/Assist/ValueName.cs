/*
 * Names of tunable hero values, grouped as base stats, faction-area bonuses and penalties, the
 * normal attack, and the small skill with its own attack and piercing projectile. Members take
 * numbers in declaration order starting at zero, so inserting or reordering any member shifts
 * every later number.
 */
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.Base;
using DALRITRO.Basic;

namespace Assets.Target.App.Game.Battle.Configs.Defines
{
	public enum ValueNames
	{
		/// <summary>
		/// hero_move_speed is 0 and each later member is one higher; for example, hero_mana_regen
		/// is 4.
		/// </summary>
		hero_move_speed,//移动速度
		hero_hp_regen,
		hero_hp_max,
		hero_hp_grow,

		hero_mana_regen,
		hero_mana_max,

		hero_power_init,// 获得初始头巾的数量,暂时可以不用
		hero_power_regen,//每秒获得新的头巾数量
		hero_power_max,//头巾最大数量
		hero_power_grow,// 头巾成长

		hero_sneak_speed_bonus_scale,// 遁地加速的比例

		hero_faction_speed_bonus_scale,// 在自己颜色做移动的速度加成比例
		hero_faction_speed_punishment_scale,// 进入己方或无色区域的速度惩罚比例
		hero_faction_mana_regen_bonus_scale,// 在自己颜色做移动的魔法回复速度加成比例
		hero_faction_mana_regen_punishment_scale,// 进入己方或无色区域的魔法回复速度惩罚比例
		hero_faction_hp_regen_bonus_scale,// 在自己颜色做移动的hp回复速度加成比例
		hero_faction_hp_regen_punishment_scale,// 进入己方或无色区域的hp回复速度惩罚比例

		hero_faction_power_regen_bonus_scale,// 在自己颜色做移动的头巾回复速度加成比例
		hero_faction_power_regen_punishment_scale,// 进入己方或无色区域的头巾回复速度惩罚比例

		hero_power_regen_tile_factor_scale,// 画格子获得头巾的系数


		/// 攻击
		hero_attack_cooldown,
		hero_attack_spell_time,

		hero_attack_mana_cost,
		hero_attack_projectile_speed,//飞行速度
		hero_attack_projectile_range,//最大飞行范围
		hero_attack_projectile_collier_radius,//碰撞检查
		hero_attack_projectile_think_interval,//确定检测步长
		hero_attack_projectile_paint_level,//拷多大片的格子
		hero_attack_speed_drop,
		hero_attack_projectile_damage,//飞行攻击伤害
		hero_attack_projectile_damage_grow,//飞行攻击伤害成长

		hero_power_regen_by_attack_hurt,
		hero_attack_power_regen_by_kill,

		hero_power_regen_by_trick_hurt,
		/// <summary>
		/// 小技能
		/// </summary>
		hero_trick_cooldown,
		hero_trick_channel_time,
		hero_trick_spell_time,
		hero_trick_power_cost,

		/// <summary>
		/// This group mirrors the attack group but spells spelltime and manacost without
		/// underscores and has no damage_grow entry, so any use by name must match these exact
		/// spellings.
		/// </summary>
		hero_trick_attack_cooldown,
		hero_trick_attack_spelltime,
		hero_trick_attack_manacost,
		hero_trick_attack_projectile_speed,//飞行速度
		hero_trick_attack_projectile_range,//最大飞行范围
		hero_trick_attack_projectile_collier_radius,//碰撞检查
		hero_trick_attack_projectile_think_interval,//确定检测步长
		hero_trick_attack_projectile_paint_level,//拷多大片的格子
		hero_trick_attack_speed_drop,
		hero_trick_attack_projectile_damage,//飞行攻击伤害

		/// <summary>
		/// Unlike the other projectile groups, the piercing projectile has both paint_level and
		/// paint_size.
		/// </summary>
		hero_trick_projectile_speed,//小技能穿透弹的飞行速度
		hero_trick_projectile_range,//小技能穿透弹的最大飞行范围
		hero_trick_projectile_collier_radius,//小技能穿透弹的碰撞检查
		hero_trick_projectile_paint_level,//小技能穿透弹的拷多大片的格子
		hero_trick_projectile_paint_size,//小技能穿透弹的拷多大片的格子
		hero_trick_speed_drop,
		hero_trick_projectile_damage,//小技能穿透弹的飞行攻击伤害
	}
}
