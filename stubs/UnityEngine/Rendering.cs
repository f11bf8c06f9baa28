// Stand-in for the Unity engine's rendering types. Nothing is drawn: they keep the values they are given.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material(Material source) { name = source.name; color = source.color; }
        public Material() { }
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        Material m_Material = new Material();

        public bool enabled { get; set; } = true;
        public Material material { get { return m_Material; } set { m_Material = value; } }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        internal override void OnCloned() { m_Material = new Material(m_Material); }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }
}
