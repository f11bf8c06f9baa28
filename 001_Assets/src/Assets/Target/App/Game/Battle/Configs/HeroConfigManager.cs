/*
 * Loads hero configs from hero bundles by lowercase name and caches them, and maps numeric hero
 * ids to names through a lazily created single instance.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Plugins.MobaEditor.Scripts.Config;
using DALRITRO.Basic.BundleResource;

namespace Assets.Target.App.Game.Battle.Configs
{
	public class HeroConfigManager
	{
		private static HeroConfigManager m_instance;

		private Dictionary<string, HeroConfig> m_configDict;

        private Dictionary<int, string> m_heroNameDict;


		private HeroConfigManager()
		{
			m_configDict = new Dictionary<string, HeroConfig>();
            m_heroNameDict = new Dictionary<int, string>();

            InitHeroNameDict();
        }


		public static HeroConfigManager Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = new HeroConfigManager();
				}

				return m_instance;
			}
		}

		/// <summary>
		/// Lowercases the name so any casing shares one cache entry. On a miss it loads the
		/// HeroConfig prefab at heroname/prefab/config, reads the component and destroys the agent.
		/// It caches only non-null results, so a failed load is tried again on the next call.
		/// </summary>
		public HeroConfig GetConfigByName(string heroName)
		{
			HeroConfig config = null;
			heroName = heroName.ToLower();
			if (m_configDict.TryGetValue(heroName, out config) && config != null)
			{
				return config;
			}

			string path = string.Format("{0}/prefab/config", heroName);
			Agent HeroConfigAgent = Agent.Create<Agent>(ManifestType.hero, path, "HeroConfig", Agent.roles.gameObject, true);
			config = HeroConfigAgent.gameObject.GetComponent<HeroConfig>();

			HeroConfigAgent.Destroy ();


			if (config != null)
			{
				m_configDict[heroName] = config;
			}
			return config;
		}

		public HeroConfig GetCommonConfig()
		{
			return GetConfigByName("herocommon");
		}


        private void InitHeroNameDict()
        {
            m_heroNameDict[0] = "herocommon";
            m_heroNameDict[1] = "jack";
            m_heroNameDict[2] = "harley";
        }

        /// <summary>
        /// An unknown id returns null rather than string.Empty, because TryGetValue resets its out
        /// argument on failure.
        /// </summary>
        public string GetHeroNameById(int id)
        {
            string name = string.Empty;
            if(m_heroNameDict.TryGetValue(id, out name))
            {
                
            }
            return name;
        }
	}
}
