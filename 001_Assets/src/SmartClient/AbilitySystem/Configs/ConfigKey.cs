using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Damages;
using DALRITRO.Basic;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.EventSystem;

namespace DALRITRO.AbilitySystem.Configs
{
	public enum StateModifierOperation
	{
		NoAction,
		Enabled,
		Disabled,

	}
}
