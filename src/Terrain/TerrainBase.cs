/*
 * Builds a square ground mesh of side Size, centred on the object, when the component wakes. It
 * fetches or adds a MeshFilter, MeshRenderer and MeshCollider, triangulates the square through
 * DelauneyTriangulation, and uses the same mesh for rendering and collision. The renderer gets its
 * own copy of Material carrying the Base depth offset, with shadow casting turned off.
 */
using System.Collections.Generic;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Terrain
{
    public class TerrainBase : MonoBehaviour
    {
        public Color Color = Color.white;

        /// <summary>
        /// Full side length; the corners sit at ±Size/2, so 5000 gives ±2500 on x and z.
        /// </summary>
        [Min(1)]
        public float Size = 5000f;
        public float VerticalOffset = -0.1f;
        public Material Material;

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

        private void BuildMesh()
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

            // The previous mesh is emptied before a new one replaces it.
            if (mesh != null)
            {
                mesh.Clear();
            }

            // Unit-square corners in order around the outline, which GenerateMesh uses as its
            // contour.
            List<Vector3> shapePoints = new List<Vector3>
            {
                new Vector3(-1, 0, -1),
                new Vector3(-1, 0, 1),
                new Vector3(1, 0, 1),
                new Vector3(1, 0, -1)
            };

            for (int i = 0; i < shapePoints.Count; i++)
            {
                var point = shapePoints[i];
                point *= (Size / 2f);
                point.y += VerticalOffset;
                shapePoints[i] = point;
            }

            mesh = DelauneyTriangulation.GenerateMesh(shapePoints, Color);
            meshFilter.mesh = mesh;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // Copied so that setting the per-object offset does not change the assigned Material
            // asset.
            material = new Material(Material);
            material.SetFloat(Offsets.PropertyName, Offsets.GetOffset(SurfaceOffset.Base));
            meshRenderer.sharedMaterial = material;

            // The collider shares the render mesh, so collision matches the visible square.
            meshCollider.sharedMesh = mesh;
        }
    }
}
