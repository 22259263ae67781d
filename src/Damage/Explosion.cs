/*
 * Applies an explosion's damage and push in two phases. Trigger first raises OnExplosion, then
 * finds aircraft, hitbox and building colliders inside the radius. Colliders without a rigidbody
 * are damaged directly; colliders on a rigidbody are grouped per rigidbody, and only the nearest
 * few damageables of each group are hit. One frame later it pushes every rigidbody in range, on
 * any layer, once each.
 */
using Cysharp.Threading.Tasks;
using Falcon.Constants;
using Falcon.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Damage
{
    public struct Explosion
    {
        public Vector3 Position;
        public float Force;
        public float Radius;

        /// <summary>
        /// Raised before any damage is dealt, with the explosion and its source.
        /// </summary>
        public static event Action<ExplosionEventParams> OnExplosion;

        public Explosion(Vector3 position, float force, float radius)
        {
            Position = position;
            Force = force;
            Radius = radius;
        }

        /// <summary>
        /// Caps how many damageable colliders on one rigidbody take damage, so a body made of many
        /// hitboxes is not hit once per part.
        /// </summary>
        const int MaxHitsPerRigidbody = 2;
        /// <summary>
        /// Fraction of the radius passed to Maths.Remap as the inner distance bound; with a radius
        /// of 20 it is 5.
        /// </summary>
        const float DamageMinRadius = 0.25f;

        /// <summary>
        /// Because this is async void, callers cannot await it, and the force phase finishes after
        /// they return.
        /// </summary>
        public static async void Trigger(Explosion explosion, DamageSource damageSource)
        {
            OnExplosion?.Invoke(new(explosion, damageSource));

            // Calcular dano
            int hitMask = LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.Building.Mask;
            Collider[] hitColliders = Physics.OverlapSphere(explosion.Position, explosion.Radius, hitMask);

            // Gather hit colliders
            Dictionary<Rigidbody, RigidbodyHit> rigidbodyHits = new();

            foreach (var collider in hitColliders)
            {
                // Check hit is not conected to a rigidbody
                if (collider.attachedRigidbody == null)
                {
                    // These colliders have no per-rigidbody cap, so every one with a Damageable
                    // parent is damaged separately.
                    Damageable damageable = collider.GetComponentInParent<Damageable>();
                    if (damageable != null)
                    {
                        // Colliders dont supose to have rigidbodies
                        Vector3 closestPoint = collider.ClosestPoint(explosion.Position);
                        float distanceToExplosion = Vector3.Distance(closestPoint, explosion.Position);
                        // Maths.Remap gets the inner bound, the radius, full damage, zero and the
                        // hit distance, and CeilToInt then rounds the result up to whole damage.
                        float hitPercentage = Maths.Remap(explosion.Radius * DamageMinRadius, explosion.Radius, damageSource.Damage, 0, distanceToExplosion);

                        DamageSource modifiedDamageSource = new(damageSource) { HitCollider = collider, HitPosition = closestPoint, Damage = Mathf.CeilToInt(hitPercentage) };
                        damageable.ApplyDamageFromExplosion(modifiedDamageSource);
                    }
                
                    continue;
                }

                // The first collider seen for a rigidbody creates its group, and later ones add to
                // it.
                if (rigidbodyHits.ContainsKey(collider.attachedRigidbody) == false)
                {
                    RigidbodyHit hit = new(collider.attachedRigidbody);
                    rigidbodyHits.Add(hit.Rigidbody, hit);
                }

                rigidbodyHits[collider.attachedRigidbody].AddColliderHit(collider, explosion.Position);
            }

            // For each collider damage the onces closest to explosion
            foreach (var iteration in rigidbodyHits)
            {
                // One damageable collider gives 1 here, and five give 2.
                int damageablesHit = Mathf.Min(MaxHitsPerRigidbody, iteration.Value.DamageablesByDistance.Count);
                int iterations = 0;
                // SortedList walks its keys in ascending order, so the nearest colliders are
                // damaged first.
                foreach (var item in iteration.Value.DamageablesByDistance)
                {
                    if (iterations == damageablesHit)
                        break; // If we have hit all valid damageables for this rigidbody continue with the next rigidbody

                    float hitPercentage = Maths.Remap(explosion.Radius * DamageMinRadius, explosion.Radius, damageSource.Damage, 0, item.Value.DistanceToExplosion);
                    DamageSource modifiedDamageSource = new(damageSource) { HitCollider = item.Value.Collider, HitPosition = item.Value.ClosestPoint, Damage = Mathf.CeilToInt(hitPercentage) };
                    item.Value.Damage.ApplyDamageFromExplosion(modifiedDamageSource);
                    iterations++;
                }
            }

            // Everything below runs on a later frame, after this call has already returned to its
            // caller.
            await UniTask.DelayFrame(1);

            hitRigidbodies.Clear();
            // Add forces
            Collider[] forceCollider = Physics.OverlapSphere(explosion.Position, explosion.Radius);
            foreach (var coll in forceCollider)
            {
                if (coll.attachedRigidbody == null) continue;
                var _rigidbody = coll.attachedRigidbody;
                // A rigidbody with several colliders in range is pushed only once.
                if (hitRigidbodies.Contains(_rigidbody)) continue;
                // Force is scaled by 1000 and the falloff radius is doubled, so a body whose
                // centre sits at the edge of the search sphere still gets about half strength.
                _rigidbody.AddExplosionForce(explosion.Force * 1000f, explosion.Position, explosion.Radius * 2);
                hitRigidbodies.Add(_rigidbody);
            }
        }

        private static List<Rigidbody> hitRigidbodies = new List<Rigidbody>();

        private class RigidbodyHit
        {
            public Rigidbody Rigidbody;
            /// <summary>
            /// Keyed by distance, so of two damageable colliders at exactly the same distance, only
            /// the first is kept.
            /// </summary>
            public SortedList<float, ExplosionHit> HitsByDistance;
            public SortedList<float, ExplosionHit> DamageablesByDistance;

            /// <summary>
            /// Shares the source's lists rather than copying them.
            /// </summary>
            public RigidbodyHit(RigidbodyHit hit)
            {
                Rigidbody = hit.Rigidbody;
                HitsByDistance = hit.HitsByDistance;
                DamageablesByDistance = hit.DamageablesByDistance;
            }

            public RigidbodyHit(Rigidbody rigidbody)
            {
                Rigidbody = rigidbody;
                HitsByDistance = new SortedList<float, ExplosionHit>();
                DamageablesByDistance = new SortedList<float, ExplosionHit>();
            }

            public void AddColliderHit(Collider collider, Vector3 explosionPosition)
            {
                Vector3 closestPoint = collider.ClosestPoint(explosionPosition);
                ExplosionHit hit = new()
                {
                    Damage = collider.GetComponentInParent<Damageable>(),
                    Collider = collider,
                    OwnedRigidbody = collider.attachedRigidbody,
                    ClosestPoint = closestPoint,
                    DistanceToExplosion = Vector3.Distance(closestPoint, explosionPosition)
                };

                // Colliders without a Damageable parent are not recorded at all.
                if (hit.Damage != null && HitsByDistance.ContainsKey(hit.DistanceToExplosion) == false)
                {
                    HitsByDistance.Add(hit.DistanceToExplosion, hit);
                    DamageablesByDistance.Add(hit.DistanceToExplosion, hit);
                }
            }
        }

        private class ExplosionHit
        {
            public Damageable Damage;
            public Collider Collider;
            public Rigidbody OwnedRigidbody;
            public float DistanceToExplosion;
            public Vector3 ClosestPoint;
            public bool CanBeDamaged => Damage != null;
        }
    }
}
