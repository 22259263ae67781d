// Stand-in for the physics engine's step: each fixed step it integrates the bodies, sweeps fast ones so they
// cannot pass through thin surfaces, finds where colliders meet, stops bodies at the surfaces (impulses with
// friction, then a push out), and sends the collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Headless;

namespace UnityEngine
{
    /// <summary>
    /// Runs each physics step from Player.PhysicsStep, and keeps in s_Touching the pairs from the
    /// last step until Player.Resetting clears them. It gathers the live rigidbodies and active
    /// colliders, integrates velocities and then poses, pulls fast bodies back by a sphere sweep,
    /// and refreshes their shapes. It then pairs each body's colliders with the static ones and
    /// with those of bodies later in the list. Sequential impulses and a separate push solve those
    /// pairs. Enter, Stay and Exit messages come from comparing the new pairs with s_Touching, and
    /// are queued and sent only after every body has been updated.
    /// </summary>
    internal static class Simulation
    {
        /// <summary>
        /// Every step uses ten solver passes; Unity takes its count from
        /// Physics.defaultSolverIterations or a body's solverIterations, which this stub does not
        /// read.
        /// </summary>
        const int Iterations = 10;
        /// <summary>
        /// One friction coefficient serves every contact, and the solver adds no restitution, so
        /// nothing bounces; Unity combines friction and bounciness from the two colliders' physic
        /// materials.
        /// </summary>
        const float Friction = 0.6f;
        const float Slop = 0.01f;
        const float Margin = 0.01f;     // shapes this close count as touching (their contacts hold them apart)
        const float Correction = 0.5f;
        const int MaxContactsPerPair = 8;

        struct Entry
        {
            public Collider collider;
            public Rigidbody body;
            public Shape shape;
        }

        struct Contact
        {
            public Vector3 point, normal;
            public float depth;
        }

        sealed class Pair
        {
            public Collider a, b;           // a belongs to a body; normals point from b to a
            public Rigidbody bodyA, bodyB;
            public bool trigger;
            public readonly List<Contact> contacts = new List<Contact>();
            public Vector3 relativeVelocity; // b's less a's, before the solve
            public Vector3 impulseOnA;
        }

        sealed class SolverContact
        {
            public Pair pair;
            public Vector3 point, normal, rA, rB;
            public float normalMass, accumulated, bias, gap, pushAccumulated;
            public Vector3 friction;
        }

        // The pairs that touched in the last step, by their colliders.
        static Dictionary<(Collider, Collider), Pair> s_Touching = new Dictionary<(Collider, Collider), Pair>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Player.PhysicsStep += Step;
            Player.Resetting += () =>
            {
                s_Touching.Clear();
                Physics.Reset();
            };
        }

        // Layers that do not meet (the project's collision matrix): parts that break off an aircraft and the
        // stores it carries start inside its colliders.
        static readonly int s_Debris = LayerMask.NameToLayer("Debris"), s_Aircraft = LayerMask.NameToLayer("Aircraft"), s_Weapon = LayerMask.NameToLayer("Weapon");

        /// <summary>
        /// Only these three layer pairs are kept apart here; Unity reads the collision matrix from
        /// the project's physics settings and from Physics.IgnoreLayerCollision calls.
        /// </summary>
        static bool LayersCollide(int x, int y)
        {
            bool Is(int a, int b) => (x == a && y == b) || (x == b && y == a);
            return !(Is(s_Debris, s_Aircraft) || Is(s_Debris, s_Debris) || Is(s_Weapon, s_Aircraft));
        }

        internal static void Step(float dt)
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (Component c in Lifecycle.Live(typeof(Rigidbody)))
                if (c != null && !c.m_Destroyed) bodies.Add((Rigidbody)c);
            if (bodies.Count == 0 && s_Touching.Count == 0) return;

            List<Entry> statics = new List<Entry>();
            Dictionary<Rigidbody, List<Entry>> byBody = new Dictionary<Rigidbody, List<Entry>>();
            foreach (Component c in Lifecycle.Live(typeof(Collider)).ToArray())
            {
                Collider col = (Collider)c;
                if (col == null || !col.Active) continue;
                Rigidbody body = col.attachedRigidbody;
                Entry e = new Entry { collider = col, body = body, shape = body != null ? col.GetShape(true) : col.QueryShape };
                if (e.shape.kind == ShapeKind.None) continue;
                if (body == null) statics.Add(e);
                else
                {
                    if (!byBody.TryGetValue(body, out List<Entry> list)) byBody[body] = list = new List<Entry>();
                    list.Add(e);
                }
            }

            foreach (Rigidbody body in bodies)
            {
                List<Collider> solid = new List<Collider>();
                if (byBody.TryGetValue(body, out List<Entry> own))
                    foreach (Entry e in own)
                        if (!e.collider.isTrigger) solid.Add(e.collider);
                body.BeginStep(solid);
                body.IntegrateVelocity(dt);
            }

            foreach (Rigidbody body in bodies)
            {
                if (!body.Dynamic) continue;
                body.IntegratePose(dt, out Vector3 move);
                if (byBody.TryGetValue(body, out List<Entry> own))
                    Sweep(body, own, move, statics, byBody);
            }

            // The bodies' shapes where they are now.
            List<Rigidbody> order = new List<Rigidbody>(byBody.Keys);
            foreach (Rigidbody body in order)
            {
                List<Entry> list = byBody[body];
                for (int i = 0; i < list.Count; i++)
                {
                    Entry e = list[i];
                    e.shape = e.collider.GetShape(true);
                    list[i] = e;
                }
            }

            List<Pair> pairs = FindPairs(order, byBody, statics);
            Solve(pairs, dt);
            foreach (Rigidbody body in bodies)
            {
                body.ApplyPush(dt);
                body.ApplyConstraints();
            }
            SendMessages(pairs);
        }

        // ---- Sweeps ----

        // A body that moves further in a step than its thinnest collider is thick is swept from where it was,
        // each collider as a sphere inside it; it stops where the first one meets another collider.
        static void Sweep(Rigidbody body, List<Entry> own, Vector3 move, List<Entry> statics, Dictionary<Rigidbody, List<Entry>> byBody)
        {
            float distance = move.magnitude;
            float inner = float.PositiveInfinity;
            Bounds path = default;
            bool any = false;
            foreach (Entry e in own)
            {
                if (e.collider.isTrigger) continue;
                inner = Math.Min(inner, e.shape.InnerRadius);
                Bounds b = e.shape.bounds;
                if (!any) { path = b; any = true; }
                else path.Encapsulate(b);
            }
            // Any dynamic body that moves more than half its thinnest solid collider's inner
            // radius in a step is swept, whatever its collision detection mode; in Unity only
            // bodies set to a continuous mode are swept. The sweep only moves the position back
            // and leaves the velocity as it was.
            if (!any || distance <= 0.5f * inner) return;
            path.Encapsulate(new Bounds(path.center + move, path.size));

            Vector3 dir = move / distance;
            float best = distance;
            foreach (Entry e in own)
            {
                if (e.collider.isTrigger) continue;
                Vector3 from = e.shape.Center;
                float r = Math.Max(0.9f * e.shape.InnerRadius, 0.005f);
                void Against(Entry o)
                {
                    if (o.collider.isTrigger || !o.shape.bounds.Intersects(path) || !Meet(e.collider, o.collider)) return;
                    if (o.shape.SphereCast(from, r, dir, best, out float t, out _, out _, out bool inside) && !inside && t < best)
                        best = t;
                }
                foreach (Entry o in statics) Against(o);
                foreach (var other in byBody)
                    if (other.Key != body)
                        foreach (Entry o in other.Value) Against(o);
            }
            if (best < distance)
                body.transform.position -= dir * (distance - best);
        }

        static bool Meet(Collider x, Collider y) => LayersCollide(x.gameObject.layer, y.gameObject.layer);

        // ---- Contacts ----

        static List<Pair> FindPairs(List<Rigidbody> order, Dictionary<Rigidbody, List<Entry>> byBody, List<Entry> statics)
        {
            List<Pair> pairs = new List<Pair>();
            for (int i = 0; i < order.Count; i++)
            {
                Rigidbody body = order[i];
                List<Entry> own = byBody[body];
                Bounds reach = own[0].shape.bounds;
                foreach (Entry e in own) reach.Encapsulate(e.shape.bounds);
                reach.extents += Vector3.one * Slop;

                void Against(Entry o)
                {
                    if (!o.shape.bounds.Intersects(reach)) return;
                    foreach (Entry e in own)
                        Test(e, o, pairs);
                }
                foreach (Entry o in statics) Against(o);
                for (int j = i + 1; j < order.Count; j++)
                    foreach (Entry o in byBody[order[j]]) Against(o);
            }
            return pairs;
        }

        static void Test(Entry e, Entry o, List<Pair> pairs)
        {
            bool trigger = e.collider.isTrigger || o.collider.isTrigger;
            if (!trigger && !e.body.Dynamic && (o.body == null || !o.body.Dynamic)) return;
            if (!e.shape.bounds.Intersects(o.shape.bounds) || !Meet(e.collider, o.collider)) return;

            Pair pair = new Pair { a = e.collider, b = o.collider, bodyA = e.body, bodyB = o.body, trigger = trigger };
            if (trigger)
            {
                // Overlap of the two shapes: a body-side box or round against the other.
                if (!Overlaps(e.shape, o.shape, e.body.m_StepStart)) return;
            }
            else
            {
                Collide(e.shape, o.shape, pair.contacts, e.body.m_StepStart);
                if (pair.contacts.Count == 0) return;
                // One contact where several triangles or corners meet at a point.
                pair.contacts.Sort((x, y) => y.depth.CompareTo(x.depth));
                for (int i = pair.contacts.Count - 1; i > 0; i--)
                    for (int j = 0; j < i; j++)
                        if ((pair.contacts[i].point - pair.contacts[j].point).sqrMagnitude < Margin * Margin
                            && Vector3.Dot(pair.contacts[i].normal, pair.contacts[j].normal) > 0.99f)
                        {
                            pair.contacts.RemoveAt(i);
                            break;
                        }
                if (pair.contacts.Count > MaxContactsPerPair)
                {
                    pair.contacts.RemoveRange(MaxContactsPerPair, pair.contacts.Count - MaxContactsPerPair);
                }
                pair.relativeVelocity = (o.body != null ? o.body.velocity : Vector3.zero) - e.body.velocity;
            }
            pairs.Add(pair);
        }

        static bool Overlaps(in Shape a, in Shape b, Vector3 side)
        {
            List<Contact> found = new List<Contact>();
            Collide(a, b, found, side);
            return found.Count > 0;
        }

        // Contacts of a body's shape (round or box) with another shape; normals point from b to a. A mesh's
        // triangles are thin: they push toward side (where the body was), whichever side a part has gone past.
        static void Collide(in Shape a, in Shape b, List<Contact> result, Vector3 side)
        {
            switch (b.kind)
            {
                case ShapeKind.Mesh:
                {
                    Bounds reach = a.bounds;
                    reach.extents += Vector3.one * Margin;
                    List<Shape> triangles = b.TrianglesIn(reach);
                    if (a.kind == ShapeKind.Box)
                    {
                        foreach (Shape tri in triangles) BoxAgainst(a, tri, result, side);
                        return;
                    }
                    // A sphere on faces of the mesh keeps those; only off every face does it rest on an edge or corner
                    // (so it rolls over the edges between faces).
                    List<Contact> faces = new List<Contact>(), edges = new List<Contact>();
                    foreach (Vector3 c in Samples(a))
                    {
                        faces.Clear();
                        edges.Clear();
                        foreach (Shape tri in triangles) SphereAgainst(c, a.radius, tri, faces, false, side, edges);
                        if (faces.Count > 0) result.AddRange(faces);
                        else if (edges.Count > 0)
                        {
                            edges.Sort((x, y) => y.depth.CompareTo(x.depth));
                            result.Add(edges[0]);
                        }
                    }
                    return;
                }
                case ShapeKind.Round when a.kind == ShapeKind.Round:
                    RoundRound(a, b, result);
                    return;
            }
            if (a.kind == ShapeKind.Round)
            {
                foreach (Vector3 c in Samples(a))
                    SphereAgainst(c, a.radius, b, result, false, side);
            }
            else if (b.kind == ShapeKind.Round)
            {
                foreach (Vector3 c in Samples(b))
                    SphereAgainst(c, b.radius, a, result, true, side);
            }
            else
                BoxAgainst(a, b, result, side);
        }

        // Sphere centres along a capsule's line, about a radius apart (a sphere: its centre).
        static IEnumerable<Vector3> Samples(Shape round)
        {
            float length = (round.p1 - round.p0).magnitude;
            int n = length < 1e-6f ? 1 : Mathf.Clamp(Mathf.CeilToInt(length / Math.Max(round.radius, 1e-3f)) + 1, 2, 8);
            for (int i = 0; i < n; i++)
                yield return n == 1 ? round.p0 : Vector3.Lerp(round.p0, round.p1, i / (float)(n - 1));
        }

        static void RoundRound(in Shape a, in Shape b, List<Contact> result)
        {
            Geometry.ClosestSegmentSegment(a.p0, a.p1, b.p0, b.p1, out Vector3 ca, out Vector3 cb);
            Vector3 d = ca - cb;
            float dist = d.magnitude, reach = a.radius + b.radius;
            if (dist >= reach + Margin) return;
            Vector3 n = dist > 1e-6f ? d / dist : Vector3.up;
            result.Add(new Contact { point = cb + n * b.radius, normal = n, depth = reach - dist });
        }

        // A sphere against a box or triangle. flip: the sphere is the b side (normals then point into it).
        static void SphereAgainst(Vector3 c, float r, in Shape other, List<Contact> result, bool flip, Vector3 side, List<Contact> offFace = null)
        {
            Vector3 q, n;
            float depth;
            if (other.kind == ShapeKind.Box)
            {
                q = other.ClosestPointOnBox(c);
                Vector3 d = c - q;
                float dist = d.magnitude;
                if (dist >= r + Margin) return;
                if (dist > 1e-6f)
                {
                    n = d / dist;
                    depth = r - dist;
                }
                else
                {
                    // The centre is inside: out through the nearest face.
                    Vector3 rel = c - other.center;
                    Vector3[] axes = { other.ax, other.ay, other.az };
                    int best = 0;
                    float least = float.PositiveInfinity;
                    for (int i = 0; i < 3; i++)
                    {
                        float pen = other.half[i] - Math.Abs(Vector3.Dot(rel, axes[i]));
                        if (pen < least) { least = pen; best = i; }
                    }
                    n = axes[best] * (Vector3.Dot(rel, axes[best]) >= 0f ? 1f : -1f);
                    q = c + n * least;
                    depth = least + r;
                }
            }
            else if (other.kind == ShapeKind.Triangle)
            {
                q = Geometry.ClosestOnTriangle(c, other.a, other.b, other.c);
                Vector3 d = c - q;
                float dist = d.magnitude;
                if (dist >= r + Margin) return;
                Vector3 face = Geometry.FacingNormal(other.a, other.b, other.c, side - other.a);
                float height = Vector3.Dot(c - other.a, face);
                if (height < 0f)
                {
                    // Past the surface: back out along its face.
                    n = face;
                    depth = r - height;
                    q = c - face * height;
                }
                else
                {
                    n = dist > 1e-6f ? d / dist : face;
                    depth = r - dist;
                    if (offFace != null && (q - (c - face * height)).sqrMagnitude > 1e-8f)
                    {
                        offFace.Add(new Contact { point = q, normal = n, depth = depth });
                        return;
                    }
                }
            }
            else return;
            result.Add(flip ? new Contact { point = c - n * (r - depth), normal = -n, depth = depth } : new Contact { point = q, normal = n, depth = depth });
        }

        // A box against a box or triangle by separating axes; the contacts are the corners of each that went
        // into the other (else the deepest corner).
        static void BoxAgainst(in Shape a, in Shape b, List<Contact> result, Vector3 side)
        {
            Vector3[] va = new Vector3[8];
            for (int i = 0; i < 8; i++) va[i] = a.Corner(i);
            Vector3[] vb;
            List<Vector3> faces = new List<Vector3> { a.ax, a.ay, a.az };
            Vector3[] edgesB;
            Vector3 face = Vector3.zero;
            if (b.kind == ShapeKind.Box)
            {
                vb = new Vector3[8];
                for (int i = 0; i < 8; i++) vb[i] = b.Corner(i);
                faces.Add(b.ax); faces.Add(b.ay); faces.Add(b.az);
                edgesB = new[] { b.ax, b.ay, b.az };
            }
            else
            {
                vb = new[] { b.a, b.b, b.c };
                face = Geometry.FacingNormal(b.a, b.b, b.c, side - b.a);
                faces.Add(face);
                edgesB = new[] { b.b - b.a, b.c - b.b, b.a - b.c };
            }

            float depth = float.PositiveInfinity;
            Vector3 normal = Vector3.zero;
            bool Axis(Vector3 axis, float preference)
            {
                float len = axis.magnitude;
                if (len < 1e-6f) return true;
                axis /= len;
                Project(va, axis, out float minA, out float maxA);
                Project(vb, axis, out float minB, out float maxB);
                float up = maxB - minA, down = maxA - minB;
                if (up <= -Margin || down <= -Margin) return false;
                // A triangle is only left on its face's side.
                float facing = Vector3.Dot(axis, face);
                if (facing > 1e-4f) down = float.PositiveInfinity;
                else if (facing < -1e-4f) up = float.PositiveInfinity;
                float overlap = Math.Min(up, down);
                if (overlap * preference < depth)
                {
                    depth = overlap;
                    normal = up <= down ? axis : -axis;
                }
                return true;
            }
            foreach (Vector3 f in faces)
                if (!Axis(f, 1f)) return;
            foreach (Vector3 ea in new[] { a.ax, a.ay, a.az })
                foreach (Vector3 eb in edgesB)
                    if (!Axis(Vector3.Cross(ea, eb), 1.05f)) return;

            int before = result.Count;
            Project(vb, normal, out _, out float top);
            foreach (Vector3 v in va)
            {
                float d = top - Vector3.Dot(v, normal);
                if (d <= -Margin) continue;
                Vector3 onB = v + normal * d;
                bool over = b.kind == ShapeKind.Box ? b.ContainsInBox(onB, Margin)
                    : (onB - Geometry.ClosestOnTriangle(onB, b.a, b.b, b.c)).sqrMagnitude < Margin * Margin;
                if (over) result.Add(new Contact { point = onB, normal = normal, depth = Math.Min(d, depth + Slop) });
            }
            Project(va, normal, out float bottom, out _);
            foreach (Vector3 v in vb)
            {
                float d = Vector3.Dot(v, normal) - bottom;
                if (d > -Margin && a.ContainsInBox(v - normal * Math.Max(d, 0f), Margin))
                    result.Add(new Contact { point = v, normal = normal, depth = Math.Min(d, depth + Slop) });
            }
            if (result.Count > before) return;
            Vector3 deepest = va[0];
            foreach (Vector3 v in va)
                if (Vector3.Dot(v, normal) < Vector3.Dot(deepest, normal)) deepest = v;
            result.Add(new Contact { point = deepest + normal * depth, normal = normal, depth = depth });
        }

        static void Project(Vector3[] points, Vector3 axis, out float min, out float max)
        {
            min = float.PositiveInfinity;
            max = float.NegativeInfinity;
            foreach (Vector3 p in points)
            {
                float d = Vector3.Dot(p, axis);
                if (d < min) min = d;
                if (d > max) max = d;
            }
        }

        // ---- Solve ----

        static Vector3 PointVelocity(Rigidbody body, Vector3 r) =>
            body == null ? Vector3.zero : body.velocity + Vector3.Cross(body.angularVelocity, r);

        static float MassAlong(Rigidbody a, Vector3 rA, Rigidbody b, Vector3 rB, Vector3 dir)
        {
            float k = 0f;
            if (a != null) k += a.InverseMass + Vector3.Dot(dir, Vector3.Cross(a.InverseInertia(Vector3.Cross(rA, dir)), rA));
            if (b != null) k += b.InverseMass + Vector3.Dot(dir, Vector3.Cross(b.InverseInertia(Vector3.Cross(rB, dir)), rB));
            return k;
        }

        static void Apply(SolverContact c, Vector3 impulse, bool push = false)
        {
            c.pair.bodyA?.ApplyImpulse(impulse, c.point, push);
            c.pair.bodyB?.ApplyImpulse(-impulse, c.point, push);
            if (!push) c.pair.impulseOnA += impulse;
        }

        // Sequential impulses: no contact may close further, friction up to Friction times the normal impulse;
        // apart from the velocities, pushes that take the bodies out of each other, leaving a small overlap so
        // that resting contacts persist.
        static void Solve(List<Pair> pairs, float dt)
        {
            List<SolverContact> list = new List<SolverContact>();
            foreach (Pair p in pairs)
            {
                if (p.trigger) continue;
                foreach (Contact c in p.contacts)
                {
                    SolverContact s = new SolverContact { pair = p, point = c.point, normal = c.normal };
                    s.rA = c.point - p.bodyA.StepWorldCenter;
                    s.rB = p.bodyB != null ? c.point - p.bodyB.StepWorldCenter : Vector3.zero;
                    float k = MassAlong(p.bodyA, s.rA, p.bodyB, s.rB, c.normal);
                    if (k <= 0f) continue;
                    s.normalMass = 1f / k;
                    s.bias = Math.Max(c.depth - Slop, 0f) * Correction / dt;
                    s.gap = Math.Max(-c.depth, 0f);
                    list.Add(s);
                }
            }
            for (int it = 0; it < Iterations; it++)
            {
                foreach (SolverContact c in list)
                {
                    Vector3 rel = PointVelocity(c.pair.bodyA, c.rA) - PointVelocity(c.pair.bodyB, c.rB);
                    // A contact not yet touching lets the gap close within the step.
                    float vn = Vector3.Dot(rel, c.normal) + c.gap / dt;
                    float total = Math.Max(c.accumulated - vn * c.normalMass, 0f);
                    float delta = total - c.accumulated;
                    c.accumulated = total;
                    if (delta != 0f) Apply(c, c.normal * delta);

                    rel = PointVelocity(c.pair.bodyA, c.rA) - PointVelocity(c.pair.bodyB, c.rB);
                    Vector3 slide = rel - c.normal * Vector3.Dot(rel, c.normal);
                    float speed = slide.magnitude;
                    if (speed > 1e-6f)
                    {
                        Vector3 t = slide / speed;
                        float k = MassAlong(c.pair.bodyA, c.rA, c.pair.bodyB, c.rB, t);
                        if (k > 0f)
                        {
                            Vector3 friction = c.friction - t * (speed / k);
                            float limit = Friction * c.accumulated;
                            if (friction.sqrMagnitude > limit * limit) friction = friction.normalized * limit;
                            Vector3 change = friction - c.friction;
                            c.friction = friction;
                            Apply(c, change);
                        }
                    }

                    float pushSpeed = Vector3.Dot(PushVelocity(c.pair.bodyA, c.rA) - PushVelocity(c.pair.bodyB, c.rB), c.normal);
                    float pushed = Math.Max(c.pushAccumulated + (c.bias - pushSpeed) * c.normalMass, 0f);
                    float pushDelta = pushed - c.pushAccumulated;
                    c.pushAccumulated = pushed;
                    if (pushDelta != 0f) Apply(c, c.normal * pushDelta, true);
                }
            }
        }

        static Vector3 PushVelocity(Rigidbody body, Vector3 r) => body == null ? Vector3.zero : body.PushPointVelocity(r);

        // ---- Messages ----

        static void SendMessages(List<Pair> pairs)
        {
            Dictionary<(Collider, Collider), Pair> now = new Dictionary<(Collider, Collider), Pair>();
            foreach (Pair p in pairs)
                now[Key(p.a, p.b)] = p;

            List<(GameObject target, string message, object arg, Type argType)> sends = new List<(GameObject, string, object, Type)>();
            foreach (Pair p in pairs)
            {
                bool stay = s_Touching.TryGetValue(Key(p.a, p.b), out Pair before) && before.trigger == p.trigger;
                Queue(p, stay ? "Stay" : "Enter", sends);
            }
            foreach (var old in s_Touching)
                if (!now.ContainsKey(old.Key) && old.Value.a.Active && old.Value.b.Active)
                {
                    old.Value.contacts.Clear();
                    old.Value.impulseOnA = Vector3.zero;
                    Queue(old.Value, "Exit", sends);
                }
            s_Touching = now;

            foreach (var (target, message, arg, argType) in sends)
                Send(target, message, arg, argType);
        }

        static (Collider, Collider) Key(Collider x, Collider y) => x.GetInstanceID() < y.GetInstanceID() ? (x, y) : (y, x);

        static void Queue(Pair p, string phase, List<(GameObject, string, object, Type)> sends)
        {
            GameObject receiverA = p.bodyA != null ? p.bodyA.gameObject : p.a.gameObject;
            GameObject receiverB = p.bodyB != null ? p.bodyB.gameObject : p.b.gameObject;
            if (p.trigger)
            {
                sends.Add((receiverA, "OnTrigger" + phase, p.b, typeof(Collider)));
                sends.Add((receiverB, "OnTrigger" + phase, p.a, typeof(Collider)));
                return;
            }
            ContactPoint[] forA = new ContactPoint[p.contacts.Count], forB = new ContactPoint[p.contacts.Count];
            for (int i = 0; i < p.contacts.Count; i++)
            {
                forA[i] = new ContactPoint(p.contacts[i].point, p.contacts[i].normal, p.a, p.b);
                forB[i] = new ContactPoint(p.contacts[i].point, -p.contacts[i].normal, p.b, p.a);
            }
            sends.Add((receiverA, "OnCollision" + phase, new Collision(p.b, forA, p.relativeVelocity, -p.impulseOnA), typeof(Collision)));
            sends.Add((receiverB, "OnCollision" + phase, new Collision(p.a, forB, -p.relativeVelocity, p.impulseOnA), typeof(Collision)));
        }

        // Calls the message on every script of the object, enabled or not (as the engine does for these).
        static void Send(GameObject target, string message, object arg, Type argType)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (Component c in target.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                MethodInfo method = Messages.Find(mb.GetType(), message, argType);
                if (method != null) Lifecycle.Call(mb, method, arg);
                else Lifecycle.Call(mb, Messages.Find(mb.GetType(), message, null));
            }
        }
    }
}
