// Stand-in for UnityEngine.Collision and ContactPoint: what a collision message tells the object it reaches.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ContactPoint
    {
        Vector3 m_Point;
        Vector3 m_Normal;
        Collider m_ThisCollider;
        Collider m_OtherCollider;

        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            m_Point = point;
            m_Normal = normal;
            m_ThisCollider = thisCollider;
            m_OtherCollider = otherCollider;
        }

        public Vector3 point => m_Point;

        // Out of the other collider's surface, toward this one.
        public Vector3 normal => m_Normal;

        public Collider thisCollider => m_ThisCollider;
        public Collider otherCollider => m_OtherCollider;
    }

    public class Collision
    {
        readonly ContactPoint[] m_Contacts;
        readonly Collider m_Collider;

        internal Collision(Collider other, ContactPoint[] contacts, Vector3 relativeVelocity, Vector3 impulse)
        {
            m_Collider = other;
            m_Contacts = contacts;
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
        }

        // The other side.
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;

        // The other's velocity less this one's, when they met.
        public Vector3 relativeVelocity { get; }

        // The total impulse of the contacts, as this side pushed the other.
        public Vector3 impulse { get; }

        public int contactCount => m_Contacts.Length;

        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();

        public ContactPoint GetContact(int index) => m_Contacts[index];

        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }
}
