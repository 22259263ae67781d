// Stand-in for TriangleNet (Triangle.NET): the geometry input types its callers use
// (Point, Vertex, Contour, Polygon, IPolygon and the Triangulate extension). Written from the
// callers in src/World/MapShapes and src/Terrain; the work is done in Triangulator.cs.
using System;
using System.Collections.Generic;
using TriangleNet.Meshing;

namespace TriangleNet.Geometry
{
    public class Point : IComparable<Point>, IEquatable<Point>
    {
        public Point(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }

        public int CompareTo(Point other)
        {
            if (other == null) return 1;
            int c = X.CompareTo(other.X);
            return c != 0 ? c : Y.CompareTo(other.Y);
        }

        public bool Equals(Point other) => other != null && X == other.X && Y == other.Y;
        public override bool Equals(object obj) => Equals(obj as Point);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }

    public class Vertex : Point
    {
        public Vertex(double x, double y) : base(x, y) { }
    }

    /// <summary>A closed ring of vertices (the last point joins the first).</summary>
    public class Contour
    {
        internal readonly List<Vertex> Points;

        public Contour(IEnumerable<Vertex> points) { Points = new List<Vertex>(points); }
    }

    public interface IPolygon
    {
        internal List<Vertex> LooseVertices { get; }
        internal List<(Contour Contour, bool Hole)> Contours { get; }
    }

    public class Polygon : IPolygon
    {
        private readonly List<Vertex> looseVertices = new List<Vertex>();
        private readonly List<(Contour, bool)> contours = new List<(Contour, bool)>();

        List<Vertex> IPolygon.LooseVertices => looseVertices;
        List<(Contour Contour, bool Hole)> IPolygon.Contours => contours;

        public Polygon() { }

        /// <summary>A contour's edges become constraints; a hole cuts its enclosed area out.</summary>
        public void Add(Contour contour, bool hole = false) { contours.Add((contour, hole)); }

        /// <summary>A loose point; it becomes a mesh corner where it lies inside the meshed area.</summary>
        public void Add(Vertex vertex) { looseVertices.Add(vertex); }
    }

    public static class ExtensionMethods
    {
        public static IMesh Triangulate(this IPolygon polygon, ConstraintOptions options, QualityOptions quality)
        {
            return Triangulator.Run(polygon.LooseVertices, polygon.Contours);
        }
    }
}
