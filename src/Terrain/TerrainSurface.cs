/*
 * Builds a filled polygon from an outline of at least three local-space vertices, triangulated by
 * DelauneyTriangulation and flattened to height 0. The polygon is then either lifted by
 * VerticalOffset or draped onto colliders below, and it gets a per-object material copy with the
 * chosen depth offset and an optional collider. BuildMesh runs on Awake and from BuildRectangle;
 * ClearMesh empties the outline and detaches the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Terrain
{
    public class TerrainSurface : MonoBehaviour
    {
        /// <summary>
        /// Outline corners in order around the polygon; only their x and z values are used.
        /// </summary>
        public List<Vector3> vertices = new List<Vector3>();
        public Color Color = Color.white;
        public SurfaceOffset Offset = SurfaceOffset.SurfaceTop;

        public Material Material;
        public float VerticalOffset = 0f;

        [Space]
        public bool IsGroundClamped = false;
        public LayerMask GroundClampMask = ~0;
        public float GroundClampOffset = 0.001f;

        [Space]
        public bool HasCollider = false;
        public PhysicMaterial ColliderMaterial;

        // Mesh management
        private Mesh mesh;
        private Material material;
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private MeshCollider meshCollider;

        // ----

        private void Awake()
        {
            BuildMesh();
        }

        /// <summary>
        /// Example: width 4 and height 2 give (-2,0,1), (2,0,1), (2,0,-1), (-2,0,-1), a rectangle
        /// centred on the origin in x and z.
        /// </summary>
        public void BuildRectangle(float width, float height)
        {
            vertices.Clear();

            float halfWidth = width / 2;
            float halfHeight = height / 2;

            vertices.Add(new Vector3(-halfWidth, 0, halfHeight));
            vertices.Add(new Vector3(halfWidth, 0, halfHeight));
            vertices.Add(new Vector3(halfWidth, 0, -halfHeight));
            vertices.Add(new Vector3(-halfWidth, 0, -halfHeight));

            BuildMesh();
        }

        public void ClearMesh()
        {
            VerifyReferences();
            if (mesh != null)
            {
                mesh.Clear();
            }
            vertices.Clear();

            meshFilter.mesh = null;
            meshCollider.sharedMesh = null;
        }

        public void BuildMesh()
        {
            VerifyReferences();
            
            // Fewer than three points enclose no area, so any existing mesh is left unchanged.
            if (vertices.Count < 3)
            {
                return;
            }

            if (mesh != null)
            {
                mesh.Clear();
            }

            mesh = DelauneyTriangulation.GenerateMesh(vertices, Color);

            // A plain lift applies only when unclamped; when clamped, VerticalOffset is added only
            // to vertices whose ray hits.
            if (VerticalOffset != 0 && IsGroundClamped == false)
            {
                var meshVertices = mesh.vertices;
                for (int i = 0; i < meshVertices.Length; i++)
                {
                    meshVertices[i] += Vector3.up * VerticalOffset;
                }
                mesh.vertices = meshVertices;
            }

            if (IsGroundClamped == true)
            {
                var meshVertices = mesh.vertices;
                for (int i = 0; i < meshVertices.Length; i++)
                {
                    Vector3 worldPosition = meshVertices[i];

                    // The ray starts 500 units above the vertex in world space and reaches 1000
                    // units down.
                    var rayStart = this.transform.TransformPoint(worldPosition) + Vector3.up * 500;
                    var ray = Vector3.down * 1000;
                    if (Physics.Raycast(rayStart, ray, out var hit, 1000, this.GroundClampMask))
                    {
                        // The hit is converted back to local space; only the vertex height
                        // changes.
                        var localHit = this.transform.InverseTransformPoint(hit.point);

                        var newVertex = worldPosition;
                        newVertex.y = localHit.y + GroundClampOffset + VerticalOffset;

                        meshVertices[i] = newVertex;
                    }
                }
                // Vertices whose ray missed keep height 0, without VerticalOffset.
                mesh.vertices = meshVertices;

                mesh.RecalculateBounds();
                // Normals are recalculated because draped vertices can tilt the faces.
                mesh.RecalculateNormals();
            }

            meshFilter.mesh = mesh;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // A fresh copy is made on each build, so the offset does not change the assigned
            // Material asset.
            material = new Material(Material);
            material.SetFloat(Offsets.PropertyName, Offsets.GetOffset(this.Offset));
            meshRenderer.sharedMaterial = material;

            // Without a collider, the component is disabled and its mesh and material are cleared.
            if (HasCollider)
            {
                meshCollider.enabled = true;
                meshCollider.sharedMesh = mesh;
                meshCollider.sharedMaterial = ColliderMaterial;
            }
            else
            {
                meshCollider.enabled = false;
                meshCollider.sharedMesh = null;
                meshCollider.sharedMaterial = null;
            }
        }

        /// <summary>
        /// Fetches or adds the components on every call, so BuildRectangle and ClearMesh also work
        /// before Awake.
        /// </summary>
        private void VerifyReferences()
        {
            meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }

            meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            meshCollider = GetComponent<MeshCollider>();
            if (meshCollider == null)
            {
                meshCollider = gameObject.AddComponent<MeshCollider>();
            }
        }
    }
}
