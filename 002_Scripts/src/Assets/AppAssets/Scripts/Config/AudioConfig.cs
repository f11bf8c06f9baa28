/*
 * Settings for one audio clip; BgmConfig builds one per key from its parallel lists.
 */
namespace Assets.Plugins.MobaEditor.Scripts.Config
{
	public class AudioConfig
	{
		public string Name;
		public string AssetBundleName;
		public bool Loop;
		public float SpatialBlend;
		public float Volume;
	}
}
