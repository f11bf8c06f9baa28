// Stand-in for UnityEngine.WWW's asset bundle: the downloaded content read as a bundle file (the format is
// in the README, "Bundle files"); null while not done, on error, or when the content is no bundle.
namespace UnityEngine
{
    public partial class WWW
    {
        AssetBundle m_AssetBundle;

        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle == null && text.Length > 0) m_AssetBundle = AssetBundle.LoadFromText(text, url);
                return m_AssetBundle;
            }
        }
    }
}
