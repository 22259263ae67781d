/*
 * Holds the same polygon-to-mesh pipeline as MapPolygonCreator and reuses its MapPolygon outlines.
 * Points on the XZ plane are triangulated by Triangle.NET with holes respected, copied into a
 * Unity mesh in which each triangle owns three vertices, colored uniformly, and set on the
 * MeshFilter and MeshCollider. Start performs the first build and OnDestroy detaches the mesh from
 * both components. With an empty polygon list, a rebuild leaves the last assigned mesh in place
 * instead of clearing it.
 */
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;
using UnityEngine;

namespace Falcon.World.MapShapes
{
    public class SuperMapPoly : MonoBehaviour
    {
        public float HandleSize = 10.0f;
        public float MinimumAngle = 25.0f;
        public Color Color = Color.white;
        public List<MapPolygon> Polygons = new List<MapPolygon>();
        [Space]
        public MeshFilter MeshFilter;
        public MeshCollider MeshCollider;
        public PhysicMaterial Material;

        /// <summary>
        /// Skipped by serialization, so it starts false after every load.
        /// </summary>
        [NonSerialized]
        public bool EnableEditing = false;

        /// <summary>
        /// Allocated on the first rebuild that has polygons and reused afterwards.
        /// </summary>
        private Mesh OwnMesh;

        public void Start()
        {
            UpdateMeshDisplay();
        }

        private void OnDestroy()
        {
            ClearMeshes();
        }

        public void ClearMeshes()
        {
            // The material is reapplied to the collider even when its mesh is removed.
            if (MeshFilter != null)
            {
                MeshFilter.sharedMesh = null;
            }
            if (MeshCollider != null)
            {
                MeshCollider.sharedMesh = null;
                MeshCollider.sharedMaterial = Material;
            }

        }

        #region Mesh Methods
        public void UpdateMeshDisplay()
        {
            // Returning here leaves the components and OwnMesh unchanged, so outlines deleted down
            // to none keep showing the previous mesh.
            if (Polygons.Count == 0)
            {
                return;
            }

            if (OwnMesh == null)
            {
                OwnMesh = new Mesh();
            }

            OwnMesh.Clear();

            // OwnMesh is already empty at this point, so an assigned mesh displays nothing when
            // there are too few points.
            if (GetTotalVertexCount() < 3)
            {
                return;
            }

            Polygon poly = new Polygon();

            foreach (var polygon in Polygons)
            {
                // Each point is inserted as a loose vertex, which is all that outlines of fewer
                // than three points contribute.
                foreach (var inPoint in polygon.Points)
                {
                    poly.Add(new Vertex(inPoint.x, inPoint.z));
                }

                if (polygon.Points.Count > 2)
                {
                    var contour = ConvertToContour(polygon.Points);
                    // A hole contour removes its enclosed area from the triangulated surface.
                    poly.Add(contour, polygon.IsHole);
                }
            }

            ConstraintOptions constrains = new ConstraintOptions();
            constrains.ConformingDelaunay = true;
            QualityOptions quality = new QualityOptions();
            // The fixed 25-degree quality bound makes Triangle.NET insert Steiner points until
            // every angle meets it.
            quality.MinimumAngle = 25.0;
            IMesh mesh = poly.Triangulate(constrains, quality);

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> newIndices = new List<int>();

            foreach (Triangle tri in mesh.Triangles)
            {
                // The reversed vertex order flips Triangle.NET's counterclockwise winding so the
                // triangles face up in Unity.
                Vector3 v3 = ConvertVertexToVector3(tri.GetVertex(2));
                Vector3 v2 = ConvertVertexToVector3(tri.GetVertex(1));
                Vector3 v1 = ConvertVertexToVector3(tri.GetVertex(0));

                // Indices always point at the three vertices appended right after them, so the
                // index count equals the vertex count.
                newIndices.Add(vertices.Count);
                newIndices.Add(vertices.Count + 1);
                newIndices.Add(vertices.Count + 2);

                vertices.Add(v3);
                vertices.Add(v2);
                vertices.Add(v1);

                Vector3 normal = Vector3.Cross(v2 - v3, v1 - v3);
                normals.Add(normal);
                normals.Add(normal);
                normals.Add(normal);
            }

            OwnMesh.vertices = vertices.ToArray();
            OwnMesh.triangles = newIndices.ToArray();
            OwnMesh.RecalculateNormals();

            Color[] colors = new Color[vertices.Count];

            for (int i = 0; i < colors.Length; i++)
            {
                // Must be Color.linear as shader converts
                colors[i] = Color.linear;
            }

            OwnMesh.colors = colors;

            // Both components are dereferenced unchecked and must be set before a rebuild reaches
            // this point.
            MeshFilter.sharedMesh = OwnMesh;
            MeshCollider.sharedMesh = OwnMesh;
            MeshCollider.sharedMaterial = Material;
        }

        private static Contour ConvertToContour(List<Vector3> points)
        {
            List<Vertex> generics = new List<Vertex>();

            for (int i = 0; i < points.Count; i++)
            {
                generics.Add(new Vertex(points[i].x, points[i].z));
            }

            return new Contour(generics);
        }

        private Vector3 ConvertVertexToVector3(Vertex vertex)
        {
            // Maps the 2D result back onto the XZ plane at zero height.
            return new Vector3((float)vertex.X, 0, (float)vertex.Y);
        }

        private int GetTotalVertexCount()
        {
            int totalCount = 0;

            foreach (var area in Polygons)
            {
                totalCount += area.Points.Count;
            }

            return totalCount;
        }
        #endregion
    }
}
