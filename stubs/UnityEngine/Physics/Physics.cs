// Stand-in for UnityEngine.Physics and RaycastHit: ray casts, sphere casts and overlaps against the live, enabled
// colliders of the loaded scenes (triggers included, as by default), filtered by layer mask; gravity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        Vector3 m_Point;
        Vector3 m_Normal;
        float m_Distance;
        Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point
        {
            get => m_Point;
            set => m_Point = value;
        }

        public Vector3 normal
        {
            get => m_Normal;
            set => m_Normal = value;
        }

        public float distance
        {
            get => m_Distance;
            set => m_Distance = value;
        }

        public Collider collider => m_Collider;

        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        // The hit body's transform, or the collider's when it has no body.
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly Vector3 s_DefaultGravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity { get; set; } = s_DefaultGravity;

        /// <summary>
        /// Not a member of Unity's Physics: it sets gravity back to its starting value of (0,
        /// -9.81, 0).
        /// </summary>
        internal static void Reset() => gravity = s_DefaultGravity;

        // Colliders that queries see: live, enabled, on a layer of the mask.
        static List<Collider> Candidates(int layerMask)
        {
            List<Component> live = Lifecycle.Live(typeof(Collider));
            List<Collider> result = new List<Collider>();
            for (int i = 0; i < live.Count; i++)
            {
                Collider c = (Collider)live[i];
                if (c != null && c.Active && (layerMask & (1 << c.gameObject.layer)) != 0) result.Add(c);
            }
            return result;
        }

        // ---- Raycasts ----

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) =>
            Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        // The nearest hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Nearest(RaycastHits(origin, direction, maxDistance, layerMask), out hitInfo);

        // Every collider on the ray (one hit each, the nearest on it), in no particular order.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            RaycastHits(origin, direction, maxDistance, layerMask).ToArray();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) =>
            RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) =>
            Fill(RaycastHits(origin, direction, maxDistance, layerMask), results);

        static List<RaycastHit> RaycastHits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-20f || !(maxDistance > 0f)) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask))
            {
                ref readonly Shape shape = ref c.QueryShape;
                if (shape.kind != ShapeKind.None && shape.Raycast(origin, dir, maxDistance, out float distance, out Vector3 normal))
                    hits.Add(new RaycastHit(c, origin + dir * distance, normal, distance));
            }
            return hits;
        }

        // ---- Sphere casts ----

        // The nearest hit; colliders that the sphere overlaps at its start are not reported.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Nearest(SphereCastHits(origin, radius, direction, maxDistance, layerMask, false), out hitInfo);

        // Colliders that the sphere overlaps at its start are reported at distance 0, point zero, the normal
        // against the sweep.
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) =>
            Fill(SphereCastHits(origin, radius, direction, maxDistance, layerMask, true), results);

        static List<RaycastHit> SphereCastHits(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, bool withStartOverlaps)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-20f || !(maxDistance >= 0f)) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask))
            {
                ref readonly Shape shape = ref c.QueryShape;
                if (shape.kind == ShapeKind.None || !shape.SphereCast(origin, radius, dir, maxDistance, out float distance, out Vector3 normal, out Vector3 point, out bool inside))
                    continue;
                if (!inside)
                    hits.Add(new RaycastHit(c, point, normal, distance));
                else if (withStartOverlaps)
                    hits.Add(new RaycastHit(c, Vector3.zero, -dir, 0f));
            }
            return hits;
        }

        // ---- Overlaps ----

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Overlapping(position, radius, layerMask).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            List<Collider> found = Overlapping(position, radius, layerMask);
            int count = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, count);
            return count;
        }

        static List<Collider> Overlapping(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = Candidates(layerMask);
            found.RemoveAll(c =>
            {
                ref readonly Shape shape = ref c.QueryShape;
                return shape.kind == ShapeKind.None || !shape.OverlapsSphere(position, radius);
            });
            return found;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit nearest)
        {
            nearest = default;
            for (int i = 0; i < hits.Count; i++)
                if (i == 0 || hits[i].distance < nearest.distance) nearest = hits[i];
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }
    }
}
