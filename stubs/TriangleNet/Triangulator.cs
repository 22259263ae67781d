// Stand-in for TriangleNet (Triangle.NET): the triangulation behind Polygon.Triangulate.
// Constrained Delaunay triangulation, done for real:
//  1. All points (contour corners, loose vertices, points where contour edges cross) are merged
//     when they coincide and inserted into a Delaunay triangulation (incremental, Lawson flips)
//     inside a large enclosing triangle.
//  2. Every contour edge (split where it crosses another contour edge or passes through a point)
//     is forced into the mesh by flipping the edges that cross it, then marked as a constraint.
//  3. Non-constraint edges are flipped back to Delaunay.
//  4. Triangles reachable from outside without crossing a constraint are dropped, and so is the
//     area just inside each hole contour's edges (islands inside a hole survive). So the mesh is
//     everything enclosed by the contours, minus holes; loose vertices in it are mesh corners and
//     loose vertices outside it are unused. With no contour at all, the convex hull is the outline.
// Not honoured: QualityOptions.MinimumAngle (no refinement points) and ConformingDelaunay (no
// points are added on contour edges). Output triangles run counter-clockwise in (X, Y).
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    internal sealed class Triangulator
    {
        private sealed class Tri
        {
            public readonly int[] V = new int[3];      // corners, counter-clockwise
            public readonly Tri[] N = new Tri[3];      // N[i]: neighbour across the edge opposite V[i]
            public readonly bool[] C = new bool[3];    // C[i]: that edge is a constraint
            public int Region = -1;
        }

        private readonly List<Vertex> verts = new List<Vertex>();
        private readonly Dictionary<(long, long), List<int>> grid = new Dictionary<(long, long), List<int>>();
        private readonly List<Tri> tris = new List<Tri>();
        private readonly List<Tri> corner = new List<Tri>();   // corner[v]: a triangle with corner v
        private double mergeEps, cell;

        public static IMesh Run(List<Vertex> loose, List<(Contour Contour, bool Hole)> contours)
        {
            return new TriangleMesh(new Triangulator().Triangulate(loose, contours));
        }

        private List<Triangle> Triangulate(List<Vertex> loose, List<(Contour Contour, bool Hole)> contours)
        {
            var result = new List<Triangle>();
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            void Grow(Vertex v)
            {
                if (!Finite(v)) return;
                minX = Math.Min(minX, v.X); maxX = Math.Max(maxX, v.X);
                minY = Math.Min(minY, v.Y); maxY = Math.Max(maxY, v.Y);
            }
            loose.ForEach(Grow);
            contours.ForEach(c => c.Contour.Points.ForEach(Grow));
            double extent = Math.Max(maxX - minX, maxY - minY);
            if (!(extent > 0)) return result;
            mergeEps = extent * 1e-9;
            cell = mergeEps * 4;

            // Contours as rings of merged point indices (repeated neighbours dropped).
            var rings = new List<(List<int> Ring, bool Hole)>();
            foreach (var (contour, hole) in contours)
            {
                var ring = new List<int>();
                foreach (var v in contour.Points)
                {
                    int i = Index(v);
                    if (i >= 0 && (ring.Count == 0 || ring[ring.Count - 1] != i)) ring.Add(i);
                }
                while (ring.Count > 1 && ring[0] == ring[ring.Count - 1]) ring.RemoveAt(ring.Count - 1);
                if (ring.Count >= 2) rings.Add((ring, hole));
            }
            foreach (var v in loose) Index(v);
            if (rings.Count == 0)
            {
                var hull = ConvexHull();
                if (hull.Count < 3) return result;
                rings.Add((hull, false));
            }

            // Contour edges; where two cross, the crossing point is a new mesh point on both.
            var segs = new List<(int A, int B, int Ring)>();
            for (int r = 0; r < rings.Count; r++)
            {
                var ring = rings[r].Ring;
                for (int k = 0; k < ring.Count; k++) segs.Add((ring[k], ring[(k + 1) % ring.Count], r));
            }
            var splits = new List<int>[segs.Count];
            for (int s = 0; s < segs.Count; s++) splits[s] = new List<int>();
            double Lo(int s) => Math.Min(X(segs[s].A), X(segs[s].B));
            double Hi(int s) => Math.Max(X(segs[s].A), X(segs[s].B));
            var order = new List<int>();
            for (int s = 0; s < segs.Count; s++) order.Add(s);
            order.Sort((p, q) => Lo(p).CompareTo(Lo(q)));
            for (int o = 0; o < order.Count; o++)
            {
                int s = order[o];
                for (int o2 = o + 1; o2 < order.Count && Lo(order[o2]) <= Hi(s) + mergeEps; o2++)
                {
                    int t = order[o2];
                    var (a, b, _) = segs[s];
                    var (c, d, _) = segs[t];
                    if (a == c || a == d || b == c || b == d || !BoxesMeet(a, b, c, d) || !Crosses(a, b, c, d)) continue;
                    double d1 = Orient(c, d, a), d2 = Orient(c, d, b), f = d1 / (d1 - d2);
                    int m = Index(new Vertex(X(a) + f * (X(b) - X(a)), Y(a) + f * (Y(b) - Y(a))));
                    splits[s].Add(m);
                    splits[t].Add(m);
                }
            }
            // Cut each edge at every point lying on it, giving the pieces that become constraints.
            var byX = new List<int>();
            for (int v = 0; v < verts.Count; v++) byX.Add(v);
            byX.Sort((p, q) => X(p).CompareTo(X(q)));
            var pieces = new List<(int A, int B, int Ring)>();
            for (int s = 0; s < segs.Count; s++)
            {
                var (a, b, ring) = segs[s];
                double dx = X(b) - X(a), dy = Y(b) - Y(a), len2 = dx * dx + dy * dy;
                if (len2 == 0) continue;
                var on = new List<(double T, int I)>();
                int lo = 0, hi = byX.Count;
                while (lo < hi) { int mid = (lo + hi) / 2; if (X(byX[mid]) < Lo(s) - mergeEps) lo = mid + 1; else hi = mid; }
                for (int k = lo; k < byX.Count && X(byX[k]) <= Hi(s) + mergeEps; k++)
                {
                    int v = byX[k];
                    if (v == a || v == b || splits[s].Contains(v) || !BoxesMeet(a, b, v, v)) continue;
                    double f = ((X(v) - X(a)) * dx + (Y(v) - Y(a)) * dy) / len2;
                    if (f > 0 && f < 1 && Math.Abs(Orient(a, b, v)) <= mergeEps * Math.Sqrt(len2)) on.Add((f, v));
                }
                foreach (int v in splits[s])
                    if (v != a && v != b) on.Add((((X(v) - X(a)) * dx + (Y(v) - Y(a)) * dy) / len2, v));
                on.Sort((p, q) => p.T.CompareTo(q.T));
                int prev = a;
                foreach (var (_, v) in on)
                {
                    if (v != prev) pieces.Add((prev, v, ring));
                    prev = v;
                }
                if (b != prev) pieces.Add((prev, b, ring));
            }

            // Delaunay triangulation of all points inside an enclosing triangle.
            int n = verts.Count;
            double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            verts.Add(new Vertex(cx - 20 * extent, cy - 10 * extent));
            verts.Add(new Vertex(cx + 20 * extent, cy - 10 * extent));
            verts.Add(new Vertex(cx, cy + 20 * extent));
            verts.ForEach(_ => corner.Add(null));
            var root = new Tri();
            Set(root, n, n + 1, n + 2, null, null, null, false, false, false);
            tris.Add(root);
            for (int i = 0; i < n; i++) Insert(i);

            // Force the contour pieces in, then restore Delaunay away from them.
            foreach (var (a, b, _) in pieces) Recover(a, b);
            var all = new Stack<(Tri, int)>();
            foreach (var t in tris) for (int i = 0; i < 3; i++) all.Push((t, i));
            Legalize(all);

            // Regions between constraints: drop the outside and the inner side of hole edges.
            var regions = new List<bool>();   // true = dropped
            foreach (var t in tris)
            {
                if (t.Region >= 0) continue;
                int id = regions.Count;
                bool outside = false;
                var stack = new Stack<Tri>();
                t.Region = id;
                stack.Push(t);
                while (stack.Count > 0)
                {
                    var u = stack.Pop();
                    outside |= u.V[0] >= n || u.V[1] >= n || u.V[2] >= n;
                    for (int i = 0; i < 3; i++)
                    {
                        var w = u.N[i];
                        if (w == null || u.C[i] || w.Region >= 0) continue;
                        w.Region = id;
                        stack.Push(w);
                    }
                }
                regions.Add(outside);
            }
            var ccw = new List<bool>();
            foreach (var (ring, _) in rings) ccw.Add(SignedArea(ring) > 0);
            foreach (var (a, b, r) in pieces)
            {
                if (!rings[r].Hole || !FindEdge(a, b, out var t, out var i)) continue;
                // t lies left of a->b when its edge runs a->b; a hole's inside is left of a
                // counter-clockwise ring's edges.
                bool tLeft = t.V[(i + 1) % 3] == a;
                var inside = tLeft == ccw[r] ? t : t.N[i];
                if (inside != null) regions[inside.Region] = true;
            }

            foreach (var t in tris)
            {
                if (regions[t.Region] || Orient(t.V[0], t.V[1], t.V[2]) <= 0) continue;
                result.Add(new Triangle(verts[t.V[0]], verts[t.V[1]], verts[t.V[2]]));
            }
            return result;
        }

        private static bool Finite(Vertex v) => v != null && double.IsFinite(v.X) && double.IsFinite(v.Y);
        private double X(int i) => verts[i].X;
        private double Y(int i) => verts[i].Y;

        /// <summary>Index of the point, merging it with an earlier one that (nearly) coincides.</summary>
        private int Index(Vertex v)
        {
            if (!Finite(v)) return -1;
            long gx = (long)Math.Floor(v.X / cell), gy = (long)Math.Floor(v.Y / cell);
            for (long x = gx - 1; x <= gx + 1; x++)
                for (long y = gy - 1; y <= gy + 1; y++)
                    if (grid.TryGetValue((x, y), out var list))
                        foreach (int i in list)
                            if (Math.Abs(X(i) - v.X) <= mergeEps && Math.Abs(Y(i) - v.Y) <= mergeEps) return i;
            if (!grid.TryGetValue((gx, gy), out var own)) grid[(gx, gy)] = own = new List<int>();
            own.Add(verts.Count);
            verts.Add(v);
            return verts.Count - 1;
        }

        private List<int> ConvexHull()
        {
            var idx = new List<int>();
            for (int i = 0; i < verts.Count; i++) idx.Add(i);
            idx.Sort((p, q) => verts[p].CompareTo(verts[q]));
            var hull = new List<int>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (int i in idx)
                {
                    while (hull.Count >= start + 2 && Orient(hull[hull.Count - 2], hull[hull.Count - 1], i) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(i);
                }
                hull.RemoveAt(hull.Count - 1);
                idx.Reverse();
            }
            return hull;
        }

        private double SignedArea(List<int> ring)
        {
            double s = 0;
            for (int k = 0; k < ring.Count; k++)
            {
                int a = ring[k], b = ring[(k + 1) % ring.Count];
                s += X(a) * Y(b) - X(b) * Y(a);
            }
            return s / 2;
        }

        private double Orient(int a, int b, int c) =>
            (X(b) - X(a)) * (Y(c) - Y(a)) - (Y(b) - Y(a)) * (X(c) - X(a));

        private bool BoxesMeet(int a, int b, int c, int d) =>
            Math.Max(X(a), X(b)) + mergeEps >= Math.Min(X(c), X(d)) && Math.Max(X(c), X(d)) + mergeEps >= Math.Min(X(a), X(b)) &&
            Math.Max(Y(a), Y(b)) + mergeEps >= Math.Min(Y(c), Y(d)) && Math.Max(Y(c), Y(d)) + mergeEps >= Math.Min(Y(a), Y(b));

        private bool Crosses(int a, int b, int c, int d)
        {
            double o1 = Orient(a, b, c), o2 = Orient(a, b, d), o3 = Orient(c, d, a), o4 = Orient(c, d, b);
            return (o1 > 0 && o2 < 0 || o1 < 0 && o2 > 0) && (o3 > 0 && o4 < 0 || o3 < 0 && o4 > 0);
        }

        /// <summary>True when d lies clearly inside the circle through the counter-clockwise a, b, c.</summary>
        private bool InCircle(int a, int b, int c, int d)
        {
            double adx = X(a) - X(d), ady = Y(a) - Y(d), bdx = X(b) - X(d), bdy = Y(b) - Y(d);
            double cdx = X(c) - X(d), cdy = Y(c) - Y(d);
            double al = adx * adx + ady * ady, bl = bdx * bdx + bdy * bdy, cl = cdx * cdx + cdy * cdy;
            double det = al * (bdx * cdy - cdx * bdy) + bl * (cdx * ady - adx * cdy) + cl * (adx * bdy - bdx * ady);
            double perm = al * (Math.Abs(bdx * cdy) + Math.Abs(cdx * bdy)) + bl * (Math.Abs(cdx * ady) + Math.Abs(adx * cdy))
                        + cl * (Math.Abs(adx * bdy) + Math.Abs(bdx * ady));
            return det > perm * 1e-12;
        }

        private void Set(Tri t, int a, int b, int c, Tri na, Tri nb, Tri nc, bool ca, bool cb, bool cc)
        {
            t.V[0] = a; t.V[1] = b; t.V[2] = c;
            corner[a] = corner[b] = corner[c] = t;
            t.N[0] = na; t.N[1] = nb; t.N[2] = nc;
            t.C[0] = ca; t.C[1] = cb; t.C[2] = cc;
        }

        /// <summary>Points each neighbour of t back at t and gives it t's constraint flag.</summary>
        private static void Relink(Tri t)
        {
            for (int i = 0; i < 3; i++)
            {
                var u = t.N[i];
                if (u == null) continue;
                int a = t.V[(i + 1) % 3], b = t.V[(i + 2) % 3];
                for (int k = 0; k < 3; k++)
                    if (u.V[k] != a && u.V[k] != b) { u.N[k] = t; u.C[k] = t.C[i]; }
            }
        }

        private static int Opposite(Tri u, Tri t)
        {
            for (int k = 0; k < 3; k++) if (u.N[k] == t) return k;
            throw new InvalidOperationException("broken mesh adjacency");
        }

        private void Insert(int p)
        {
            // Walk towards p from the newest triangle; if the walk stalls, look at every triangle.
            Tri best = Walk(tris[tris.Count - 1], p);
            var candidates = best != null ? new List<Tri> { best } : tris;
            best = null;
            int edge = 0;
            double bestMin = double.MinValue;
            foreach (var t in candidates)
            {
                double min = double.MaxValue;
                int arg = 0;
                for (int i = 0; i < 3; i++)
                {
                    int a = t.V[(i + 1) % 3], b = t.V[(i + 2) % 3];
                    double d = Orient(a, b, p) / Math.Sqrt((X(b) - X(a)) * (X(b) - X(a)) + (Y(b) - Y(a)) * (Y(b) - Y(a)));
                    if (d < min) { min = d; arg = i; }
                }
                if (min > bestMin) { bestMin = min; best = t; edge = arg; }
            }
            var work = new Stack<(Tri, int)>();
            if (bestMin > mergeEps * 1e-3)
            {
                // Inside: split into three.
                var t = best;
                int a = t.V[0], b = t.V[1], c = t.V[2];
                Tri na = t.N[0], nb = t.N[1], nc = t.N[2], t2 = new Tri(), t3 = new Tri();
                Set(t, p, b, c, na, t2, t3, false, false, false);
                Set(t2, p, c, a, nb, t3, t, false, false, false);
                Set(t3, p, a, b, nc, t, t2, false, false, false);
                tris.Add(t2); tris.Add(t3);
                foreach (var x in new[] { t, t2, t3 }) { Relink(x); work.Push((x, 0)); }
            }
            else
            {
                // On an edge: split the two triangles beside it into four.
                var t = best;
                var u = t.N[edge];
                int c = t.V[edge], a = t.V[(edge + 1) % 3], b = t.V[(edge + 2) % 3];
                int k = Opposite(u, t), d = u.V[k];
                Tri tOppA = t.N[(edge + 1) % 3], tOppB = t.N[(edge + 2) % 3];
                Tri uOppB = u.N[(k + 1) % 3], uOppA = u.N[(k + 2) % 3];
                Tri t2 = new Tri(), u2 = new Tri();
                Set(t, p, c, a, tOppB, u2, t2, false, false, false);
                Set(t2, p, b, c, tOppA, t, u, false, false, false);
                Set(u, p, d, b, uOppA, t2, u2, false, false, false);
                Set(u2, p, a, d, uOppB, u, t, false, false, false);
                tris.Add(t2); tris.Add(u2);
                foreach (var x in new[] { t, t2, u, u2 }) { Relink(x); work.Push((x, 0)); }
            }
            Legalize(work);
        }

        private Tri Walk(Tri t, int p)
        {
            for (int steps = 0; steps < 4 * tris.Count + 100; steps++)
            {
                Tri next = null;
                for (int k = 0; k < 3 && next == null; k++)
                {
                    int i = (k + steps) % 3;
                    if (t.N[i] != null && Orient(t.V[(i + 1) % 3], t.V[(i + 2) % 3], p) < 0) next = t.N[i];
                }
                if (next == null) return t;
                t = next;
            }
            return null;
        }

        /// <summary>Flips the edge opposite t.V[i]: (p, a, b) + (q, b, a) become (p, a, q) + (p, q, b).</summary>
        private Tri Flip(Tri t, int i)
        {
            var u = t.N[i];
            int k = Opposite(u, t);
            int p = t.V[i], a = t.V[(i + 1) % 3], b = t.V[(i + 2) % 3], q = u.V[k];
            Tri tA = t.N[(i + 1) % 3], tB = t.N[(i + 2) % 3], uB = u.N[(k + 1) % 3], uA = u.N[(k + 2) % 3];
            bool ctA = t.C[(i + 1) % 3], ctB = t.C[(i + 2) % 3], cuB = u.C[(k + 1) % 3], cuA = u.C[(k + 2) % 3];
            Set(t, p, a, q, uB, u, tB, cuB, false, ctB);
            Set(u, p, q, b, uA, tA, t, cuA, ctA, false);
            Relink(t);
            Relink(u);
            return u;
        }

        /// <summary>Lawson flips until every listed (and every touched) free edge is Delaunay.</summary>
        private void Legalize(Stack<(Tri, int)> work)
        {
            long budget = 200L * tris.Count + 100000;
            while (work.Count > 0 && budget-- > 0)
            {
                var (t, i) = work.Pop();
                var u = t.N[i];
                if (u == null || t.C[i]) continue;
                int p = t.V[i], a = t.V[(i + 1) % 3], b = t.V[(i + 2) % 3], q = u.V[Opposite(u, t)];
                if (!InCircle(p, a, b, q) || Orient(p, a, q) <= 0 || Orient(p, q, b) <= 0) continue;
                Flip(t, i);
                work.Push((t, 0)); work.Push((t, 2)); work.Push((u, 0)); work.Push((u, 1));
            }
        }

        /// <summary>Finds a triangle with edge a-b among the triangles around corner a.</summary>
        private bool FindEdge(int a, int b, out Tri tri, out int index)
        {
            var seen = new HashSet<Tri>();
            var stack = new Stack<Tri>();
            stack.Push(corner[a]);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t == null || !seen.Add(t)) continue;
                int j = t.V[0] == a ? 0 : t.V[1] == a ? 1 : 2;
                for (int k = 1; k < 3; k++)
                {
                    int i = (j + k) % 3;
                    if (t.V[3 - i - j] == b) { tri = t; index = i; return true; }
                    stack.Push(t.N[i]);
                }
            }
            tri = null;
            index = -1;
            return false;
        }

        /// <summary>Makes a-b a mesh edge by flipping the edges that cross it, then marks it.</summary>
        private void Recover(int a, int b)
        {
            if (FindEdge(a, b, out var e, out var j))
            {
                e.C[j] = true;
                Relink(e);
                return;
            }
            var queue = new Queue<(int, int)>();
            foreach (var t in tris)
                for (int i = 0; i < 3; i++)
                {
                    int x = t.V[(i + 1) % 3], y = t.V[(i + 2) % 3];
                    if (x < y && x != a && x != b && y != a && y != b && BoxesMeet(a, b, x, y) && Crosses(a, b, x, y))
                        queue.Enqueue((x, y));
                }
            long budget = 1000L + 50L * queue.Count * queue.Count;
            while (queue.Count > 0 && budget-- > 0)
            {
                var (x, y) = queue.Dequeue();
                if (!FindEdge(x, y, out var t, out var i) || t.N[i] == null || t.C[i]) continue;
                int p = t.V[i], q = t.N[i].V[Opposite(t.N[i], t)];
                if (Orient(p, t.V[(i + 1) % 3], q) > 0 && Orient(p, q, t.V[(i + 2) % 3]) > 0)
                {
                    Flip(t, i);
                    if (p != a && p != b && q != a && q != b && Crosses(a, b, p, q)) queue.Enqueue((p, q));
                }
                else queue.Enqueue((x, y));
            }
            if (FindEdge(a, b, out e, out j))
            {
                e.C[j] = true;
                Relink(e);
            }
        }
    }
}
