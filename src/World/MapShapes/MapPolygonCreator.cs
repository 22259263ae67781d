/*
 * Builds a flat mesh from editable polygon outlines lying in the XZ plane and assigns it to both a
 * MeshFilter and a MeshCollider. The outlines, including holes, go to Triangle.NET for a
 * conforming Delaunay triangulation. Each resulting triangle is copied into a Unity mesh with
 * three vertices of its own, tinted with the component's color. The mesh is built in Start,
 * rebuilt on each later UpdateMeshDisplay call, and detached from both components on destroy.
 */
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;
using UnityEngine;

namespace Falcon.World.MapShapes
{
    public class MapPolygonCreator : MonoBehaviour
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
        /// Not serialized, so it resets to false whenever the component is loaded.
        /// </summary>
        [NonSerialized]
        public bool EnableEditing = false;

        /// <summary>
        /// Created lazily on the first rebuild and then reused; later rebuilds clear it rather than
        /// replace it.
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
            // The collider keeps its physics material even when it has no mesh.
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
            // With no polygons both components are emptied and OwnMesh itself is left untouched.
            if(Polygons.Count == 0)
            {
                ClearMeshes();
                return;
            }

            if (OwnMesh == null)
            {
                OwnMesh = new Mesh();
            }

            OwnMesh.Clear();

            // Fewer than three points in total cannot form a triangle. OwnMesh has already been
            // cleared, so any component still holding it now shows nothing.
            if (GetTotalVertexCount() < 3)
            {
                return;
            }

            Polygon poly = new Polygon();

            foreach(var polygon in Polygons)
            {
                // Every point is also added as a standalone vertex, so outlines of one or two
                // points still feed points into the triangulation without bounding an area.
                foreach (var inPoint in polygon.Points)
                {
                    poly.Add(new Vertex(inPoint.x, inPoint.z));
                }
                
                if (polygon.Points.Count > 2)
                {
                    var contour = ConvertToContour(polygon.Points);
                    // The flag marks the contour as a hole, so its interior is carved out of any
                    // enclosing outline.
                    poly.Add(contour, polygon.IsHole);
                }
            }

            ConstraintOptions constrains = new ConstraintOptions();
            constrains.ConformingDelaunay = true;
            QualityOptions quality = new QualityOptions();
            // Triangle.NET refines the mesh until no angle is below 25 degrees, inserting extra
            // vertices where needed.
            quality.MinimumAngle = 25.0;
            IMesh mesh = poly.Triangulate(constrains, quality);

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> newIndices = new List<int>();

            foreach (Triangle tri in mesh.Triangles)
            {
                // Vertices are taken in reverse order. Triangle.NET triangles wind
                // counterclockwise in its XY plane; after Y is mapped to Z, reversing them makes
                // them clockwise seen from above, which Unity treats as the front face.
                Vector3 v3 = ConvertVertexToVector3(tri.GetVertex(2));
                Vector3 v2 = ConvertVertexToVector3(tri.GetVertex(1));
                Vector3 v1 = ConvertVertexToVector3(tri.GetVertex(0));

                // No vertices are shared: each triangle appends three new ones, so two triangles
                // give six vertices and indices 0 to 5.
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
            // Normals are recomputed from the triangle winding.
            OwnMesh.RecalculateNormals();

            Color[] colors = new Color[vertices.Count];

            for(int i = 0; i < colors.Length; i++)
            {
                // Must be Color.linear as shader converts
                colors[i] = Color.linear;
            }

            OwnMesh.colors = colors;

            // MeshFilter and MeshCollider are used without null checks here, so both must be
            // assigned before a rebuild that has enough points.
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
            // Triangle.NET's Y holds the Unity Z coordinate, and every output vertex lies at
            // height 0 in local space.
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

    [Serializable]
    public class MapPolygon
    {
        /// <summary>
        /// Marks this outline as a hole during triangulation; the Y values of its points are
        /// ignored.
        /// </summary>
        public bool IsHole = false;
        public List<Vector3> Points = new List<Vector3>();
    }
}
