/*
 * Applies the serialized skybox material to RenderSettings when Load is called, and does nothing
 * if none is assigned.
 */
using UnityEngine;
namespace Assets.Target.App.Game.Utils
{
    public class LoadSkyBox : MonoBehaviour
    {
        [SerializeField]
        private Material m_Skybox;
        public void Load()
        {
            if(m_Skybox != null)
                RenderSettings.skybox = m_Skybox; 
        }
    }

}
