/*
 * Data-only description of one effect, with two enums choosing how it binds and what happens when
 * an effect of the same name is already playing.
 */
using UnityEngine;
namespace Assets.Plugins.MobaEditor.Scripts.Config
{
	public enum EffectBindType
	{
		//跟随骨骼
		Bone,
	}

	public enum EffectPlayMode
	{
		//先停掉同名的特效再播放
		Replace,
		//同名的特效在播放时不再播放
		Ignore,
	}

	public class EffectConfig
	{
		public string Name;
		public string AssetBundleName;
		public EffectBindType BindType;
		public string BindTarget;
		public Vector3 PositionOffset;
		public Vector3 RotateOffset;
		public EffectPlayMode PlayMode;
		public float Duration;
		public bool InvertColor;
	}
}
