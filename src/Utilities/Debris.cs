/*
 * Turns a piece of an aircraft into free-flying physical wreckage. SeparateAndPhysicalize detaches
 * the object, gives it a Rigidbody seeded from the parent body's motion and builds colliders from
 * its meshes. It can then attach a fire or smoke effect loaded from Resources, and it adds a
 * DebrisPart holding a random lifetime and the attached trail. The private Attach helpers
 * instantiate effect prefabs as children of the debris transform; only the trail-based ones return
 * a FalconTrail.
 */
using Falcon.Constants;
using Falcon.Effects;
using UnityEngine;

namespace Falcon.Utilities
{
    public static class Debris
    {
        /// <summary>
        /// These bounds are passed to Random.Range and the result is stored as
        /// DebrisPart.TimeToLive. They are static, so changing them affects every later call.
        /// </summary>
        public static float DebrisTimeMin = 10;
        public static float DebrisTimeMax = 15;

        private static string FireEffectPath = "Effects/Wreck/DebrisFire";
        private static string SmokeEffectPath = "Effects/Wreck/DebrisSmoke";
        private static string SmokeTrailPath = "Effects/Wreck/DebrisSmokeTrail";

        public enum Effect
        {
            None,
            Random,
            Smoke,
            Fire,
            SmokeParticle
        }

        public static Rigidbody SeparateAndPhysicalize(GameObject debris, Rigidbody parent, Effect effect, float drag = 0.1f)
        {
            // The defaults add a random scatter of up to 30 in linear velocity and up to 20 in
            // angular velocity on top of the parent's motion.
            return SeparateAndPhysicalize(debris, parent, effect, drag, 30.0f, 20.0f);
        }

        public static Rigidbody SeparateAndPhysicalize(GameObject debris, Rigidbody parent, Effect effect, float drag, float maxSpeed,float maxAngularSpeed)
        {
            debris.layer = LayerIDs.Debris.ID;

            //Unparent object from airplane
            debris.transform.SetParent(null);

            //Add rigidbody
            Rigidbody rb = debris.AddComponent<Rigidbody>();
            if (rb != null)
            {
                // The parent's velocity is inherited and a random vector of length up to maxSpeed
                // is added. For example, a parent moving at 200 with maxSpeed 30 gives a speed
                // between 170 and 230. The debris mass is a tenth of the parent's.
                rb.velocity = parent.velocity + Random.insideUnitSphere * maxSpeed;
                rb.angularVelocity = Random.insideUnitSphere * maxAngularSpeed;
                rb.drag = drag;
                rb.mass = parent.mass * 0.1f;
            }

            //Get meshes to build colliders from
            var meshes = debris.GetComponentsInChildren<MeshFilter>();
            if (meshes.Length > 0)
            {
                // Each mesh gets its own collider on its own GameObject; because those objects
                // have no Rigidbody of their own, all of the colliders act as one compound shape
                // on the debris Rigidbody.
                foreach (var meshFilter in meshes)
                {
                    //Add collider if mesh exist
                    MeshCollider meshCollider = meshFilter.gameObject.AddComponent<MeshCollider>();
                    meshCollider.sharedMesh = meshFilter.sharedMesh;
                    // Convex is needed because Unity does not support non-convex MeshColliders on
                    // a non-kinematic Rigidbody.
                    meshCollider.convex = true;
                    meshCollider.sharedMaterial = Resources.Load<PhysicMaterial>("PhysicsMaterials/Aircraft");
                }
            }
            else
            {
                // Without any meshes, a sphere of radius 0.5 is added so the debris can still
                // collide.
                SphereCollider sphere = debris.AddComponent<SphereCollider>();
                sphere.sharedMaterial = Resources.Load<PhysicMaterial>("PhysicsMaterials/Aircraft");
                sphere.radius = 0.5f;
            }

            //Add trail
            FalconTrail trail = null;
            switch (effect)
            {
                case Effect.Fire:
                    trail = AttachFireTrailEffect(debris.transform);
                    break;
                case Effect.Smoke:
                    trail = AttachSmokeTrailEffect(debris.transform);
                    break;
                // Smoke particles are not a FalconTrail, so this case leaves trail null.
                case Effect.SmokeParticle:
                    AttachSmokeParticleEffect(debris.transform);
                    break;
                case Effect.Random:
                    trail = AttachRandomEffect(debris.transform);
                    break;
                case Effect.None:
                default:
                    break;
            }

            //Add life
            float debrisTime = Random.Range(DebrisTimeMin, DebrisTimeMax);

            // The trail given to DebrisPart is null for None, for SmokeParticle, and when the
            // random pick chooses particles.
            var debrisPart = debris.gameObject.AddComponent<DebrisPart>();
            debrisPart.TimeToLive = debrisTime;
            debrisPart.Trail = trail;

            return rb;
        }

        private static FalconTrail AttachFireTrailEffect(Transform debris)
        {
            // Fire adds both burning particles and the smoke trail, but only the trail is
            // returned.
            ParticleSystem fireEffectPrefab = Resources.Load<ParticleSystem>(FireEffectPath);
            // With worldPositionStays false, the effect keeps the prefab's local offset relative
            // to the debris.
            ParticleSystem fireParticles = Object.Instantiate(fireEffectPrefab, debris, false);
            fireParticles.Play();

            FalconTrail trailPrefab = Resources.Load<FalconTrail>(SmokeTrailPath);
            FalconTrail trail = Object.Instantiate(trailPrefab, debris, false);
            trail.SetEmitting(true);

            return trail;
        }

        private static FalconTrail AttachSmokeTrailEffect(Transform debris)
        {
            FalconTrail trailPrefab = Resources.Load<FalconTrail>(SmokeTrailPath);
            FalconTrail trail = Object.Instantiate(trailPrefab, debris, false);
            trail.SetEmitting(true);

            return trail;
        }

        private static void AttachSmokeParticleEffect(Transform debris)
        {
            ParticleSystem smokeEffectPrefab = Resources.Load<ParticleSystem>(SmokeEffectPath);
            ParticleSystem smokeParticles = Object.Instantiate(smokeEffectPrefab, debris, false);
            smokeParticles.Play();
        }

        private static FalconTrail AttachRandomEffect(Transform debris)
        {
            // Integer Random.Range excludes the upper bound, so 0, 1 and 2 are picked with equal
            // odds.
            int randomPick = Random.Range(0, 3);
            FalconTrail trail = null;

            switch (randomPick)
            {
                case 0:
                    trail = AttachFireTrailEffect(debris);
                    break;
                case 1:
                    trail = AttachSmokeTrailEffect(debris);
                    break;
                case 2:
                    AttachSmokeParticleEffect(debris);
                    break;
            }

            return trail;
        }
    }
}
