/*
 * Rebuilds AudioDict after each Unity deserialization from five parallel lists, with one
 * AudioConfig per index keyed by AudioKeyList. Every other list must be at least as long as the
 * key list or indexing throws, and a repeated key keeps the last entry. OnBeforeSerialize is
 * empty, so changes made to AudioDict are not written back to the lists.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Assets.Plugins.MobaEditor.Scripts.Config
{
	public class BgmConfig : MonoBehaviour, ISerializationCallbackReceiver
	{
		public List<string> AudioKeyList = new List<string>();
		public List<string> AudioAssetBundleNameList = new List<string>();
		public List<bool> AudioLoopList = new List<bool>();
		public List<float> AudioSpatialBlendList = new List<float>();
		public List<float> AudioVolumeList = new List<float>();
		public Dictionary<string, AudioConfig> AudioDict = new Dictionary<string, AudioConfig>();
		public void OnBeforeSerialize()
		{
		}
		public void OnAfterDeserialize()
		{
			AudioDict.Clear();
			for(int i = 0; i < AudioKeyList.Count; ++i)
			{
				AudioConfig audio = new AudioConfig();
				audio.Name = AudioKeyList[i];
				audio.AssetBundleName = AudioAssetBundleNameList[i];
				audio.Loop = AudioLoopList[i];
				audio.SpatialBlend = AudioSpatialBlendList[i];
				audio.Volume = AudioVolumeList[i];
				AudioDict[AudioKeyList[i]] = audio;
			}
		}
	}
}
