// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, TrailRenderer), MeshFilter and Mesh: drawing state only.
namespace UnityEngine
{
    public class Mesh : Object
    {
    }

    public class Renderer : Component
    {
        // The material is art, blank here; material gives this renderer's own copy, as in the engine.
        Material[] mats = { new Material() };
        bool own;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                Material[] m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
                m[0] = value;
                mats = m;
                own = false;
            }
        }

        public Material material
        {
            get
            {
                if (!own && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    own = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                own = true;
            }
        }

        public Material[] materials
        {
            // Returns the same Material objects in a new array, so changing one changes the shared
            // material. Unity's materials getter returns copies owned by this renderer.
            get { return (Material[])mats.Clone(); }
            set
            {
                mats = (Material[])value.Clone();
                own = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f;
        public float endWidth = 1f;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
