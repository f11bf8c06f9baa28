/*
 * Base class for a named battle configuration. It keeps its own register of named level-based
 * values and runs subclass hooks that define those values and the ability configs built through
 * the shared AbilityConfigStorage. Preload defines the named values. Register then defines
 * property modifiers and state modifiers before abilities, and does so once per instance.
 * Named-value lookups try the local register first, then the storage's shared named values, and
 * fall back to NamedValueCfg.Empty.
 */
using UnityEngine;
using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;

namespace Assets.Target.App.Game.Battle.Configs
{
	public class BattleConfig : NamedCfg
	{
		/// <summary>
		/// DURATION_INIFANITE is 9999 in float form. The int cast drops nothing because 9999f is
		/// whole, so FIX_DURATION_INIFANITE is the same 9999 as a Fix built from the ratio 9999/1.
		/// </summary>
		public static readonly float DURATION_INIFANITE = 9999f;
		public static readonly Fix FIX_DURATION_INIFANITE = Fix.Ratio((int)DURATION_INIFANITE, 1);

		private NameBasedRegister<NamedValueCfg> mLocalNamedValues = new NameBasedRegister<NamedValueCfg>();

		public BattleConfig(string name) : base(name)
		{
		}

		public NameBasedRegister<NamedValueCfg> LocalNamedValues
		{
			get { return mLocalNamedValues; }
		}

		public bool Registered
		{
			get;
			private set;
		}

		public Fix GetNamedValueByLevel(string name, int level = 1)
		{
			NamedValueCfg cfg = GetNamedValueCfg(name);
			return cfg.Content.GetByLevel(level);
		}

		/// <summary>
		/// A miss in the local register logs a warning even when the shared storage then supplies
		/// the value. NamedValueCfg.Empty with an error is returned only when both miss, so
		/// GetNamedValueByLevel and GetNamedValues can read Content without a null check.
		/// </summary>
		public NamedValueCfg GetNamedValueCfg(string name)
		{
			NamedValueCfg nameCfg = LocalNamedValues.FindByName(name);

			if (nameCfg == null)
			{
				nameCfg = AbilityConfigStorage.Instance.NamedValues.FindByName(name);
				SCLogger.LogWarning("BattleHeroConfig:cannot find local named value[{0}]",name);
			}
			
			if (nameCfg == null)
			{
				SCLogger.LogError("BattleHeroConfig:cannot find named value[{0}]",name);
				return NamedValueCfg.Empty;
			}

			return nameCfg;
		}

		public LevelBasedFix GetNamedValues(string name)
		{
			NamedValueCfg cfg = GetNamedValueCfg(name);
			return cfg.Content;
		}

		/// <summary>
		/// An existing local entry is reused and its values overwritten, so calling twice with one
		/// name keeps a single entry holding the latest values. The shared storage is never
		/// touched.
		/// </summary>
		public NamedValueCfg CreateNamedValue(string name, params float[] values)
		{
			NamedValueCfg cfg = LocalNamedValues.FindByName(name);
			if (cfg == null)
			{
				cfg = new NamedValueCfg(name);
				LocalNamedValues.Register(cfg);
			}
			cfg.Content.Set(values);
			return cfg;
		}


		public AbilityCfg CreateAbilityConfigByName(string name)
		{
			var cfg = AbilityConfigStorage.Instance.CreateAbilityConfigByName(name);
			return cfg;
		}

		public PropertyModifierCfg CreatePropertyModifierConfigByName(string name)
		{
			var cfg = AbilityConfigStorage.Instance.CreatePropertyModifierConfigByName(name);
			return cfg;
		}

		public StateModifierCfg CreateStateModifierConfigByName(string name)
		{
			var cfg = AbilityConfigStorage.Instance.CreateStateModifierConfigByName(name);
			return cfg;
		}

		public void Preload()
		{
			onDefineNamedValues();
		}

		/// <summary>
		/// The Registered flag makes repeated calls no-ops. It is set only after every hook
		/// returns, so a hook that throws leaves it false and a later call runs all hooks again.
		/// </summary>
		public void Register()
		{
			if (Registered)
			{
				return;
			}

			//modifier is pre required
			onDefinePropertyModifierConfigs();
			onDefineStateModifierConfigs();

			onDefineAbilityConfigs();

			Registered = true;
		}

		protected virtual void onDefineNamedValues()
		{
		}


		protected virtual void onDefinePropertyModifierConfigs()
		{
		}

		protected virtual void onDefineStateModifierConfigs()
		{
		}

		protected virtual void onDefineAbilityConfigs()
		{
		}
	}
}
