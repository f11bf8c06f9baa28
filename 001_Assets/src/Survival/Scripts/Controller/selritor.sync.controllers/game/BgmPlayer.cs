/*
 * Lazily created singleton that plays background music by name. Its constructor makes a GameObject
 * that survives scene loads and wraps it in an AudioPlayer with no owner. It also reads a
 * BgmConfig component from a prefab instantiated through Agent, and destroys that Agent
 * afterwards. Play looks the name up in the config's AudioDict, while the Stop methods and Release
 * forward to the AudioPlayer.
 */
using Assets.Plugins.MobaEditor.Scripts.Config;
using DALRITRO.Basic.BundleResource;
using UnityEngine;

namespace selritor.sync.controllers.game
{
    public class BgmPlayer
    {
        private static BgmPlayer m_instance;

        public static BgmPlayer Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new BgmPlayer();
                }
                return m_instance;
            }
        }

        GameObject m_EmptyGo;
        AudioPlayer m_AudioPlayer;
        BgmConfig m_BgmConfig;

        /// <summary>
        /// Keys looked up in the BgmConfig's AudioDict; a name not found there makes Play do
        /// nothing.
        /// </summary>
        public const string MAIN_BGM = "main_bgm";
        public const string BATTLE_BGM = "battle_bgm";
        public const string WINNER_BGM = "winner_bgm";
        public const string LOSER_BGM = "loser_bgm";

        public BgmPlayer()
        {
            m_EmptyGo = new GameObject("BgmPlayer");
            m_EmptyGo.transform.SetParent(Agent.windows.transform, false);
            m_EmptyGo.transform.localScale = Vector3.one;
            m_EmptyGo.transform.localPosition = Vector3.zero;
            Object.DontDestroyOnLoad(m_EmptyGo);
            m_AudioPlayer = new AudioPlayer(ManifestType.scene, m_EmptyGo, null);

            if (m_BgmConfig == null)
            {
                string configAssetName = "scenecommon/prefab/bgmconfig";
                var agent = Agent.Create<Agent>(ManifestType.scene, configAssetName, "BgmConfig", Agent.scenes.gameObject);
                m_BgmConfig = agent.gameObject.GetComponent<BgmConfig>();
                agent.Destroy();

            }
        }

        /// <summary>
        /// m_instance is not cleared, so Instance keeps returning this object; Play and Stop must
        /// not be called after Release.
        /// </summary>
        public void Release()
        {
            if (m_AudioPlayer != null)
            {
                m_AudioPlayer.Release();
                m_AudioPlayer = null;
            }
            if (m_EmptyGo != null)
            {
                Object.Destroy(m_EmptyGo);
                m_EmptyGo = null;
            }
        }

        public void Play(string bgmName)
        {
            AudioConfig config;
            if (m_BgmConfig.AudioDict.TryGetValue(bgmName, out config))
            {
                m_AudioPlayer.Play(config);
            }
        }

        public void Stop(string bgmName)
        {
            // AudioPlayer keys sources by the config's Name, so this stops only sources whose Name
            // equals bgmName.
            m_AudioPlayer.Stop(bgmName);
        }

        public void Stop()
        {
            m_AudioPlayer.Stop();
        }
    }
}
