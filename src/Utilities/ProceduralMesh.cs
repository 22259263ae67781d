/*
 * Base component for meshes built in code. Awake creates a runtime Mesh and gives it to the
 * required MeshFilter. Subclasses fill vertex, index, color and UV lists through the protected
 * helpers, and Apply copies those lists into the mesh and recalculates normals. A rebuild runs
 * Clear, then the Add calls, then Apply. Colors and UVs reach the mesh only when their flags are
 * set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Utilities
{
    [RequireComponent(typeof(MeshFilter))]
    public abstract class ProceduralMesh : MonoBehaviour
    {
        /// <summary>
        /// The build buffers live only at runtime and are recreated in Awake rather than saved with
        /// the component.
        /// </summary>
        [System.NonSerialized] 
        private List<Vector3> vertices;
        [System.NonSerialized] 
        private List<int> triangles;
        [System.NonSerialized]
        private List<Color> colors;
        [System.NonSerialized]
        private List<Vector2> uvs;

        /// <summary>
        /// Mesh colors are per vertex, so each AddTriangle or AddQuad call should be matched by one
        /// color call that adds the same number of entries.
        /// </summary>
        [SerializeField] 
        public bool UseColors;
        [SerializeField]
        public bool UseUVCoordinates;

        protected Mesh mesh { get; private set; }

        //====================================================================================================================

        protected virtual void Awake()
        {
            // Clear and Apply use the mesh, so a derived class that overrides Awake has to call
            // this base version first.
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            mesh.name = "Hex Mesh";
            vertices = new List<Vector3>();
            triangles = new List<int>();
            colors = new List<Color>();
            uvs = new List<Vector2>();
        }

        //====================================================================================================================

        protected virtual void OnDestroy()
        {
            Clear();
            // A mesh created with new Mesh is not destroyed along with the GameObject, so it is
            // destroyed here explicitly.
            Object.Destroy(mesh);
        }

        //====================================================================================================================

        public virtual void Clear()
        {
            mesh.Clear();
            vertices.Clear();
            triangles.Clear();

            // With a flag off, its list is left as it is; that list is also never applied, so
            // leftovers have no effect on the mesh.
            if (UseColors)
            {
                colors.Clear();
            }

            if (UseUVCoordinates)
            {
                uvs.Clear();
            }
        }

        //====================================================================================================================

        public virtual void Apply()
        {
            mesh.SetVertices(vertices);
            // Vertices are set before triangles so that every index refers to a vertex already in
            // the mesh.
            mesh.SetTriangles(triangles, 0);

            if (UseColors)
            {
                mesh.SetColors(colors);
            }

            if (UseUVCoordinates)
            {
                mesh.SetUVs(0, uvs);
            }

            // Normals are recomputed from the faces; separate Add calls never share vertices, so
            // each triangle or quad gets its own normals.
            mesh.RecalculateNormals();
        }

        //====================================================================================================================

        protected void SetVerticies(Vector3[] verts)
        {
            vertices.Clear();
            vertices.AddRange(verts);
        }

        //====================================================================================================================

        protected void SetTriangles(int[] tris)
        {
            triangles.Clear();
            triangles.AddRange(tris);
        }

        //====================================================================================================================

        protected void AddTriangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            // New indices start at the current vertex count; with 6 vertices already present, this
            // triangle uses 6, 7 and 8.
            int vertIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);

            triangles.Add(vertIndex);
            triangles.Add(vertIndex + 1);
            triangles.Add(vertIndex + 2);
        }

        //====================================================================================================================

        protected void AddTriangleColor(Color color)
        {
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
        }

        protected void AddTriangleColor(Color c1, Color c2, Color c3)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
        }

        //====================================================================================================================

        protected void AddTriangleUV(Vector2 uv1, Vector2 uv2, Vector3 uv3)
        {
            // uv3 is a Vector3 converted implicitly to Vector2, so its z is dropped; the same
            // happens to uv3 and uv4 in AddQuadUV.
            uvs.Add(uv1);
            uvs.Add(uv2);
            uvs.Add(uv3);
        }

        //====================================================================================================================

        protected void AddQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            int vertIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);

            // The quad is split along the v1-v3 diagonal into (v1, v2, v3) and (v1, v3, v4);
            // starting from index 4, that is 4, 5, 6 and 4, 6, 7.
            triangles.Add(vertIndex);
            triangles.Add(vertIndex + 1);
            triangles.Add(vertIndex + 2);

            triangles.Add(vertIndex);
            triangles.Add(vertIndex + 2);
            triangles.Add(vertIndex + 3);
        }
        //====================================================================================================================

        protected void AddQuadColor(Color c1, Color c2, Color c3, Color c4)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
            colors.Add(c4);
        }

        //====================================================================================================================

        protected void AddQuadColor(Color c1, Color c2)
        {
            // c1 colors the first two quad vertices and c2 the last two.
            colors.Add(c1);
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c2);
        }

        //====================================================================================================================

        protected void AddQuadUV(Vector2 uv1, Vector2 uv2, Vector3 uv3, Vector3 uv4)
        {
            uvs.Add(uv1);
            uvs.Add(uv2);
            uvs.Add(uv3);
            uvs.Add(uv4);
        }
    }
}
