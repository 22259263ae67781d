/*
 * Turns a polyline of local-space vertices into a strip of constant Width, triangulated by
 * DelauneyTriangulation and flattened to height 0. It then either lifts the strip by
 * VerticalOffset or drapes it onto colliders below. For each segment, both endpoints are offset
 * half the width to the left and right of the segment direction, and the left points followed by
 * the right points in reverse form one closed outline. BuildMesh runs on Awake and after
 * ReversePoints; ClearMesh empties the vertex list and detaches the mesh from the filter and the
 * collider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Terrain
{
    public class TerrainPath : MonoBehaviour
    {
        /// <summary>
        /// Centreline points in the object's local space, the same space the mesh vertices use.
        /// </summary>
        public List<Vector3> vertices = new List<Vector3>();
        public Color Color = Color.white;

        public SurfaceOffset Offset = SurfaceOffset.SurfaceTop;
        public float Width = 10;
        public Material Material;
        /// <summary>
        /// Added to every vertex height, whether or not the strip is clamped.
        /// </summary>
        public float VerticalOffset = 0f;

        [Space]
        public bool IsGroundClamped = false;
        public LayerMask GroundClampMask = ~0;
        /// <summary>
        /// Extra lift above the hit point so the strip sits just over the ground it is clamped to.
        /// </summary>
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

        public void ReversePoints()
        {
            VerifyReferences();
            // A path needs at least two points to form a segment.
            if (vertices.Count < 2)
            {
                return;
            }

            if (mesh != null)
            {
                mesh.Clear();
            }

            // Rebuilding from the reversed list swaps each segment's left and right sides and
            // starts the outline from the other end.
            vertices.Reverse();
            BuildMesh();
        }
        public void BuildMesh()
        {
            VerifyReferences();

            if (vertices.Count < 2)
            {
                return;
            }

            if (mesh != null)
            {
                mesh.Clear();
            }

            List<Vector3> points1 = new();
            List<Vector3> points2 = new();

            float halfWidth = Width / 2f;

            for (int i = 0; i < vertices.Count - 1; i++)
            {
                // LookRotation along the segment makes local left and right perpendicular to it.
                // Example: a segment from (0,0,0) to (0,0,10) with Width 10 gives left points
                // (-5,0,0), (-5,0,10) and right points (5,0,0), (5,0,10).
                var matrix = Matrix4x4.TRS(vertices[i], Quaternion.LookRotation(vertices[i + 1] - vertices[i]), Vector3.one);

                points1.Add(matrix.MultiplyPoint(Vector3.left * halfWidth));
                points2.Add(matrix.MultiplyPoint(Vector3.right * halfWidth));

                matrix = Matrix4x4.TRS(vertices[i + 1], Quaternion.LookRotation(vertices[i + 1] - vertices[i]), Vector3.one);

                points1.Add(matrix.MultiplyPoint(Vector3.left * halfWidth));
                points2.Add(matrix.MultiplyPoint(Vector3.right * halfWidth));
            }

            // The outline is the left side in path order, then the right side backwards; for the
            // example segment that is (-5,0,0), (-5,0,10), (5,0,10), (5,0,0). Interior path points
            // add two points per side, one for the end of each adjoining segment.
            List<Vector3> shapePoints = new List<Vector3>(points1);
            for (int i = points2.Count - 1; i >= 0; i--)
            {
                shapePoints.Add(points2[i]);
            }

            mesh = DelauneyTriangulation.GenerateMesh(shapePoints, Color, 180f);

            // A plain lift applies only when unclamped; clamping adds VerticalOffset inside its
            // own loop, so the offset is never applied twice.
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
                    // units down, so ground up to 500 units above or below the vertex is found.
                    var rayStart = this.transform.TransformPoint(worldPosition) + Vector3.up * 500;
                    var ray = Vector3.down * 1000;
                    if (Physics.Raycast(rayStart, ray, out var hit, 1000, this.GroundClampMask))
                    {
                        // The hit is converted back to local space because mesh vertices are
                        // local; only y changes, while x and z stay.
                        var localHit = this.transform.InverseTransformPoint(hit.point);

                        var newVertex = worldPosition;
                        newVertex.y = localHit.y + GroundClampOffset + VerticalOffset;

                        meshVertices[i] = newVertex;
                    }
                    else
                    {
                        // On a miss the vertex only gets VerticalOffset, as in the unclamped case.
                        meshVertices[i] += Vector3.up * VerticalOffset;
                    }
                }
                mesh.vertices = meshVertices;

                mesh.RecalculateBounds();
                // Normals are recalculated because draped vertices can tilt the faces.
                mesh.RecalculateNormals();
            }

            meshFilter.mesh = mesh;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // A fresh material copy is made on each build, carrying this path's depth offset.
            material = new Material(Material);
            material.SetFloat(Offsets.PropertyName, Offsets.GetOffset(this.Offset));
            meshRenderer.sharedMaterial = material;

            // Without a collider, the component is disabled and its mesh and material are cleared,
            // so the path has no physics.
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
        /// Fetches or adds the three components on every call, so the public methods work even when
        /// they run before Awake.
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
