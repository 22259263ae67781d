using System.Collections.Generic;
using Falcon.Terrain;
using Falcon.World.MapShapes;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Falcon.Tests
{
    // Map polygons become the flat meshes that are drawn and collided with.
    public class MapShapesTests
    {
        static List<Vector3> Square(float min, float max) => new List<Vector3>
        {
            new Vector3(min, 0f, min), new Vector3(max, 0f, min), new Vector3(max, 0f, max), new Vector3(min, 0f, max)
        };

        static float Area(Mesh mesh)
        {
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            float area = 0f;
            for (int i = 0; i < t.Length; i += 3)
                area += Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).magnitude / 2f;
            return area;
        }

        [Fact]
        public void APolygonWithAHoleIsMeshedAroundTheHoleAndCollidesOnlyThere()
        {
            Player.Reset();
            GameObject go = new GameObject("Shapes", typeof(MeshFilter), typeof(MeshCollider));
            MapPolygonCreator creator = go.AddComponent<MapPolygonCreator>();
            creator.MeshFilter = go.GetComponent<MeshFilter>();
            creator.MeshCollider = go.GetComponent<MeshCollider>();
            creator.Polygons.Add(new MapPolygon { Points = Square(0f, 100f) });
            creator.Polygons.Add(new MapPolygon { Points = Square(40f, 60f), IsHole = true });
            Player.Frame();

            Mesh mesh = creator.MeshFilter.sharedMesh;
            Assert.Equal(100f * 100f - 20f * 20f, Area(mesh), 1);
            foreach (Vector3 normal in mesh.normals) Assert.True(normal.y > 0.99f);
            Assert.True(Physics.Raycast(new Vector3(10f, 50f, 10f), Vector3.down, out RaycastHit hit));
            Assert.Equal(0f, hit.point.y, 3);
            Assert.False(Physics.Raycast(new Vector3(50f, 50f, 50f), Vector3.down, out _));
        }

        [Fact]
        public void AConcaveOutlineIsCoveredExactly()
        {
            // An L: the 100 x 100 square without its upper right quarter.
            List<Vector3> outline = new List<Vector3>
            {
                new Vector3(0f, 0f, 0f), new Vector3(100f, 0f, 0f), new Vector3(100f, 0f, 50f),
                new Vector3(50f, 0f, 50f), new Vector3(50f, 0f, 100f), new Vector3(0f, 0f, 100f)
            };
            Mesh mesh = DelauneyTriangulation.GenerateMesh(outline, Color.green);

            Assert.Equal(7500f, Area(mesh), 1);
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 centroid = (v[t[i]] + v[t[i + 1]] + v[t[i + 2]]) / 3f;
                Assert.False(centroid.x > 50f && centroid.z > 50f, "a triangle lies in the missing quarter");
            }
        }
    }
}
