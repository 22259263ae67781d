// Stand-in for UnityEngine.Mesh: vertex, index, normal, uv and colour arrays kept as set; bounds and normals computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = Array.Empty<Vector3>();
        Vector3[] m_Normals = Array.Empty<Vector3>();
        Vector2[] m_UV = Array.Empty<Vector2>();
        Color[] m_Colors = Array.Empty<Color>();
        List<int[]> m_SubMeshes = new List<int[]> { Array.Empty<int>() };
        Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); RecalculateBounds(); }
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UV.Clone();
            set => m_UV = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = (Color[])(value ?? Array.Empty<Color>()).Clone();
        }

        // All submeshes' triangles, one index list.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in m_SubMeshes) all.AddRange(sub);
                return all.ToArray();
            }
            set
            {
                // Indices are not checked against the vertex count, where Unity rejects triangles
                // that refer to vertices out of range.
                m_SubMeshes = new List<int[]> { (int[])(value ?? Array.Empty<int>()).Clone() };
            }
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(Array.Empty<int>());
                while (m_SubMeshes.Count > Math.Max(1, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
            }
        }

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 is kept and other channels are dropped, where Unity stores them as
            // uv2 onwards.
            if (channel == 0) uv = uvs.ToArray();
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);

        public void SetTriangles(int[] triangles, int submesh)
        {
            // Grows the submesh list to fit the index, where Unity logs an error for a submesh
            // index at or past subMeshCount and sets nothing.
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            m_SubMeshes[submesh] = (int[])triangles.Clone();
        }

        public void Clear()
        {
            m_Vertices = Array.Empty<Vector3>();
            m_Normals = Array.Empty<Vector3>();
            m_UV = Array.Empty<Vector2>();
            m_Colors = Array.Empty<Color>();
            m_SubMeshes = new List<int[]> { Array.Empty<int>() };
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed at each vertex, Unity's winding (clockwise faces point at the viewer).
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] sub in m_SubMeshes)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    Vector3 a = m_Vertices[sub[i]], b = m_Vertices[sub[i + 1]], c = m_Vertices[sub[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[sub[i]] += face;
                    n[sub[i + 1]] += face;
                    n[sub[i + 2]] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

    }
}
