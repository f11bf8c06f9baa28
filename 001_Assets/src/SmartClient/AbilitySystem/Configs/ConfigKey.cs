/*
 * Three-way state modifier setting: take no action, enable, or disable.
 */
using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.Basic;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Configs
{
	public enum StateModifierOperation
	{
		NoAction,
		Enabled,
		Disabled,

	}
}
