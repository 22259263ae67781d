// Stand-in for TriangleNet (Triangle.NET): the meshing options, the resulting mesh and its
// triangles, as read by src/World/MapShapes and src/Terrain/DelauneyTriangulation.cs.
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// Kept for the callers. The mesh is always a constrained Delaunay triangulation: contour edges
    /// stay whole (split only where contours cross), so no Steiner points are added on them.
    /// </summary>
    public class ConstraintOptions
    {
        public bool ConformingDelaunay { get; set; }
    }

    /// <summary>
    /// Kept for the callers. MinimumAngle is not enforced: no quality refinement points are added
    /// (TerrainPath passes 180, a bound no mesh can meet).
    /// </summary>
    public class QualityOptions
    {
        public double MinimumAngle { get; set; }
    }

    public interface IMesh
    {
        ICollection<Triangle> Triangles { get; }
    }

    internal sealed class TriangleMesh : IMesh
    {
        public TriangleMesh(List<Triangle> triangles) { Triangles = triangles; }
        public ICollection<Triangle> Triangles { get; }
    }
}

namespace TriangleNet.Topology
{
    /// <summary>A mesh triangle; its corners run counter-clockwise in (X, Y).</summary>
    public class Triangle
    {
        private readonly Vertex[] corners;

        internal Triangle(Vertex a, Vertex b, Vertex c) { corners = new[] { a, b, c }; }

        public Vertex GetVertex(int index) => corners[index];
    }
}
