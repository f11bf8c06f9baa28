/*
 * Plays sound configs on one GameObject, adding a new AudioSource for each Play call and tracking
 * the sources in lists keyed by config Name. Stop destroys the sources of one name or of all
 * names. Release does the same and then nulls the dictionary, after which Play and Stop can no
 * longer be used. The static MinDistanceFactor is refreshed each render frame by the player whose
 * session is flagged Self, and becomes the minimum distance of every source created afterwards.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Sync.Data;
using System.Collections.Generic;
using UnityEngine;

namespace selritor.sync.controllers.game
{
    public class AudioPlayer
    {
        ManifestType m_manifestType;
        GameObject m_gameObject;
        Dictionary<string, List<AudioSource>> m_playDict;
        RenderRole m_owner;

        public AudioPlayer(ManifestType manifestType, GameObject go, RenderRole owner)
        {
            m_manifestType = manifestType;
            m_gameObject = go;
            m_owner = owner;
            m_playDict = new Dictionary<string, List<AudioSource>>();
        }

        /// <summary>
        /// Static, so one value is shared by all players. Sources read it only when created, so
        /// ones already playing keep their old minimum distance.
        /// </summary>
        public static float MinDistanceFactor { get; private set; }

        public void Release()
        {
            if (m_playDict != null)
            {
                foreach (var pair in m_playDict)
                {
                    foreach (var a in pair.Value)
                    {
                        if (a != null)
                            Object.Destroy(a);
                    }
                    pair.Value.Clear();
                }
                m_playDict.Clear();
                m_playDict = null;
            }
        }

        public void Play(Assets.Plugins.MobaEditor.Scripts.Config.AudioConfig config)
        {
            if (config == null)
                return;
            AudioSource source = m_gameObject.AddComponent<AudioSource>();

            source.clip = AudioClipCache.Instance.Load(m_manifestType, config.AssetBundleName);
            source.loop = config.Loop;
            source.spatialBlend = config.SpatialBlend;
            source.volume = config.Volume;
            source.minDistance = MinDistanceFactor;
            source.maxDistance = 100;
            source.Play();


            // Before the new source is added, the list is pruned. Finished non-looping sources are
            // destroyed and removed, and entries that already compare equal to null, meaning
            // destroyed Unity objects, are dropped. Looping sources stay until stopped.
            if (!m_playDict.ContainsKey(config.Name))
                m_playDict[config.Name] = new List<AudioSource>();
            m_playDict[config.Name].RemoveAll(a =>
            {
                if (a != null && !a.loop && !a.isPlaying)
                {
                    Object.Destroy(a);
                    return true;
                }
                return a == null;
            });
            m_playDict[config.Name].Add(source);
        }

        public void Stop(string configName)
        {
            if (string.IsNullOrEmpty(configName))
                return;
            if (m_playDict.ContainsKey(configName))
            {
                var list = m_playDict[configName];
                foreach (var a in list)
                {
                    if (a != null)
                        Object.Destroy(a);
                }
                list.Clear();
            }
            m_playDict.Remove(configName);
        }

        public void Stop()
        {
            foreach (var pair in m_playDict)
            {
                foreach (var a in pair.Value)
                {
                    if (a != null)
                        Object.Destroy(a);
                }
                pair.Value.Clear();
            }
            m_playDict.Clear();
        }

        /// <summary>
        /// Only an owner whose session has the Self flag updates the distance, measured from its
        /// position to the main camera; a null owner, as BgmPlayer passes, changes nothing.
        /// </summary>
        public void OnTickRenderFrame(float deltaTime)
        {
            if (m_owner!=null)
            {
                if(m_owner.LogicBinding.Session.HasFlag(PlayerSession.Flag.Self))
                {
                    MinDistanceFactor =
                  Vector3.Distance(m_owner.Position, Camera.main.transform.position);
                }
            }
        }
    }
}
