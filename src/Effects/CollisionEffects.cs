/*
 * Plays impact particles at the contact points of sustained collisions, choosing a hard or ground
 * effect for each contact from the material library. Awake makes one child instance of each
 * prefab. Each burst moves that shared instance to a contact, aims it along the contact normal and
 * emits a fixed count, so no objects are created per hit.
 */
using UnityEngine;
using Falcon.World;

namespace Falcon.Effects
{
    // Spawns a ground/hard impact at the contact points of a collision if appropriate.
    public class CollisionEffects : MonoBehaviour
    {
        [SerializeField] private int groundEmitCount = 1;
        [SerializeField] private int hardEmitCount = 5;

        [SerializeField] private ParticleSystem groundImpactPrefab;
        [Space]
        [SerializeField] private ParticleSystem hardImpactPrefab;
        [Space]
        [SerializeField] private MaterialLibrary materialLibrary;

        private float lastCollisionTime = float.MinValue;
        private ParticleSystem groundImpact;
        private ParticleSystem hardImpact;

        const float EffectDelay = 0.33f;

        private void Awake()
        {
            groundImpact = Instantiate(groundImpactPrefab, transform, false);
            hardImpact = Instantiate(hardImpactPrefab, transform, false);
        }

        void OnCollisionStay(Collision collision)
        {
            // Ignores slow contacts, where the squared relative speed is below 5 (about 2.24 units
            // per second). It also limits bursts to one per EffectDelay; for example, a contact
            // 0.2 s after the last burst is dropped.
            if(collision.relativeVelocity.sqrMagnitude < 5f || Time.time - lastCollisionTime < EffectDelay)
            { 
                return; 
            }
            lastCollisionTime = Time.time;

            foreach(ContactPoint contactPoint in collision.contacts)
            {
                if(materialLibrary.IsHard(contactPoint.otherCollider.sharedMaterial))
                {
                    hardImpact.transform.forward = contactPoint.normal;
                    hardImpact.transform.position = contactPoint.point;
                    hardImpact.Emit(hardEmitCount);
                }
                else
                {
                    groundImpact.transform.forward = contactPoint.normal;
                    groundImpact.transform.position = contactPoint.point;
                    groundImpact.Emit(groundEmitCount);
                }
            }
        }
    }
}
