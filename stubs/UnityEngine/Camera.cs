// Stand-in for the Unity engine's Camera. Nothing is rendered; the camera keeps its settings, and the
// projection between world and screen (perspective or orthographic, over the whole screen) is computed for
// real. Camera.main is the first enabled camera of an active object tagged "MainCamera".
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        public Camera() { s_Cameras.Add(this); }

        public static Camera main
        {
            get
            {
                foreach (Camera c in s_Cameras)
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Screen pixels from the lower left corner; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(v.z);
            float nx = v.x / (halfHeight * Aspect);
            float ny = v.y / halfHeight;
            return new Vector3((nx + 1f) * 0.5f * (float)Screen.width, (ny + 1f) * 0.5f * (float)Screen.height, v.z);
        }

        /// <summary>The world point at screen position (x, y), z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float nx = position.x / (float)Screen.width * 2f - 1f;
            float ny = position.y / (float)Screen.height * 2f - 1f;
            Vector3 v = new Vector3(nx * halfHeight * Aspect, ny * halfHeight, position.z);
            return transform.position + transform.rotation * v;
        }

        static float Aspect { get { return (float)Screen.width / Screen.height; } }

        // half the height of the view at distance z in front of the camera
        float HalfHeightAt(float z)
        {
            return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        internal override void OnCloned() { s_Cameras.Add(this); }

        internal override void DestroyNow()
        {
            s_Cameras.Remove(this);
            base.DestroyNow();
        }
    }
}
