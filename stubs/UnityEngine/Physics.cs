// Stand-in for Unity's layers, colliders, raycasts (axis-aligned bounds), meshes, renderers, materials and cameras
// (a perspective projection on the fixed Screen size; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        internal static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        public static int NameToLayer(string layerName) { return System.Array.IndexOf(s_Names, layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int i = NameToLayer(n); if (i >= 0) mask |= 1 << i; }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public abstract class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        internal abstract bool HasShape { get; }
        internal abstract Bounds LocalBounds { get; }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 min = local.min, max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                return world;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override bool HasShape { get { return true; } }
        internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override bool HasShape { get { return sharedMesh != null && sharedMesh.vertices.Length > 0; } }
        /// <summary>
        /// Unity's MeshCollider tests the mesh's triangles. Here it counts as its whole mesh
        /// bounding box.
        /// </summary>
        internal override Bounds LocalBounds { get { return sharedMesh.bounds; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        // Nearest hit first among enabled colliders of active objects on the layers of the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (GameObject go in Player.SceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.m_Components)
                {
                    if (!(c is Collider col) || !col.enabled || !col.HasShape) continue;
                    // Unity tests a ray against the collider's real shape. Here it hits the world
                    // axis-aligned box, so rotated boxes and meshes catch rays in their empty
                    // corners.
                    if (col.bounds.IntersectRay(ray, out float d) && d <= maxDistance && (!found || d < hitInfo.distance))
                    {
                        found = true;
                        hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = col };
                    }
                }
            }
            return found;
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;

        public Vector3[] vertices { get { return m_Vertices; } set { m_Vertices = value; RecalculateBounds(); } }
        public int vertexCount { get { return m_Vertices.Length; } }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            bounds = new Bounds();
        }

        /// <summary>
        /// Unity computes vertex normals here. This stub does nothing.
        /// </summary>
        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Unity's mesh getter gives this filter its own copy of the shared mesh. Here it returns
        /// and edits the shared one.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        /// <summary>
        /// Unity copies the shader and every property of the source material. This stub copies only
        /// color and name.
        /// </summary>
        public Material(Material source) { if (source != null) { color = source.color; name = source.name; } }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_SharedMaterial;
        bool m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; m_Instanced = false; } }

        // Like Unity: the first access makes a copy that belongs to this renderer alone.
        public Material material
        {
            get
            {
                if (!m_Instanced) { m_SharedMaterial = new Material(m_SharedMaterial); m_Instanced = true; }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; m_Instanced = false; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public int width, height;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// Unity frees the texture's GPU memory here. This stub does nothing.
        /// </summary>
        public void Release() { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Player.SceneObjects())
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        float Tan { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float h = Screen.height * 0.5f, w = Screen.width * 0.5f;
            Vector3 dir = new Vector3((pos.x - w) / h * Tan, (pos.y - h) / h * Tan, 1f);
            return new Ray(transform.position, transform.rotation * dir);
        }

        // Screen point of a world position; z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Screen.height * 0.5f, w = Screen.width * 0.5f;
            if (Mathf.Abs(local.z) < 1e-6f) return new Vector3(w, h, 0f);
            return new Vector3(w + local.x / (local.z * Tan) * h, h + local.y / (local.z * Tan) * h, local.z);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
