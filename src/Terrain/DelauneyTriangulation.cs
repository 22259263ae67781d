/*
 * Triangulates a polygon outline lying in the XZ plane with Triangle.NET and returns a flat Unity
 * mesh at height 0. Points are projected to (x, z), added both as loose vertices and as a closed
 * contour, and triangulated as conforming Delaunay under a minimum-angle bound. Each output
 * triangle then gets three unshared vertices, and every vertex receives the same linear-space
 * colour.
 */
using System.Collections.Generic;
using System.Linq;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using UnityEngine;

namespace Falcon.Terrain
{
    public static class DelauneyTriangulation
    {

        public static Mesh GenerateMesh(List<Vector3> points, Color color, float minimumAngle = 25f)
        {
            Mesh mesh = new Mesh();

            TriangleNet.Geometry.Polygon polygon = new TriangleNet.Geometry.Polygon();
            for (int i = 0; i < points.Count; i++)
            {
                polygon.Add(new TriangleNet.Geometry.Vertex(points[i].x, points[i].z));
            }

            ConstraintOptions cOption = new ConstraintOptions();
            cOption.ConformingDelaunay = true;

            QualityOptions qOption = new QualityOptions();
            qOption.MinimumAngle = minimumAngle;

            // The contour adds the outline's edges as segments, so the triangulation follows the
            // polygon's boundary.
            TriangleNet.Geometry.Contour contour = ConvertToContour(points);
            polygon.Add(contour);

            var triangle = polygon.Triangulate(cOption, qOption);

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> indices = new();
            foreach (var t in triangle.Triangles)
            {
                // Taking corners 2, 1, 0 reverses Triangle.NET's counter-clockwise order, which
                // makes the faces clockwise from above and so front-facing in Unity when viewed
                // from overhead.
                Vector3 v0 = ConvertVertexToVector3(t.GetVertex(2));
                Vector3 v1 = ConvertVertexToVector3(t.GetVertex(1));
                Vector3 v2 = ConvertVertexToVector3(t.GetVertex(0));

                // The indices point at the three vertices about to be appended, so N triangles
                // give 3N vertices and indices 0 to 3N-1.
                indices.Add(vertices.Count);
                indices.Add(vertices.Count + 1);
                indices.Add(vertices.Count + 2);

                vertices.Add(v0);
                vertices.Add(v1);
                vertices.Add(v2);
                Vector3 normal = Vector3.Cross(v1 - v0, v2 - v0);
                normals.Add(normal);
                normals.Add(normal);
                normals.Add(normal);
            }


            mesh.vertices = vertices.ToArray();
            mesh.triangles = indices.ToArray();
            mesh.RecalculateNormals();

            // The colour is converted to linear space once and then written to every vertex.
            Color t_Color = color.linear;
            Color[] t_Colors = new Color[vertices.Count];
            for (int i = 0; i < t_Colors.Length; i++)
            {
                t_Colors[i] = t_Color;
            }

            mesh.colors = t_Colors;

            return mesh;
        }

        private static TriangleNet.Geometry.Contour ConvertToContour(List<Vector3> points)
        {
            List<TriangleNet.Geometry.Vertex> vertices = new List<TriangleNet.Geometry.Vertex>();
            for (int i = 0; i < points.Count; i++)
            {
                vertices.Add(new TriangleNet.Geometry.Vertex(points[i].x, points[i].z));
            }

            return new TriangleNet.Geometry.Contour(vertices);
        }

        /// <summary>
        /// Inverse of the input projection, with the height fixed at 0.
        /// </summary>
        private static Vector3 ConvertVertexToVector3(TriangleNet.Geometry.Vertex vertex)
        {
            return new Vector3((float) vertex.X, 0f, (float) vertex.Y);
        }
    }

}
