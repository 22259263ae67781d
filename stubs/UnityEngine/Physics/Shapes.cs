// Stand-in for the physics engine's collision geometry: the world shapes of colliders (round = sphere or
// capsule, box, triangle mesh), ray and sphere casts against them, overlaps, closest points.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal enum ShapeKind
    {
        None,
        Round,      // a sphere (p0 == p1) or a capsule: the points within radius of the segment p0-p1
        Box,        // an oriented box: center, unit axes, half extents
        Triangle,   // one triangle a, b, c (a piece of a mesh, both sides solid)
        Mesh        // triangles of a MeshCollider through its world matrix
    }

    internal struct Shape
    {
        public ShapeKind kind;
        public Vector3 p0, p1;
        public float radius;
        public Vector3 center, ax, ay, az, half;
        public Vector3 a, b, c;
        public TriangleTree tree;
        public Matrix4x4 toWorld;
        public Bounds bounds;

        public static Shape Round(Vector3 p0, Vector3 p1, float radius)
        {
            Shape s = new Shape { kind = ShapeKind.Round, p0 = p0, p1 = p1, radius = radius };
            s.bounds.SetMinMax(Vector3.Min(p0, p1) - Vector3.one * radius, Vector3.Max(p0, p1) + Vector3.one * radius);
            return s;
        }

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            Shape s = new Shape
            {
                kind = ShapeKind.Box, center = center, half = half,
                ax = rotation * Vector3.right, ay = rotation * Vector3.up, az = rotation * Vector3.forward
            };
            Vector3 e = new Vector3(
                Math.Abs(s.ax.x) * half.x + Math.Abs(s.ay.x) * half.y + Math.Abs(s.az.x) * half.z,
                Math.Abs(s.ax.y) * half.x + Math.Abs(s.ay.y) * half.y + Math.Abs(s.az.y) * half.z,
                Math.Abs(s.ax.z) * half.x + Math.Abs(s.ay.z) * half.y + Math.Abs(s.az.z) * half.z);
            s.bounds = new Bounds(center, e * 2f);
            return s;
        }

        // A box in the local space of a matrix (a mesh's bounds under its transform).
        public static Shape Box(Bounds local, Matrix4x4 toWorld)
        {
            Vector3 x = toWorld.MultiplyVector(Vector3.right), y = toWorld.MultiplyVector(Vector3.up), z = toWorld.MultiplyVector(Vector3.forward);
            Vector3 half = Vector3.Scale(local.extents, new Vector3(x.magnitude, y.magnitude, z.magnitude));
            Quaternion rotation = Quaternion.LookRotation(z.sqrMagnitude > 0f ? z : Vector3.forward, y.sqrMagnitude > 0f ? y : Vector3.up);
            return Box(toWorld.MultiplyPoint3x4(local.center), rotation, half);
        }

        public static Shape Triangle(Vector3 a, Vector3 b, Vector3 c)
        {
            Shape s = new Shape { kind = ShapeKind.Triangle, a = a, b = b, c = c };
            s.bounds.SetMinMax(Vector3.Min(a, Vector3.Min(b, c)), Vector3.Max(a, Vector3.Max(b, c)));
            return s;
        }

        public static Shape Mesh(TriangleTree tree, Matrix4x4 toWorld)
        {
            Shape s = new Shape { kind = ShapeKind.Mesh, tree = tree, toWorld = toWorld };
            s.bounds = Geometry.Transform(tree.Bounds, toWorld);
            return s;
        }

        public readonly Vector3 Center => kind switch
        {
            ShapeKind.Round => (p0 + p1) * 0.5f,
            ShapeKind.Box => center,
            ShapeKind.Triangle => (a + b + c) / 3f,
            _ => bounds.center
        };

        // The radius of a sphere that fits inside the shape (how far it may move in a step without a sweep).
        public readonly float InnerRadius => kind switch
        {
            ShapeKind.Round => radius,
            ShapeKind.Box => Math.Min(half.x, Math.Min(half.y, half.z)),
            _ => Math.Min(bounds.extents.x, Math.Min(bounds.extents.y, bounds.extents.z))
        };

        public readonly Vector3 Corner(int i) => center + ax * ((i & 1) != 0 ? half.x : -half.x)
                                                + ay * ((i & 2) != 0 ? half.y : -half.y)
                                                + az * ((i & 4) != 0 ? half.z : -half.z);

        public readonly bool ContainsInBox(Vector3 p, float tolerance)
        {
            Vector3 d = p - center;
            return Math.Abs(Vector3.Dot(d, ax)) <= half.x + tolerance && Math.Abs(Vector3.Dot(d, ay)) <= half.y + tolerance
                && Math.Abs(Vector3.Dot(d, az)) <= half.z + tolerance;
        }

        public readonly Vector3 ClosestPointOnBox(Vector3 p)
        {
            Vector3 d = p - center;
            return center + ax * Mathf.Clamp(Vector3.Dot(d, ax), -half.x, half.x)
                          + ay * Mathf.Clamp(Vector3.Dot(d, ay), -half.y, half.y)
                          + az * Mathf.Clamp(Vector3.Dot(d, az), -half.z, half.z);
        }

        // Triangles of a mesh (in world space) whose bounds meet a world box.
        public readonly List<Shape> TrianglesIn(Bounds world)
        {
            List<Shape> result = new List<Shape>();
            List<int> ids = Geometry.Scratch();
            tree.Overlap(Geometry.Transform(world, Geometry.Inverse(toWorld)), ids);
            foreach (int t in ids)
            {
                tree.GetTriangle(t, out Vector3 a, out Vector3 b, out Vector3 c);
                result.Add(Triangle(toWorld.MultiplyPoint3x4(a), toWorld.MultiplyPoint3x4(b), toWorld.MultiplyPoint3x4(c)));
            }
            return result;
        }

        // ---- Queries ----

        // The first entry of a ray (unit direction) into the shape within maxDistance; a ray that starts
        // inside a solid shape does not hit it. Meshes are hit on both sides of their triangles.
        public readonly bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (!Geometry.RayBounds(origin, dir, bounds, maxDistance, out _, out float exit)) return false;
            switch (kind)
            {
                case ShapeKind.Round:
                    if (!Geometry.RayCapsule(origin, dir, p0, p1, radius, out distance)) return false;
                    normal = (origin + dir * distance - Geometry.ClosestOnSegment(origin + dir * distance, p0, p1)).normalized;
                    return distance <= maxDistance;
                case ShapeKind.Box:
                    return Geometry.RayBox(origin, dir, this, 0f, out distance, out normal) && distance <= maxDistance;
                case ShapeKind.Triangle:
                    if (!Geometry.RayTriangle(origin, dir, a, b, c, out distance) || distance > maxDistance) return false;
                    normal = Geometry.FacingNormal(a, b, c, -dir);
                    return true;
                // Mesh triangles are hit from either face here, and the returned normal is flipped
                // to face back along the ray. Unity's own mesh colliders ignore a triangle hit
                // from its back face by default, while Physics.queriesHitBackfaces is off.
                case ShapeKind.Mesh:
                {
                    // Through the mesh's local space, up to a little past the far side of its bounds.
                    float end = Math.Min(exit + 1e-3f * (1f + bounds.extents.magnitude), maxDistance);
                    Matrix4x4 toLocal = Geometry.Inverse(toWorld);
                    Vector3 localFrom = toLocal.MultiplyPoint3x4(origin);
                    Vector3 localStep = toLocal.MultiplyPoint3x4(origin + dir * end) - localFrom;
                    if (!tree.Raycast(localFrom, localStep, out float t, out int tri)) return false;
                    distance = t * end;
                    tree.GetTriangle(tri, out Vector3 la, out Vector3 lb, out Vector3 lc);
                    normal = Geometry.FacingNormal(toWorld.MultiplyPoint3x4(la), toWorld.MultiplyPoint3x4(lb), toWorld.MultiplyPoint3x4(lc), -dir);
                    return true;
                }
            }
            return false;
        }

        // The first touch of a sphere moving from origin along dir (unit) within maxDistance. A sphere that
        // overlaps the shape at its start is reported by startsInside and no distance.
        public readonly bool SphereCast(Vector3 origin, float r, Vector3 dir, float maxDistance, out float distance, out Vector3 normal, out Vector3 point, out bool startsInside)
        {
            distance = 0f;
            normal = Vector3.zero;
            point = Vector3.zero;
            startsInside = false;
            Bounds swept = bounds;
            swept.extents += Vector3.one * r;
            if (!Geometry.RayBounds(origin, dir, swept, maxDistance, out _, out _)) return false;
            if (OverlapsSphere(origin, r))
            {
                startsInside = true;
                return true;
            }
            float best = float.PositiveInfinity;
            switch (kind)
            {
                case ShapeKind.Round:
                    if (Geometry.RayCapsule(origin, dir, p0, p1, radius + r, out float t))
                    {
                        best = t;
                        Vector3 at = origin + dir * t;
                        normal = (at - Geometry.ClosestOnSegment(at, p0, p1)).normalized;
                        point = at - normal * r;
                    }
                    break;
                case ShapeKind.Box:
                    if (Geometry.RayBox(origin, dir, this, r, out float tb, out Vector3 nb))
                    {
                        best = tb;
                        normal = nb;
                        point = ClosestPointOnBox(origin + dir * tb);
                    }
                    break;
                case ShapeKind.Triangle:
                    Geometry.SweepSphereTriangle(origin, dir, r, a, b, c, ref best, ref normal, ref point);
                    break;
                case ShapeKind.Mesh:
                {
                    Bounds path = new Bounds(origin, Vector3.one * (2f * r));
                    path.Encapsulate(new Bounds(origin + dir * Math.Min(maxDistance, Geometry.Far(origin, bounds)), Vector3.one * (2f * r)));
                    foreach (Shape tri in TrianglesIn(path))
                        Geometry.SweepSphereTriangle(origin, dir, r, tri.a, tri.b, tri.c, ref best, ref normal, ref point);
                    break;
                }
            }
            if (best > maxDistance) return false;
            distance = best;
            return true;
        }

        public readonly bool OverlapsSphere(Vector3 p, float r)
        {
            Bounds grown = bounds;
            grown.extents += Vector3.one * r;
            if (!grown.Contains(p)) return false;
            switch (kind)
            {
                case ShapeKind.Round:
                    return (p - Geometry.ClosestOnSegment(p, p0, p1)).sqrMagnitude <= (radius + r) * (radius + r);
                case ShapeKind.Box:
                    return (p - ClosestPointOnBox(p)).sqrMagnitude <= r * r;
                case ShapeKind.Triangle:
                    return (p - Geometry.ClosestOnTriangle(p, a, b, c)).sqrMagnitude <= r * r;
                case ShapeKind.Mesh:
                {
                    foreach (Shape tri in TrianglesIn(new Bounds(p, Vector3.one * (2f * r))))
                        if ((p - Geometry.ClosestOnTriangle(p, tri.a, tri.b, tri.c)).sqrMagnitude <= r * r) return true;
                    return false;
                }
            }
            return false;
        }

        // The nearest point of a solid shape (the point itself when inside); of a mesh, its bounds box.
        public readonly Vector3 ClosestPoint(Vector3 p)
        {
            switch (kind)
            {
                case ShapeKind.Round:
                {
                    Vector3 q = Geometry.ClosestOnSegment(p, p0, p1);
                    Vector3 d = p - q;
                    return d.sqrMagnitude <= radius * radius ? p : q + d.normalized * radius;
                }
                case ShapeKind.Box:
                    return ClosestPointOnBox(p);
                case ShapeKind.Triangle:
                    return Geometry.ClosestOnTriangle(p, a, b, c);
                case ShapeKind.Mesh:
                    return Box(tree.Bounds, toWorld).ClosestPointOnBox(p);
            }
            return p;
        }
    }

    // A bounding volume hierarchy over boxes (of triangles, of colliders): what a ray or a box may meet.
    internal sealed class BoundsTree
    {
        const int LeafSize = 4;

        struct Node
        {
            public Vector3 min, max;
            public int first, count;   // leaf: items [first, first+count) of Items; inner (count 0): children first and right
            public int right;
        }

        readonly List<Node> m_Nodes = new List<Node>();
        readonly Vector3[] m_Min, m_Max;
        [ThreadStatic] static int[] s_Stack;

        // The items in tree order.
        public readonly int[] Items;

        public BoundsTree(Vector3[] min, Vector3[] max)
        {
            m_Min = min;
            m_Max = max;
            Items = new int[min.Length];
            for (int i = 0; i < Items.Length; i++) Items[i] = i;
            if (Items.Length > 0) Build(0, Items.Length);
        }

        public Bounds Bounds
        {
            get
            {
                Bounds b = default;
                if (m_Nodes.Count > 0) b.SetMinMax(m_Nodes[0].min, m_Nodes[0].max);
                return b;
            }
        }

        int Build(int start, int end)
        {
            int index = m_Nodes.Count;
            m_Nodes.Add(default);
            Vector3 min = Vector3.positiveInfinity, max = -Vector3.positiveInfinity;
            Vector3 cmin = min, cmax = max;
            for (int i = start; i < end; i++)
            {
                int t = Items[i];
                min = Vector3.Min(min, m_Min[t]);
                max = Vector3.Max(max, m_Max[t]);
                Vector3 c = (m_Min[t] + m_Max[t]) * 0.5f;
                cmin = Vector3.Min(cmin, c);
                cmax = Vector3.Max(cmax, c);
            }
            Node node = new Node { min = min, max = max, first = start, count = end - start };
            if (end - start > LeafSize)
            {
                Vector3 extent = cmax - cmin;
                int axis = extent.x >= extent.y && extent.x >= extent.z ? 0 : extent.y >= extent.z ? 1 : 2;
                float[] keys = new float[end - start];
                int[] part = new int[end - start];
                Array.Copy(Items, start, part, 0, part.Length);
                for (int i = 0; i < part.Length; i++) keys[i] = m_Min[part[i]][axis] + m_Max[part[i]][axis];
                Array.Sort(keys, part);
                Array.Copy(part, 0, Items, start, part.Length);
                int mid = (start + end) / 2;
                node.first = Build(start, mid);
                node.right = Build(mid, end);
                node.count = 0;
            }
            m_Nodes[index] = node;
            return index;
        }

        int[] Stack()
        {
            if (s_Stack == null || s_Stack.Length < m_Nodes.Count + 1) s_Stack = new int[Math.Max(64, m_Nodes.Count + 1)];
            return s_Stack;
        }

        // Visits the items whose boxes the ray (unit direction) meets within reach; visit may shorten the reach.
        public void Raycast(Vector3 origin, Vector3 dir, float reach, RayVisitor visit)
        {
            if (m_Nodes.Count == 0) return;
            int[] stack = Stack();
            int top = 0;
            stack[top++] = 0;
            while (top > 0)
            {
                Node node = m_Nodes[stack[--top]];
                if (!Geometry.RayBox(origin, dir, node.min, node.max, reach)) continue;
                if (node.count == 0)
                {
                    stack[top++] = node.first;
                    stack[top++] = node.right;
                    continue;
                }
                for (int i = node.first; i < node.first + node.count; i++)
                    if (Geometry.RayBox(origin, dir, m_Min[Items[i]], m_Max[Items[i]], reach))
                        visit(Items[i], ref reach);
            }
        }

        public delegate void RayVisitor(int item, ref float reach);

        // The items whose boxes meet a box.
        public void Overlap(Vector3 min, Vector3 max, List<int> result)
        {
            result.Clear();
            if (m_Nodes.Count == 0) return;
            int[] stack = Stack();
            int top = 0;
            stack[top++] = 0;
            while (top > 0)
            {
                Node node = m_Nodes[stack[--top]];
                if (!Geometry.Meet(node.min, node.max, min, max)) continue;
                if (node.count == 0)
                {
                    stack[top++] = node.first;
                    stack[top++] = node.right;
                    continue;
                }
                for (int i = node.first; i < node.first + node.count; i++)
                    if (Geometry.Meet(m_Min[Items[i]], m_Max[Items[i]], min, max)) result.Add(Items[i]);
            }
        }
    }

    // The triangles of a mesh (in the mesh's own space) in a bounding volume hierarchy.
    internal sealed class TriangleTree
    {
        readonly Vector3[] m_Vertices;
        readonly int[] m_Triangles;
        readonly BoundsTree m_Tree;

        public Bounds Bounds => m_Tree.Bounds;
        public int TriangleCount => m_Triangles.Length / 3;

        public TriangleTree(Vector3[] vertices, int[] triangles)
        {
            m_Vertices = vertices;
            m_Triangles = triangles;
            int count = triangles.Length / 3;
            Vector3[] min = new Vector3[count], max = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                GetTriangle(i, out Vector3 a, out Vector3 b, out Vector3 c);
                min[i] = Vector3.Min(a, Vector3.Min(b, c));
                max[i] = Vector3.Max(a, Vector3.Max(b, c));
            }
            m_Tree = new BoundsTree(min, max);
        }

        public void GetTriangle(int t, out Vector3 a, out Vector3 b, out Vector3 c)
        {
            a = m_Vertices[m_Triangles[3 * t]];
            b = m_Vertices[m_Triangles[3 * t + 1]];
            c = m_Vertices[m_Triangles[3 * t + 2]];
        }

        // The nearest triangle along origin + step * t, t in [0, 1].
        public bool Raycast(Vector3 origin, Vector3 step, out float t, out int triangle)
        {
            t = 1f;
            triangle = -1;
            float length = step.magnitude;
            if (length <= 0f) return false;
            Vector3 dir = step / length;
            int found = -1;
            m_Tree.Raycast(origin, dir, length, (int i, ref float reach) =>
            {
                GetTriangle(i, out Vector3 a, out Vector3 b, out Vector3 c);
                if (Geometry.RayTriangle(origin, dir, a, b, c, out float d) && d <= reach)
                {
                    reach = d;
                    found = i;
                }
            });
            if (found < 0) return false;
            triangle = found;
            GetTriangle(found, out Vector3 ta, out Vector3 tb, out Vector3 tc);
            Geometry.RayTriangle(origin, dir, ta, tb, tc, out float dist);
            t = dist / length;
            return true;
        }

        public void Overlap(Bounds box, List<int> result) => m_Tree.Overlap(box.min, box.max, result);
    }

    internal static class Geometry
    {
        [ThreadStatic] static List<int> s_Ids;

        public static List<int> Scratch() => s_Ids ??= new List<int>();

        // A transform's local-to-world matrix (positions, rotations and scales down its parents).
        public static Matrix4x4 LocalToWorld(Transform t)
        {
            Matrix4x4 local = Matrix4x4.TRS(t.m_LocalPosition, t.m_LocalRotation, t.m_LocalScale);
            return t.m_Parent == null ? local : Multiply(LocalToWorld(t.m_Parent), local);
        }

        // Product of two affine matrices.
        public static Matrix4x4 Multiply(in Matrix4x4 a, in Matrix4x4 b) => new Matrix4x4
        {
            m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20, m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21,
            m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22, m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03,
            m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20, m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21,
            m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22, m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13,
            m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20, m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21,
            m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22, m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23,
            m33 = 1f
        };

        // Inverse of an affine matrix.
        public static Matrix4x4 Inverse(in Matrix4x4 m)
        {
            float c00 = m.m11 * m.m22 - m.m12 * m.m21, c01 = m.m02 * m.m21 - m.m01 * m.m22, c02 = m.m01 * m.m12 - m.m02 * m.m11;
            float c10 = m.m12 * m.m20 - m.m10 * m.m22, c11 = m.m00 * m.m22 - m.m02 * m.m20, c12 = m.m02 * m.m10 - m.m00 * m.m12;
            float c20 = m.m10 * m.m21 - m.m11 * m.m20, c21 = m.m01 * m.m20 - m.m00 * m.m21, c22 = m.m00 * m.m11 - m.m01 * m.m10;
            float det = m.m00 * c00 + m.m01 * c10 + m.m02 * c20;
            if (Math.Abs(det) < 1e-30f) return Matrix4x4.zero;
            float k = 1f / det;
            Matrix4x4 r = new Matrix4x4
            {
                m00 = c00 * k, m01 = c01 * k, m02 = c02 * k,
                m10 = c10 * k, m11 = c11 * k, m12 = c12 * k,
                m20 = c20 * k, m21 = c21 * k, m22 = c22 * k,
                m33 = 1f
            };
            r.m03 = -(r.m00 * m.m03 + r.m01 * m.m13 + r.m02 * m.m23);
            r.m13 = -(r.m10 * m.m03 + r.m11 * m.m13 + r.m12 * m.m23);
            r.m23 = -(r.m20 * m.m03 + r.m21 * m.m13 + r.m22 * m.m23);
            return r;
        }

        public static Bounds Transform(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center);
            Vector3 e = b.extents;
            Vector3 x = m.MultiplyVector(new Vector3(e.x, 0f, 0f)), y = m.MultiplyVector(new Vector3(0f, e.y, 0f)), z = m.MultiplyVector(new Vector3(0f, 0f, e.z));
            Vector3 ext = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
            return new Bounds(c, ext * 2f);
        }

        // How far along any ray from origin the far side of a box can be.
        public static float Far(Vector3 origin, Bounds b) => (b.center - origin).magnitude + b.extents.magnitude;

        public static bool Meet(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax) =>
            aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;

        // Whether a ray (unit direction) meets a box within reach.
        public static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float reach)
        {
            float enter = 0f, exit = reach;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < min[i] || oi > max[i]) return false;
                    continue;
                }
                float inv = 1f / di;
                float t1 = (min[i] - oi) * inv, t2 = (max[i] - oi) * inv;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) enter = t1;
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            return true;
        }

        // Slab test of a ray (unit direction) against a box: the entry and exit distances within [0, maxDistance].
        public static bool RayBounds(Vector3 o, Vector3 d, Bounds b, float maxDistance, out float enter, out float exit)
        {
            enter = 0f;
            exit = maxDistance;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float inv = 1f / d[i];
                float t1 = (min[i] - o[i]) * inv, t2 = (max[i] - o[i]) * inv;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) enter = t1;
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            return true;
        }

        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        // The closest points of two segments p1-q1 and p2-q2.
        public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f) { s = t = 0f; }
            else if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // The point of triangle abc nearest to p, by the region of p against its vertices and edges.
        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / (d4 - d3 + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // The unit normal of triangle abc on the side that faces the given direction.
        public static Vector3 FacingNormal(Vector3 a, Vector3 b, Vector3 c, Vector3 toward)
        {
            Vector3 n = Vector3.Cross(b - a, c - a).normalized;
            return Vector3.Dot(n, toward) < 0f ? -n : n;
        }

        // Ray (unit direction) against a triangle, either side; distance >= 0.
        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        // Ray (unit direction) against a capsule (a sphere when p0 == p1); false when the origin is inside.
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 p0, Vector3 p1, float r, out float t)
        {
            t = 0f;
            Vector3 ba = p1 - p0, oa = o - p0;
            float baba = ba.sqrMagnitude;
            if ((o - ClosestOnSegment(o, p0, p1)).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = oa.sqrMagnitude;
                float qa = baba - bard * bard;
                if (qa > 1e-9f * baba)
                {
                    float qb = baba * rdoa - baoa * bard;
                    float qc = baba * oaoa - baoa * baoa - r * r * baba;
                    float h = qb * qb - qa * qc;
                    if (h < 0f) return false;
                    float tc = (-qb - (float)Math.Sqrt(h)) / qa;
                    float y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba) best = tc;
                }
            }
            if (RaySphere(o, d, p0, r, out float t0) && t0 < best) best = t0;
            if (baba > 1e-12f && RaySphere(o, d, p1, r, out float t1) && t1 < best) best = t1;
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            return true;
        }

        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        // Ray (unit direction) against a box grown by margin; false when the origin is inside.
        public static bool RayBox(Vector3 o, Vector3 d, in Shape box, float margin, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 rel = o - box.center;
            Vector3 lo = new Vector3(Vector3.Dot(rel, box.ax), Vector3.Dot(rel, box.ay), Vector3.Dot(rel, box.az));
            Vector3 ld = new Vector3(Vector3.Dot(d, box.ax), Vector3.Dot(d, box.ay), Vector3.Dot(d, box.az));
            Vector3 h = box.half + Vector3.one * margin;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < -h[i] || lo[i] > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > enter) { enter = t1; axis = i; sign = s; }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            if (axis < 0 || enter < 0f) return false;
            t = enter;
            normal = (axis == 0 ? box.ax : axis == 1 ? box.ay : box.az) * sign;
            return true;
        }

        // A sphere of radius r sweeping along a ray against a triangle: its face, then its edges and corners.
        public static void SweepSphereTriangle(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, Vector3 c, ref float best, ref Vector3 normal, ref Vector3 point)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            if (n.sqrMagnitude < 1e-18f) return;
            n.Normalize();
            float dist = Vector3.Dot(o - a, n);
            if (dist < 0f) { n = -n; dist = -dist; }
            float approach = -Vector3.Dot(d, n);
            if (approach > 1e-9f && dist >= r)
            {
                float t = (dist - r) / approach;
                Vector3 touch = o + d * t - n * r;
                if (t < best && (touch - ClosestOnTriangle(touch, a, b, c)).sqrMagnitude < 1e-8f)
                {
                    best = t;
                    normal = n;
                    point = touch;
                    return;
                }
            }
            EdgeSweep(o, d, r, a, b, ref best, ref normal, ref point);
            EdgeSweep(o, d, r, b, c, ref best, ref normal, ref point);
            EdgeSweep(o, d, r, c, a, ref best, ref normal, ref point);
        }

        static void EdgeSweep(Vector3 o, Vector3 d, float r, Vector3 e0, Vector3 e1, ref float best, ref Vector3 normal, ref Vector3 point)
        {
            if (!RayCapsule(o, d, e0, e1, r, out float t) || t >= best) return;
            Vector3 at = o + d * t;
            best = t;
            point = ClosestOnSegment(at, e0, e1);
            normal = (at - point).normalized;
        }
    }
}
