/*
 * Counts down a lifetime for a debris piece, then destroys it while leaving any trail behind to
 * fade out. It also plays a soft or hard impact effect when it hits something, at most once per
 * second.
 */
using UnityEngine;
using Falcon.World;

namespace Falcon.Effects
{
    public class DebrisPart : MonoBehaviour
    {
        public float TimeToLive = 10f;

        private float lastImpactTime = -100f;
        public FalconTrail Trail;

        private void Update()
        {
            TimeToLive -= Time.deltaTime;

            if(TimeToLive <= 0f)
            {
                if(Trail != null)
                {
                    // Detaching first keeps the trail alive after this object is destroyed. With
                    // DestroyWhenFinished set and emission off, the trail removes itself once its
                    // points expire.
                    Trail.transform.SetParent(null);
                    Trail.DestroyWhenFinished = true;
                    Trail.SetEmitting(false);
                }

                Destroy(gameObject);
            }
        }


        void OnCollisionEnter(Collision c)
        {
            // Cooldown-Check
            if (Time.time - lastImpactTime < 1.0f) return;

            var library = Resources.Load<MaterialLibrary>("GameMaterials");
            PhysicMaterial mat = c.collider.sharedMaterial;

            // 1) Wasser: kein Effekt
            if (!library.IsWater(mat))
            {
                // 2) Boden: weicher oder harter Einschlag
                if (library.IsGround(mat))
                {
                    var prefabSoft = Resources.Load<ParticleSystem>("Effects/Collision/CollisionImpactSoft");
                    Instantiate(prefabSoft, c.contacts[0].point, Quaternion.identity).Play();
                }
                else
                {
                    var prefabHard = Resources.Load<ParticleSystem>("Effects/Collision/CollisionImpactHard");
                    Instantiate(prefabHard, c.contacts[0].point, Quaternion.identity).Play();
                }
            }

            // Set even when water skips the effect, so the cooldown also covers water hits.
            lastImpactTime = Time.time;
        }
    }
}
