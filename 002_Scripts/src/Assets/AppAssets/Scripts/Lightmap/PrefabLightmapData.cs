/*
 * Restores baked lightmaps for a prefab instance. Load replaces the scene's global lightmap array
 * with the stored textures, copies each stored lightmap index and scale-offset onto the child
 * renderers, then static-batches the object. It returns an empty string on success or when already
 * loaded, and a warning message otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace PrefabLightmap
{
	public class PrefabLightmapData : MonoBehaviour
	{
	    [SerializeField]
		private Texture2D[] m_lightmapColorArray;
		[SerializeField]
		private RendererInfo[] m_rendererInfoArray;
		[System.Serializable]
		private struct RendererInfo
		{
			public Renderer renderer;
			public int lightmapIndex;
			public Vector4 lightmapOffsetScale;
		}
	    private bool mLightmapLoaded;
		public string Load()
		{
            if(mLightmapLoaded)
            {
                Debug.Log("LoadingLightMap:ignore when already static batched");
                return string.Empty;
            }
            Debug.Log("LoadingLightMap: begin");
            if(m_lightmapColorArray == null
            || m_lightmapColorArray.Length == 0)
			{
				string error = string.Format("绑定对象<color=red>{0}</color>的光照贴图失败",gameObject.name);
				Debug.LogWarning(error);
				return error;
			}

            UnityEngine.LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
			// Each stored texture lands at the same position, so the lightmapIndex values applied
			// below refer to this array.
			UnityEngine.LightmapData[] combinedLightmaps = new UnityEngine.LightmapData[m_lightmapColorArray.Length];
			for(int i = 0; i < m_lightmapColorArray.Length; i++)
			{
				combinedLightmaps[i] = new UnityEngine.LightmapData();
				combinedLightmaps[i].lightmapColor = m_lightmapColorArray[i];
			}
			LightmapSettings.lightmaps = combinedLightmaps;
			if(m_rendererInfoArray == null
			|| m_rendererInfoArray.Length == 0)
			{
				string error = string.Format("对象<color=red>{0}</color>的光照信息为空",gameObject.name);
				Debug.LogWarning(error);
				return error;
			}
			// Renderers are matched to m_rendererInfoArray by their position in this list,
			// inactive ones included. The stored order must therefore match the hierarchy, and the
			// array needs at least as many entries as there are renderers.
			Renderer [] renders = GetComponentsInChildren<Renderer> (true);
			for (int j = 0; j < renders.Length; j++) 
			{
				renders[j].lightmapIndex = m_rendererInfoArray[j].lightmapIndex;
                renders[j].lightmapScaleOffset = m_rendererInfoArray[j].lightmapOffsetScale;
			}
            // mLightmapLoaded becomes true only after batching, so the error returns above leave
            // Load free to run again.
            UnityEngine.StaticBatchingUtility.Combine(gameObject);
            mLightmapLoaded = true;
            Debug.Log("LoadingLightMap: end");
			return string.Empty;
		}
	}
}
