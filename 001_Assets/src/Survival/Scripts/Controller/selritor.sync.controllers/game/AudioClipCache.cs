/*
 * Keeps one instantiated copy of each AudioClip per bundle path. Load returns the cached copy, or
 * loads the asset, instantiates it and stores the copy. Release destroys every copy and empties
 * the cache, so later loads start afresh.
 */
using DALRITRO.Basic.BundleResource;
using DALRITRO.UnityExtention;
using System.Collections.Generic;
using UnityEngine;
namespace selritor.sync.controllers.game
{
    public class AudioClipCache
    {
        private static AudioClipCache m_instance;

        public static AudioClipCache Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new AudioClipCache();
                }
                return m_instance;
            }
        }

        private Dictionary<string, AudioClip> m_CacheDict = new Dictionary<string, AudioClip>();

        public AudioClip Load(ManifestType manifestType, string bundlePath)
        {
            AudioClip clip = null;
            // The key is the bundle path alone, so the same path under another manifest type
            // returns the first copy.
            if (m_CacheDict.TryGetValue(bundlePath, out clip))
            {
                return clip;
            }

            string assetName = bundlePath.GetAssetNameFromBundleName();
            AudioClip originalClip = AssetLoader.LoadAsset<AudioClip>(manifestType, bundlePath, assetName);
            clip = Object.Instantiate(originalClip);

            m_CacheDict.Add(bundlePath, clip);
            return clip;
        }

        public void Release()
        {
            foreach (var item in m_CacheDict)
            {
                if (item.Value != null)
                {
                    Object.Destroy(item.Value);
                }
            }

            m_CacheDict.Clear();
        }
    }
}
