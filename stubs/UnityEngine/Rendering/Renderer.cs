// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, LineRenderer, TrailRenderer),
// MeshFilter, LOD/LODGroup and Light: state holders that draw nothing. Bounds come from the mesh and transform;
// reading `material` gives the renderer its own copy of the shared material once, as in the engine.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = Array.Empty<Material>();
        // The materials this renderer instanced for itself (a clone shares the originals' and instances anew).
        [NonSerialized] Material[] m_Instanced = Array.Empty<Material>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        // Drawn by some camera: here, whenever it is enabled on an active object in a loaded scene.
        public bool isVisible => enabled && m_Live;

        // World-space box around what it draws.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = DrawnMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        private protected virtual Mesh DrawnMesh => null;

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
            Vector3 x = m.MultiplyVector(new Vector3(e.x, 0f, 0f)), y = m.MultiplyVector(new Vector3(0f, e.y, 0f)), z = m.MultiplyVector(new Vector3(0f, 0f, e.z));
            Vector3 ext = new Vector3(
                Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            return new Bounds(c, ext * 2f);
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])(value ?? Array.Empty<Material>()).Clone();
        }

        // The renderer's own instance of its first material, made on first read.
        public Material material
        {
            get => Instance(0);
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                Material[] all = new Material[m_Materials.Length];
                for (int i = 0; i < all.Length; i++) all[i] = Instance(i);
                return all;
            }
            set => sharedMaterials = value;
        }

        Material Instance(int index)
        {
            if (index >= m_Materials.Length || m_Materials[index] == null) return null;
            Material shared = m_Materials[index];
            if (Array.IndexOf(m_Instanced, shared) >= 0) return shared;
            Material copy = new Material(shared) { name = shared.name + " (Instance)" };
            m_Materials = (Material[])m_Materials.Clone();
            m_Materials[index] = copy;
            Array.Resize(ref m_Instanced, m_Instanced.Length + 1);
            m_Instanced[m_Instanced.Length - 1] = copy;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
        private protected override Mesh DrawnMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        private protected override Mesh DrawnMesh => sharedMesh;
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] Mesh m_Owned;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        // The filter's own mesh: a new one when it has none, else a copy of the shared mesh made on first read.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && ReferenceEquals(m_Mesh, m_Owned)) return m_Mesh;
                Mesh own = m_Mesh == null ? new Mesh() : Instantiate(m_Mesh);
                own.name = m_Mesh == null ? "" : m_Mesh.name + " Instance";
                m_Mesh = m_Owned = own;
                return own;
            }
            set => m_Mesh = m_Owned = value;
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = Array.Empty<Vector3>();

        public float widthMultiplier { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public Vector3 GetPosition(int index) => m_Positions[index];

        // Sets as many positions as fit in positionCount, as the engine does.
        public int SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
            return n;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float widthMultiplier { get; set; } = 1f;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = Array.Empty<LOD>();

        public void SetLODs(LOD[] lods) => m_LODs = (LOD[])lods.Clone();
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
