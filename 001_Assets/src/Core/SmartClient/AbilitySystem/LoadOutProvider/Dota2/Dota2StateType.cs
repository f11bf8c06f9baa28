/*
 * A flag set of unit states with one bit per state, so any mix fits in one int and is tested with
 * bitwise AND. For example, STUNNED | ROOTED gives 0x44000000.
 */
using System;

namespace DALRITRO.AbilitySystem.Dota2
{
	[Flags]
	public enum Dota2StateType
	{
		/// <summary>
		/// Each value doubles the one before it, so the 32 states fill every bit of the int.
		/// </summary>
		ATTACK_IMMUNE              = 0x00000001,
		BLIND                      = 0x00000002,
		BLOCK_DISABLED             = 0x00000004,
		CANNOT_MISS                = 0x00000008,
		COMMAND_RESTRICTED         = 0x00000010,
		DISARMED                   = 0x00000020,
		DOMINATED                  = 0x00000040,
		EVADE_DISABLED             = 0x00000080,
		FLYING                     = 0x00000100,
		FROZEN                     = 0x00000200,
		HEXED                      = 0x00000400,
		INVISIBLE                  = 0x00000800,
		INVULNERABLE               = 0x00001000,
		LOW_ATTACK_PRIORITY        = 0x00002000,
		MAGIC_IMMUNE               = 0x00004000,
		MUTED                      = 0x00008000,
		NIGHTMARED                 = 0x00010000,
		NO_HEALTH_BAR              = 0x00020000,
		NO_TEAM_MOVE_TO            = 0x00040000,
		NO_TEAM_SELECT             = 0x00080000,
		NOT_ON_MINIMAP             = 0x00100000,
		NOT_ON_MINIMAP_FOR_ENEMIES = 0x00200000,
		NO_UNIT_COLLISION          = 0x00400000,
		OUT_OF_GAME                = 0x00800000,
		PASSIVES_DISABLED          = 0x01000000,
		PROVIDES_VISION            = 0x02000000,
		ROOTED                     = 0x04000000,
		SILENCED                   = 0x08000000,
		SOFT_DISARMED              = 0x10000000,
		SPECIALLY_DENIABLE         = 0x20000000,
		STUNNED                    = 0x40000000,
		/// <summary>
		/// 0x80000000 exceeds int.MaxValue, so the unchecked cast wraps it to int.MinValue and
		/// keeps the top bit usable in this int-backed enum.
		/// </summary>
		UNSELECTABLE               = unchecked( (int)0x80000000 )
	}
}
