/*
 * Extends the battle config with a map from ability trigger type to ability name, filled when
 * Register reaches its ability step. Subclasses supply attack, trick and sneak abilities through
 * optional hooks. Each non-null result is recorded under its trigger by its Name, and a null
 * leaves that trigger unmapped.
 */
using System.Collections.Generic;
using UnityEngine;
using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using static Assets.Target.App.Game.Battle.Actors.Component.AbilitySystemComponent;

namespace Assets.Target.App.Game.Battle.Configs.Defines
{
	public class BattleHeroConfig : BattleConfig
	{
		private Dictionary<AbilityTiggerType, string> mAbilityTriggerConfig = new Dictionary<AbilityTiggerType, string>();

		public BattleHeroConfig(string name) : base(name)
		{
		}

		public string RoleMoveSoundName
		{
			get;
			set;
		}

		/// <summary>
		/// TryGetValue leaves abilityName null on a miss, so an unmapped trigger, or any call
		/// before Register, yields null.
		/// </summary>
		public string GetAbilityNameByTrigger(AbilityTiggerType triggerType)
		{
			string abilityName;
			mAbilityTriggerConfig.TryGetValue(triggerType, out abilityName);
			return abilityName;
		}

		/// <summary>
		/// Sealed so subclasses cannot replace this sequence and must use the hooks. The hooks run
		/// in a fixed order: attack, trick, sneak, then additional abilities, which get no trigger
		/// entry.
		/// </summary>
		protected sealed override void onDefineAbilityConfigs()
		{
			base.onDefineAbilityConfigs();
			var atack = onDefineAttackAbility();
			if (atack != null)
			{
				mAbilityTriggerConfig[AbilityTiggerType.Attack] = atack.Name;
			}

			var trick = onDefineTrickAbility();
			if (trick != null)
			{
				mAbilityTriggerConfig[AbilityTiggerType.Trick] = trick.Name;
			}

			var seak = onDefineSeakAbility();
			if(seak != null)
			{
				mAbilityTriggerConfig[AbilityTiggerType.Sneak] = seak.Name;
			}

			onDefineAdditionalAbilities();
		}

		protected virtual AbilityCfg onDefineSeakAbility()
		{
			return null;
		}

		protected virtual AbilityCfg onDefineAttackAbility()
		{
			return null;
		}

		protected virtual AbilityCfg onDefineTrickAbility()
		{
			return null;
		}

		protected virtual void onDefineAdditionalAbilities()
		{
		}
	}
}
