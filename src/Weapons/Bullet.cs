using System.Collections.Generic;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Weapons
{
    /// <summary>
    /// A pooled gun round. It flies under gravity times GravityModifier, casts along each step's
    /// travel so fast rounds cannot pass through thin colliders, and on a hit deals its damage to
    /// the Damageable above the collider. It goes back to its pool (inactive) on a hit or once its
    /// time to live runs out.
    /// </summary>
    public class Bullet : MonoBehaviour
    {
        [Tooltip("Multiplies gravity; 0 flies straight.")]
        [SerializeField] private float gravityModifier = 1f;
        [Tooltip("Seconds of flight before the round is put back in its pool.")]
        [SerializeField] private float timeToLive = 3f;
        [SerializeField] private int damage = 10;
        [SerializeField] private int penetration = 0;

        /// <summary>
        /// Hits are sorted by distance here, since casts return them in no set order.
        /// </summary>
        private static readonly RaycastHit[] raycastHits = new RaycastHit[16];

        private Target owner;
        private Vector3 velocity;
        private float secondsInFlight;
        /// <summary>
        /// The firing vehicle's own bodies, which the round passes through as it leaves the muzzle.
        /// </summary>
        private readonly List<Rigidbody> ignoredRigidbodies = new List<Rigidbody>();

        public float GravityModifier => gravityModifier;
        public float TimeToLive => timeToLive;

        /// <summary>
        /// Name of the gun, written into the damage it deals.
        /// </summary>
        public string GunFiredFrom { get; set; } = "";

        private static int HitMask => LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.EasyHitbox.Mask | LayerIDs.Terrain.Mask | LayerIDs.Building.Mask | LayerIDs.Water.Mask;

        public void AddIgnoredRigidbody(Rigidbody rigidbody)
        {
            if (rigidbody != null && !ignoredRigidbodies.Contains(rigidbody))
            {
                ignoredRigidbodies.Add(rigidbody);
            }
        }

        /// <summary>
        /// Sends the round off along rotation, turned off the line by a normal spread whose
        /// standard deviation is deviation degrees, with the firing body's velocity added.
        /// </summary>
        public void Fire(Target owner, Vector3 position, Quaternion rotation, Vector3 parentVelocity, float muzzleVelocity, float deviation)
        {
            this.owner = owner;
            secondsInFlight = 0f;

            // Box-Muller: a normally distributed distance off the line, in a uniform direction
            // around it.
            float spread = deviation * Mathf.Sqrt(-2f * Mathf.Log(Mathf.Max(Random.value, 1e-6f)));
            float around = Random.Range(0f, 360f);
            Quaternion spreadRotation = Quaternion.AngleAxis(around, Vector3.forward) * Quaternion.AngleAxis(spread, Vector3.right);

            transform.SetPositionAndRotation(position, rotation * spreadRotation);
            velocity = parentVelocity + transform.forward * muzzleVelocity;
        }

        private void FixedUpdate()
        {
            float deltaTime = Time.fixedDeltaTime;
            secondsInFlight += deltaTime;
            if (secondsInFlight > timeToLive)
            {
                gameObject.SetActive(false);
                return;
            }

            // Semi-implicit Euler, as the munitions fly: velocity first, then the step with it.
            velocity += Physics.gravity * (gravityModifier * deltaTime);
            Vector3 step = velocity * deltaTime;

            if (FindHit(transform.position, step, ignoredRigidbodies, out RaycastHit hit))
            {
                HitCollider(hit);
                return;
            }

            transform.position += step;
            if (velocity.sqrMagnitude > Mathf.Epsilon)
            {
                transform.rotation = Quaternion.LookRotation(velocity);
            }
        }

        private void HitCollider(RaycastHit hit)
        {
            Damageable damageable = hit.collider.GetComponentInParent<Damageable>();
            if (damageable != null)
            {
                DamageSource impactDamage = new DamageSource(damage, penetration, 0, 0, owner, hit.collider, hit.point, true, GunFiredFrom);
                damageable.ApplyDamageFromImpact(impactDamage);
            }

            transform.position = hit.point;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The nearest hit along one step of flight that is not on an ignored body. The gun traces
        /// its predicted impact point with the same rule.
        /// </summary>
        internal static bool FindHit(Vector3 origin, Vector3 step, List<Rigidbody> ignored, out RaycastHit nearest)
        {
            nearest = new RaycastHit();
            float distance = step.magnitude;
            if (distance <= Mathf.Epsilon)
            {
                return false;
            }

            int hitCount = Physics.RaycastNonAlloc(origin, step / distance, raycastHits, distance, HitMask);
            bool found = false;
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = raycastHits[i];
                if (hit.rigidbody != null && ignored.Contains(hit.rigidbody))
                {
                    continue;
                }

                if (!found || hit.distance < nearest.distance)
                {
                    nearest = hit;
                    found = true;
                }
            }

            return found;
        }
    }
}
