// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider and PhysicMaterial:
// shapes in their transform's space (scale included) that answer the physics queries and meet in the physics step.
using System;

namespace UnityEngine
{
    // A surface's material: the game tells ground, water and hard surfaces apart by which asset a collider has.
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;
        PhysicMaterial m_SharedMaterial;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        public PhysicMaterial sharedMaterial
        {
            get => m_SharedMaterial;
            set => m_SharedMaterial = value;
        }

        // The Rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                    foreach (Component c in t.m_GameObject.m_Components)
                        if (c is Rigidbody rb && !rb.m_Destroyed) return rb;
                return null;
            }
        }

        // Axis-aligned world box around the collider.
        public Bounds bounds => QueryShape.bounds;

        // The point of the collider nearest to position (position itself when inside).
        public Vector3 ClosestPoint(Vector3 position)
        {
            Shape shape = GetShape(true);
            return shape.kind == ShapeKind.None ? position : shape.ClosestPoint(position);
        }

        // The world shape; asBody: as a part of a moving body (a mesh then counts as its bounds box).
        internal virtual Shape GetShape(bool asBody) => default;

        // The shape that queries see, kept while the collider and the transforms above it stay as they were.
        [NonSerialized] Shape m_QueryShape;
        [NonSerialized] bool m_QueryValid;
        [NonSerialized] Transform[] m_Chain;
        [NonSerialized] Vector3[] m_ChainPosition, m_ChainScale;
        [NonSerialized] Quaternion[] m_ChainRotation;

        internal ref readonly Shape QueryShape
        {
            get
            {
                if (!m_QueryValid || !ChainUnchanged())
                {
                    m_QueryShape = GetShape(false);
                    m_QueryValid = true;
                    int depth = 0;
                    for (Transform t = transform; t != null; t = t.m_Parent) depth++;
                    if (m_Chain == null || m_Chain.Length != depth)
                    {
                        m_Chain = new Transform[depth];
                        m_ChainPosition = new Vector3[depth];
                        m_ChainScale = new Vector3[depth];
                        m_ChainRotation = new Quaternion[depth];
                    }
                    int k = 0;
                    for (Transform t = transform; t != null; t = t.m_Parent, k++)
                    {
                        m_Chain[k] = t;
                        m_ChainPosition[k] = t.m_LocalPosition;
                        m_ChainRotation[k] = t.m_LocalRotation;
                        m_ChainScale[k] = t.m_LocalScale;
                    }
                }
                return ref m_QueryShape;
            }
        }

        bool ChainUnchanged()
        {
            int k = 0;
            for (Transform t = transform; t != null; t = t.m_Parent, k++)
                if (k >= m_Chain.Length || !ReferenceEquals(m_Chain[k], t) || !t.m_LocalPosition.Equals(m_ChainPosition[k])
                    || !t.m_LocalRotation.Equals(m_ChainRotation[k]) || !t.m_LocalScale.Equals(m_ChainScale[k]))
                    return false;
            return k == m_Chain.Length;
        }

        // A shape property changed.
        protected void Reshape() => m_QueryValid = false;

        // Counts in queries and in the physics step.
        internal bool Active => m_Enabled && m_Live && !m_Destroyed;
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get => m_Center;
            set { m_Center = value; Reshape(); }
        }

        public Vector3 size
        {
            get => m_Size;
            set { m_Size = value; Reshape(); }
        }

        internal override Shape GetShape(bool asBody)
        {
            Transform t = transform;
            Vector3 half = Vector3.Scale(m_Size, t.lossyScale) * 0.5f;
            return Shape.Box(t.TransformPoint(m_Center), t.rotation, new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z)));
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;

        public Vector3 center
        {
            get => m_Center;
            set { m_Center = value; Reshape(); }
        }

        public float radius
        {
            get => m_Radius;
            set { m_Radius = value; Reshape(); }
        }

        internal override Shape GetShape(bool asBody)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = t.TransformPoint(m_Center);
            return Shape.Round(c, c, Math.Abs(m_Radius) * scale);
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center
        {
            get => m_Center;
            set { m_Center = value; Reshape(); }
        }

        public float radius
        {
            get => m_Radius;
            set { m_Radius = value; Reshape(); }
        }

        public float height
        {
            get => m_Height;
            set { m_Height = value; Reshape(); }
        }

        // The axis of the capsule's length: 0 = X, 1 = Y, 2 = Z.
        public int direction
        {
            get => m_Direction;
            set { m_Direction = value; Reshape(); }
        }

        internal override Shape GetShape(bool asBody)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            int axis = Mathf.Clamp(m_Direction, 0, 2);
            float along = Math.Abs(s[axis]);
            float across = Math.Max(Math.Abs(s[(axis + 1) % 3]), Math.Abs(s[(axis + 2) % 3]));
            float r = Math.Abs(m_Radius) * across;
            Vector3 unit = Vector3.zero;
            unit[axis] = 1f;
            Vector3 dir = t.rotation * unit;
            float halfLine = Math.Max(0f, m_Height * along * 0.5f - r);
            Vector3 c = t.TransformPoint(m_Center);
            return Shape.Round(c - dir * halfLine, c + dir * halfLine, r);
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_SharedMesh;
        bool m_MeshAssigned;
        bool m_Convex;
        [NonSerialized] TriangleTree m_Tree;
        [NonSerialized] Mesh m_TreeMesh;

        // Until assigned, the mesh of the object's MeshFilter (a collider added to a model takes the model's mesh).
        public Mesh sharedMesh
        {
            get
            {
                if (!m_MeshAssigned && m_GameObject != null)
                {
                    MeshFilter filter = GetComponent<MeshFilter>();
                    if (filter != null) sharedMesh = filter.sharedMesh;
                }
                return m_SharedMesh;
            }
            set
            {
                m_SharedMesh = value;
                m_MeshAssigned = true;
                m_Tree = null;
                Reshape();
            }
        }

        public bool convex
        {
            get => m_Convex;
            set => m_Convex = value;
        }

        // The mesh's triangles as they were when it was assigned (the collider keeps them until reassigned).
        internal TriangleTree Tree
        {
            get
            {
                Mesh mesh = sharedMesh;
                if (mesh == null) return null;
                if (m_Tree == null || !ReferenceEquals(m_TreeMesh, mesh))
                {
                    m_Tree = new TriangleTree(mesh.vertices, mesh.triangles);
                    m_TreeMesh = mesh;
                }
                return m_Tree;
            }
        }

        internal override Shape GetShape(bool asBody)
        {
            TriangleTree tree = Tree;
            if (tree == null || tree.TriangleCount == 0) return default;
            Matrix4x4 m = Geometry.LocalToWorld(transform);
            return asBody ? Shape.Box(tree.Bounds, m) : Shape.Mesh(tree, m);
        }
    }
}
