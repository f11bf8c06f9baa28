/*
 * Keeps one lazily created registry of hero battle configs, filled on first access with a default
 * entry named "_common" plus the Harley and Jack configs. Callers run Preload so each config
 * defines its named values, then Load so each registers its modifier and ability configs. Lookups
 * go by name or by player display.
 */
using UnityEngine;
using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using Assets.Target.App.Game.Battle.Configs.Defines;
using Assets.Target.App.Game.Battle.Configs.Defines.Heros;

namespace Assets.Target.App.Game.Battle.Configs
{
	class BattleConfigLoader
	{
		static BattleConfigLoader sInstance;
		public static BattleConfigLoader Instance
		{
			get
			{
				// Construction and init happen together on the first Instance read, so the
				// registry is never seen empty through Instance.
				if (sInstance == null)
				{
					sInstance = new BattleConfigLoader();
					sInstance.init();
				}

				return sInstance;
			}
		}

		private NameBasedRegister<BattleHeroConfig> mHeroConfigs
			= new NameBasedRegister<BattleHeroConfig>();

		public BattleConfigLoader()
		{
		}

		private void init()
		{
			mHeroConfigs.Register(new BattleHeroConfigDefault("_common"));
			mHeroConfigs.Register(new BattleHeroConfig_Harley());
			mHeroConfigs.Register(new BattleHeroConfig_Jack());
		}

		public BattleHeroConfig GetHeroConfigByName(string heroName)
		{
			return mHeroConfigs.FindByName(heroName);
		}
			
		/// <summary>
		/// Man maps to "jack" and Woman to "harley". Any other display returns null without a
		/// lookup.
		/// </summary>
		public BattleHeroConfig GetHeroConfigByDisplay(com.selritor.moba.entitys.PlayerDisplay display)
		{
			switch(display)
			{
				case com.selritor.moba.entitys.PlayerDisplay.Man:
					return GetHeroConfigByName ("jack");
				case com.selritor.moba.entitys.PlayerDisplay.Woman:
					return GetHeroConfigByName ("harley");
				default:
					return null;
			}
		}

		public void Preload()
		{
			foreach(var cfg in mHeroConfigs.Values)
			{
				cfg.Preload();
			}
		}

		/// <summary>
		/// Each config's Register guards itself, so calling Load again does not define anything
		/// twice.
		/// </summary>
		public void Load()
		{
			foreach(var cfg in mHeroConfigs.Values)
			{
				cfg.Register();
			}
		}
	}
}
