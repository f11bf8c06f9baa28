// Stand-in for the Unity engine's rendering types. Nothing is drawn: they keep the values they are given.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Material, renderer, particle and light types here only keep the values they are set to, and
    /// the calls that draw in Unity have empty bodies; a renderer gets copies of its materials only
    /// when it is cloned.
    /// </summary>
    public class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }
        public Material() { }
        public Color color { get; set; } = Color.white;

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        /// <summary>Makes the material current for GL drawing: there is none here.</summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = { new Material() };

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity gives a renderer its own copy of its materials the first time material or
        /// materials is read; this stub returns the stored materials themselves, so a change to one
        /// reaches anything else that holds it.
        /// </summary>
        public Material material
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length > 0) m_Materials[0] = value; else m_Materials = new[] { value }; }
        }
        public Material[] materials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        internal override void OnCloned() { m_Materials = m_Materials.Select(m => m != null ? new Material(m) : null).ToArray(); }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        /// <summary>Removes the trail drawn so far: none is kept here.</summary>
        public void Clear() { }
    }


    public sealed class MeshFilter : Component
    {
    }

    public class ParticleSystem : Component
    {
        Color m_StartColor = Color.white;

        public bool isPlaying { get; private set; }
        public MainModule main { get { return new MainModule(this); } }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        /// <summary>The main settings of the system; a copy still sets the system it came from.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient startColor
            {
                get { return new MinMaxGradient(m_System.m_StartColor); }
                set { m_System.m_StartColor = value.color; }
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }

    /// <summary>
    /// Unity's LightShadows also has Hard and Soft; this stub defines only None.
    /// </summary>
    public enum LightShadows { None = 0 }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public enum LightmapsMode { NonDirectional = 0, CombinedDirectional = 1 }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.CombinedDirectional;
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Merges the static meshes under root for drawing: nothing is drawn here.</summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }

    /// <summary>Immediate-mode drawing: nothing is drawn here.</summary>
    public static class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    /// <summary>Editor gizmos: the colour is kept, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
