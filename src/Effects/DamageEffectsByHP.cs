/*
 * Spawns particle effects as an owned Damageable loses hit points, and each configured effect
 * fires once its threshold is reached. The handler is subscribed to OnDamaged only while enabled.
 * It computes each effect's hit-point trigger, rolls the spawn chance, then places and plays a new
 * particle instance. Attached instances are recorded so CleanUpEffects can later stop and detach
 * them.
 */
using Falcon.Damage;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Falcon.Effects
{
    public class DamageEffectsByHP : MonoBehaviour
    {
        [System.Serializable]
        public class DamageEffect
        {
            public ParticleSystem ParticlePrefab;
            public Transform SpawnLocation;
            [Range(0f, 1f)]
            public float SpawnChance = 1f;
            public bool SpawnEffectAtImpact = true;
            public bool AttachToParent = false;
            public bool TriggerWithPercent = true;
            public int TriggerHp = 50;
            [Range(0f, 1f)]
            public float TriggerPercent = 0.5f;
            [HideInInspector]
            public bool WasTriggered = false;
        }

        [FormerlySerializedAs("effects")]
        public List<DamageEffect> Effects = new List<DamageEffect>();
        [SerializeField]
        private Damageable ownDamage;
        List<ParticleSystem> SpawnedEffects = new List<ParticleSystem>();

        private void OnEnable()
        {
            ownDamage.OnDamaged.AddListener(HandleReceivedDamage);
        }

        private void OnDisable()
        {
            ownDamage.OnDamaged.RemoveListener(HandleReceivedDamage);
        }

        public void HandleReceivedDamage(DamageSource damageSource)
        {
            foreach (var effect in Effects)
            {
                if (!effect.WasTriggered)
                {
                    // Percent mode floors MaxHitpoints times TriggerPercent: with 250 max and 0.5
                    // that is 125, so the effect fires once HitPoints is 125 or lower.
                    int hpTrigger = effect.TriggerWithPercent ? Mathf.FloorToInt(ownDamage.MaxHitpoints * effect.TriggerPercent) : effect.TriggerHp;
                    Transform spawnLocation = effect.SpawnLocation != null ? effect.SpawnLocation : transform;

                    if (hpTrigger >= ownDamage.HitPoints)
                    {
                        // Marked before the chance roll, so a failed roll is not retried on later
                        // damage.
                        effect.WasTriggered = true;

                        if (Random.Range(0f, 1f) <= effect.SpawnChance)
                        {
                            Vector3 position;
                            if (effect.SpawnEffectAtImpact)
                            {
                                // Impact mode uses the struck collider's transform position, and
                                // falls back to this object when the damage source has no
                                // collider.
                                position = effect.SpawnEffectAtImpact && damageSource.HitCollider != null ? damageSource.HitCollider.transform.position : transform.position;
                            }
                            else
                            {
                                position = spawnLocation.position;
                            }
                            ParticleSystem particles = Instantiate(effect.ParticlePrefab, position, transform.rotation);
                            particles.Play();

                            if (effect.AttachToParent)
                            {
                                // Keeps the world pose while parenting, so the effect then follows
                                // the spawn location.
                                particles.transform.SetParent(spawnLocation, true);
                                SpawnedEffects.Add(particles);
                            }
                        }
                    }
                }
            }
        }

        public void CleanUpEffects()
        {
            foreach (ParticleSystem particle in SpawnedEffects)
            {
                particle.Stop();
                particle.transform.SetParent(null);
            }
        }
    }
}
