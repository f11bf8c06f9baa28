/*
 * Rebuilds lookup dictionaries of model, audio and effect settings from parallel lists after Unity
 * deserializes the component, because Unity serializes the lists but not Dictionary fields. Each
 * category has a key list plus one list per setting, and entry i of every list in a category
 * describes the same item. OnAfterDeserialize runs the three copy methods. Each one clears its
 * dictionary, builds one config object per key and trims the spare capacity of its lists. Nothing
 * flows back from the dictionaries into the lists, so the lists remain the stored form.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Assets.Plugins.MobaEditor.Scripts.Config
{
	public class HeroConfig : MonoBehaviour, ISerializationCallbackReceiver
	{
		public string Describe = string.Empty;
		public Vector3 Scale = Vector3.one;
		/// <summary>
		/// Key list for models. BoneAssetBundleNameList, SkinAssetBundleNameList and
		/// WeaponAssetBundleNameList are read at the same index, so each must be at least as long
		/// as this list.
		/// </summary>
		public List<string> ModelKeyList = new List<string>();
		public List<string> BoneAssetBundleNameList = new List<string>();
		public List<string> SkinAssetBundleNameList = new List<string>();
		public List<string> WeaponAssetBundleNameList = new List<string>();
		public Dictionary<string, ModelConfig> ModelDict = new Dictionary<string, ModelConfig>();
		/// <summary>
		/// Audio entries follow the same parallel-list rule: the four audio setting lists are read
		/// at each position in AudioKeyList.
		/// </summary>
		public List<string> AudioKeyList = new List<string>();
		public List<string> AudioAssetBundleNameList = new List<string>();
		public List<bool> AudioLoopList = new List<bool>();
		public List<float> AudioSpatialBlendList = new List<float>();
		public List<float> AudioVolumeList = new List<float>();
		public Dictionary<string, AudioConfig> AudioDict = new Dictionary<string, AudioConfig>();
		/// <summary>
		/// Effect entries use eight setting lists, all read at each position in EffectKeyList.
		/// </summary>
		public List<string> EffectKeyList = new List<string>();
		public List<string> EffectAssetBundleNameList = new List<string>();
		public List<EffectBindType> EffectBindTypeList = new List<EffectBindType>();
		public List<string> EffectBindTargetList = new List<string>();
		public List<Vector3> EffectPositionOffsetList = new List<Vector3>();
		public List<Vector3> EffectRotateOffsetList = new List<Vector3>();
		public List<EffectPlayMode> EffectPlayModeList = new List<EffectPlayMode>();
		public List<float> EffectDurationList = new List<float>();
		public List<bool> EffectInvertColorList = new List<bool>();
		public Dictionary<string, EffectConfig> EffectDict = new Dictionary<string, EffectConfig>();
		/// <summary>
		/// Left empty, so changes made to the dictionaries at runtime are not written back into the
		/// serialized lists.
		/// </summary>
		public void OnBeforeSerialize()
		{
		}
		public void OnAfterDeserialize()
		{
			CopyToModelDict();
			CopyToAudioDict();
			CopyToEffectDict();
		}
		private void CopyToModelDict()
		{
			// Clearing first means a repeated deserialization does not keep entries whose keys
			// have been removed from the list.
			ModelDict.Clear();
			for(int i = 0; i < ModelKeyList.Count; ++i)
			{
				ModelConfig model = new ModelConfig();
				model.Name = ModelKeyList[i];
				model.BoneAssetBundleName = BoneAssetBundleNameList[i];
				model.SkinAssetBundleName = SkinAssetBundleNameList[i];
				model.WeaponAssetBundleName = WeaponAssetBundleNameList[i];
				// If a key appears twice, the settings from its last occurrence win, because the
				// indexer overwrites instead of throwing.
				ModelDict[ModelKeyList[i]] = model;
			}
			// TrimExcess only releases spare capacity; the counts and contents stay the same.
			ModelKeyList.TrimExcess();
			BoneAssetBundleNameList.TrimExcess();
			SkinAssetBundleNameList.TrimExcess();
			WeaponAssetBundleNameList.TrimExcess();
		}
		private void CopyToAudioDict()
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
			AudioKeyList.TrimExcess();
			AudioAssetBundleNameList.TrimExcess();
			AudioLoopList.TrimExcess();
			AudioSpatialBlendList.TrimExcess();
			AudioVolumeList.TrimExcess();
		}
		private void CopyToEffectDict()
		{
			EffectDict.Clear();
			for(int i = 0; i < EffectKeyList.Count; ++i)
			{
				EffectConfig effect = new EffectConfig();
				effect.Name = EffectKeyList[i];
				effect.AssetBundleName = EffectAssetBundleNameList[i];
				effect.BindType = EffectBindTypeList[i];
				effect.BindTarget = EffectBindTargetList[i];
				effect.PositionOffset = EffectPositionOffsetList[i];
				effect.RotateOffset = EffectRotateOffsetList[i];
				effect.PlayMode = EffectPlayModeList[i];
				effect.Duration = EffectDurationList[i];
				effect.InvertColor = EffectInvertColorList[i];
				EffectDict[EffectKeyList[i]] = effect;
			}
			EffectKeyList.TrimExcess();
			EffectAssetBundleNameList.TrimExcess();
			EffectBindTypeList.TrimExcess();
			EffectBindTargetList.TrimExcess();
			EffectPositionOffsetList.TrimExcess();
			EffectRotateOffsetList.TrimExcess();
			EffectPlayModeList.TrimExcess();
			EffectDurationList.TrimExcess();
			EffectInvertColorList.TrimExcess();
		}
	}

	public class ModelConfig
	{
		public string Name;
		public string BoneAssetBundleName;
		public string SkinAssetBundleName;
		public string WeaponAssetBundleName;
	}
}
