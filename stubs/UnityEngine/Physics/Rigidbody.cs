// Stand-in for UnityEngine.Rigidbody, ForceMode and RigidbodyConstraints: a body that the physics step moves by
// its forces, torques (through its inertia tensor, in body space), gravity and drag, writing its pose to the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112
    }

    public class Rigidbody : Component
    {
        const float MaxAngularSpeed = 7f;

        float m_Mass = 1f;
        float m_Drag;
        float m_AngularDrag = 0.05f;
        bool m_UseGravity = true;
        bool m_IsKinematic;
        RigidbodyConstraints m_Constraints;
        Vector3 m_Velocity;
        Vector3 m_AngularVelocity;
        Vector3 m_CenterOfMass;
        bool m_CenterOfMassSet;
        Vector3 m_InertiaTensor = Vector3.one;
        bool m_InertiaTensorSet;

        // Forces and torques added since the last step, by mode.
        [NonSerialized] Vector3 m_Force, m_Acceleration, m_Impulse, m_VelocityChange;
        [NonSerialized] Vector3 m_Torque, m_AngularAcceleration, m_AngularImpulse, m_AngularVelocityChange;

        public float mass
        {
            get => m_Mass;
            set => m_Mass = Math.Max(value, 1e-7f);
        }

        public float drag
        {
            get => m_Drag;
            set => m_Drag = Math.Max(value, 0f);
        }

        public float angularDrag
        {
            get => m_AngularDrag;
            set => m_AngularDrag = Math.Max(value, 0f);
        }

        public bool useGravity
        {
            get => m_UseGravity;
            set => m_UseGravity = value;
        }

        public bool isKinematic
        {
            get => m_IsKinematic;
            set => m_IsKinematic = value;
        }

        public RigidbodyConstraints constraints
        {
            get => m_Constraints;
            set => m_Constraints = value;
        }

        public Vector3 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set => m_AngularVelocity = value;
        }

        // The pose is the transform's: code that moves the transform moves the body.
        public Vector3 position
        {
            get => transform.position;
            // Setting this moves the transform at once. In Unity, a new Rigidbody.position reaches
            // the transform only at the next physics step.
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            // Setting this turns the transform at once. In Unity, a new Rigidbody.rotation reaches
            // the transform only at the next physics step.
            set => transform.rotation = value;
        }

        // In the body's own (unscaled) space, relative to its position; from the colliders until set.
        public Vector3 centerOfMass
        {
            // Until it is set, this stub uses the centre of a body-space box around the colliders,
            // refreshed at each step. Unity instead computes the centre from the volumes of the
            // collider shapes. So two colliders of unequal size give different centres in the two.
            get => m_CenterOfMassSet ? m_CenterOfMass : ColliderBox().center;
            set
            {
                m_CenterOfMass = value;
                m_CenterOfMassSet = true;
            }
        }

        // Principal moments in body space; from a box around the colliders and the mass until set.
        public Vector3 inertiaTensor
        {
            // Until it is set, this stub uses the formula for a solid box of the body's mass sized
            // to the colliders' bounding box, with no inertia tensor rotation. Unity instead
            // derives the tensor from the collider shapes themselves.
            get => m_InertiaTensorSet ? m_InertiaTensor : BoxInertia(ColliderBox().size);
            set
            {
                m_InertiaTensor = value;
                m_InertiaTensorSet = true;
            }
        }

        public void ResetInertiaTensor()
        {
            m_InertiaTensorSet = false;
            m_ColliderBoxValid = false;
        }

        /// <summary>
        /// This stub keeps worldCenterOfMass internal, while Unity's Rigidbody exposes it as a
        /// public read-only property.
        /// </summary>
        internal Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);

        // ---- Forces (applied at the next physics step) ----

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Acceleration += force; break;
                case ForceMode.Impulse: m_Impulse += force; break;
                case ForceMode.VelocityChange: m_VelocityChange += force; break;
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                case ForceMode.Acceleration: m_AngularAcceleration += torque; break;
                case ForceMode.Impulse: m_AngularImpulse += torque; break;
                case ForceMode.VelocityChange: m_AngularVelocityChange += torque; break;
            }
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // A push away from the explosion at the body's nearest collider point, falling off linearly to zero at
        // the radius (a radius of 0: no falloff); upwardsModifier lowers the explosion's centre for the direction.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 point = worldCenterOfMass;
            float nearest = float.PositiveInfinity;
            foreach (Collider c in Colliders())
            {
                Vector3 p = c.ClosestPoint(explosionPosition);
                float d = (p - explosionPosition).sqrMagnitude;
                if (d < nearest) { nearest = d; point = p; }
            }
            float distance = Vector3.Distance(point, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float magnitude = explosionRadius > 0f ? explosionForce * (1f - distance / explosionRadius) : explosionForce;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 dir = point - from;
            if (dir.sqrMagnitude < 1e-12f) dir = worldCenterOfMass - from;
            if (dir.sqrMagnitude < 1e-12f) dir = Vector3.up;
            AddForceAtPosition(dir.normalized * magnitude, point, mode);
        }

        // ---- The step ----

        internal bool Dynamic => !m_IsKinematic;

        internal float InverseMass => m_IsKinematic ? 0f : 1f / m_Mass;

        // The non-trigger colliders that move with this body.
        internal List<Collider> Colliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
                if (c.Active && !c.isTrigger && c.attachedRigidbody == this) list.Add(c);
            return list;
        }

        // The box around the colliders in body space, as of the last step (or now, for a new body).
        [NonSerialized] Bounds m_ColliderBox;
        [NonSerialized] bool m_ColliderBoxValid;

        Bounds ColliderBox()
        {
            if (!m_ColliderBoxValid)
            {
                m_ColliderBox = MassBox(Colliders());
                m_ColliderBoxValid = true;
            }
            return m_ColliderBox;
        }

        Bounds MassBox(List<Collider> colliders)
        {
            Transform t = transform;
            Quaternion inverse = Quaternion.Inverse(t.rotation);
            Vector3 origin = t.position;
            Bounds box = default;
            bool any = false;
            void Add(Vector3 world)
            {
                Vector3 p = inverse * (world - origin);
                if (!any) { box = new Bounds(p, Vector3.zero); any = true; }
                else box.Encapsulate(p);
            }
            foreach (Collider c in colliders)
            {
                Shape s = c.GetShape(true);
                if (s.kind == ShapeKind.Box)
                    for (int i = 0; i < 8; i++) Add(s.Corner(i));
                else if (s.kind == ShapeKind.Round)
                    foreach (Vector3 end in new[] { s.p0, s.p1 })
                        for (int i = 0; i < 8; i++)
                            Add(end + t.rotation * new Vector3((i & 1) != 0 ? s.radius : -s.radius, (i & 2) != 0 ? s.radius : -s.radius, (i & 4) != 0 ? s.radius : -s.radius));
            }
            return box;
        }

        Vector3 BoxInertia(Vector3 size)
        {
            if (size.sqrMagnitude < 1e-12f) return Vector3.one;
            float k = m_Mass / 12f;
            return new Vector3(k * (size.y * size.y + size.z * size.z), k * (size.x * size.x + size.z * size.z), k * (size.x * size.x + size.y * size.y));
        }

        // Per-step state of the body for the step and its contact solver.
        [NonSerialized] internal Vector3 m_StepCenter;
        [NonSerialized] internal Vector3 m_StepInertia;
        [NonSerialized] internal Quaternion m_StepRotation;
        [NonSerialized] internal Vector3 m_StepStart;

        internal void BeginStep(List<Collider> colliders)
        {
            m_ColliderBox = MassBox(colliders);
            m_ColliderBoxValid = true;
            m_StepCenter = m_CenterOfMassSet ? m_CenterOfMass : m_ColliderBox.center;
            m_StepInertia = m_InertiaTensorSet ? m_InertiaTensor : BoxInertia(m_ColliderBox.size);
            m_StepRotation = transform.rotation;
            m_StepStart = StepWorldCenter;
        }

        internal Vector3 StepWorldCenter => transform.position + transform.rotation * m_StepCenter;

        // The inverse inertia tensor in world space applied to a vector (zero moments lock that axis).
        internal Vector3 InverseInertia(Vector3 v)
        {
            if (m_IsKinematic) return Vector3.zero;
            Quaternion r = m_StepRotation;
            Vector3 local = Quaternion.Inverse(r) * v;
            local = new Vector3(Inv(m_StepInertia.x) * local.x, Inv(m_StepInertia.y) * local.y, Inv(m_StepInertia.z) * local.z);
            return r * local;
        }

        static float Inv(float x) => x > 1e-12f ? 1f / x : 0f;

        // Forces, gravity and drag into the velocities.
        internal void IntegrateVelocity(float dt)
        {
            if (m_IsKinematic)
            {
                ClearForces();
                return;
            }
            Vector3 gravity = m_UseGravity ? Physics.gravity : Vector3.zero;
            m_Velocity += (m_Force / m_Mass + m_Acceleration + gravity) * dt + m_Impulse / m_Mass + m_VelocityChange;
            m_AngularVelocity += InverseInertia(m_Torque * dt + m_AngularImpulse) + m_AngularAcceleration * dt + m_AngularVelocityChange;
            m_Velocity *= 1f / (1f + m_Drag * dt);
            m_AngularVelocity *= 1f / (1f + m_AngularDrag * dt);
            ClearForces();
            ApplyConstraints();
        }

        void ClearForces()
        {
            m_Force = m_Acceleration = m_Impulse = m_VelocityChange = Vector3.zero;
            m_Torque = m_AngularAcceleration = m_AngularImpulse = m_AngularVelocityChange = Vector3.zero;
        }

        internal void ApplyConstraints()
        {
            if (m_AngularVelocity.sqrMagnitude > MaxAngularSpeed * MaxAngularSpeed)
                m_AngularVelocity = m_AngularVelocity.normalized * MaxAngularSpeed;
            if (m_Constraints == RigidbodyConstraints.None) return;
            for (int i = 0; i < 3; i++)
            {
                if (((int)m_Constraints & (2 << i)) != 0) m_Velocity[i] = 0f;
                if (((int)m_Constraints & (16 << i)) != 0) m_AngularVelocity[i] = 0f;
            }
        }

        // Moves the pose by the velocities: the centre of mass along the velocity, the rotation about it.
        internal void IntegratePose(float dt, out Vector3 move)
        {
            Transform t = transform;
            Quaternion rot = t.rotation;
            Vector3 center = t.position + rot * m_StepCenter;
            move = m_Velocity * dt;
            float angle = m_AngularVelocity.magnitude * dt;
            if (angle > 1e-9f)
                rot = (Quaternion.AngleAxis(angle * Mathf.Rad2Deg, m_AngularVelocity.normalized) * rot).normalized;
            t.rotation = rot;
            m_StepRotation = t.rotation;
            t.position = center + move - m_StepRotation * m_StepCenter;
        }

        // A contact's impulse at a world point: on the velocities, or on the push that moves the body out of
        // what it went into (which then leaves no speed behind).
        [NonSerialized] internal Vector3 m_PushVelocity, m_PushAngularVelocity;

        internal void ApplyImpulse(Vector3 impulse, Vector3 point, bool push)
        {
            if (m_IsKinematic) return;
            Vector3 linear = impulse / m_Mass;
            Vector3 angular = InverseInertia(Vector3.Cross(point - StepWorldCenter, impulse));
            for (int i = 0; i < 3; i++)
            {
                if (((int)m_Constraints & (2 << i)) != 0) linear[i] = 0f;
                if (((int)m_Constraints & (16 << i)) != 0) angular[i] = 0f;
            }
            if (push)
            {
                m_PushVelocity += linear;
                m_PushAngularVelocity += angular;
            }
            else
            {
                m_Velocity += linear;
                m_AngularVelocity += angular;
            }
        }

        internal Vector3 PushPointVelocity(Vector3 r) => m_PushVelocity + Vector3.Cross(m_PushAngularVelocity, r);

        internal void ApplyPush(float dt)
        {
            if (m_IsKinematic) return;
            Transform t = transform;
            Vector3 center = StepWorldCenter + m_PushVelocity * dt;
            float angle = m_PushAngularVelocity.magnitude * dt;
            if (angle > 1e-9f)
                t.rotation = (Quaternion.AngleAxis(angle * Mathf.Rad2Deg, m_PushAngularVelocity.normalized) * t.rotation).normalized;
            m_StepRotation = t.rotation;
            t.position = center - m_StepRotation * m_StepCenter;
            m_PushVelocity = m_PushAngularVelocity = Vector3.zero;
        }
    }
}
