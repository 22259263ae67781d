using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Falcon.Targeting;

namespace Falcon.Damage
{
    [Serializable]
    public class DamageEvent : UnityEvent<DamageSource> { }

    public class Damageable : MonoBehaviour
    {
        /// <summary>
        /// The maximum hitpoints of this object.
        /// </summary>
        public int MaxHitpoints { get { return maxHP; } set
            {
                // Setting the maximum also refills current hit points to that maximum.
                maxHP = value;
                HitPoints = maxHP;
            }
        }
        /// <summary>
        /// The FormerlySerializedAs attribute keeps values saved under the old field name.
        /// </summary>
        [SerializeField, FormerlySerializedAs("maxpHP")] private int maxHP = 100;

        /// <summary>
        /// Percentage of hitpoints remaining compared to the maximum.
        /// </summary>
        public float HitPointsNormalized { get { return (float)HitPoints / maxHP; } }
        /// <summary>
        /// The current hitpoints.
        /// </summary>
        public int HitPoints { get; set; }

        public float DifficultyMultiplier = 1f;
        public bool IsInvincible = false;
        public bool SuppressGlobalMessages = false;
        public bool IsAlive { get { return !IsDestroyed; } }
        public bool IsDestroyed { get; private set; }
        /// <summary>
        /// Whether this object's hitpoints are below maximum.
        /// </summary>
        public bool IsDamaged { get { return HitPoints < maxHP; } }
        public Target Target { get; private set; } = null;
        public TargetType TargetType { get { return Target != null ? Target.TargetType : TargetType.None; } }
        public int Armor = 0;
        /// <summary>
        /// Used for calculating kill credits.
        /// </summary>
        public DamageSource MostRecentDamage { get; private set; } = new DamageSource();
        public float SecondsSinceLastDamage { get { return MostRecentDamage.GetSecondsSinceLastDamage(); } }

        [Tooltip("When these receive damage, it will mirrored onto this one.")]
        [SerializeField]
        private List<Damageable> mirrorDamageFrom = new List<Damageable>();

        public DamageEvent OnDamaged;
        public UnityEvent OnRevived;
        public UnityEvent OnDestroyed;
        public event Action<DestroyedEvent> OnDestroyedAction;

        /// <summary>
        /// Action that happens when anything is destroyed including this.
        /// </summary>
        public static event Action<DestroyedEvent> OnAnythingDestroyed;

        private void Awake()
        {
            HitPoints = maxHP;
            MostRecentDamage = new DamageSource();
            // The Target is looked up on this object or its parents. It stays null if there is
            // none.
            Target = GetComponentInParent<Target>();
        }

        private void OnEnable()
        {
            // Mirror subscriptions follow the enabled state. They are added here and removed in
            // OnDisable.
            foreach (Damageable damageable in mirrorDamageFrom)
            {
                damageable.OnDamaged.AddListener(ApplyDamageFromImpact);
            }
        }

        private void OnDisable()
        {
            foreach (Damageable damageable in mirrorDamageFrom)
            {
                damageable.OnDamaged.RemoveListener(ApplyDamageFromImpact);
            }
        }

        /// <summary>
        /// Destroys this object without any effects.
        /// </summary>
        public void InstantlyDestroy()
        {
            // Maximum penetration makes the hit pass any armor. The damage is raised so that a
            // difficulty multiplier below 1 still takes all hit points; invincibility and a
            // multiplier of 0 still guard the object.
            ApplyDamageFromImpact(new DamageSource
            {
                Damage = Mathf.CeilToInt(MaxHitpoints / Mathf.Min(DifficultyMultiplier, 1f)),
                Penetration = DamageSource.MaxPenetration,
                SourceTarget = Target,
                IsCausedByWeapon = false,
                Weapon = "World",
            });
        }

        /// <summary>
        /// Restores previously destroyed object.
        /// </summary>
        public void Revive()
        {
            // Revive restores full hit points and clears the destroyed flag. OnDestroyed is not
            // reversed here.
            HitPoints = maxHP;
            IsDestroyed = false;
            OnRevived.Invoke();
        }

        /// <summary>
        /// Debug method: Applies an amount of damage.
        /// </summary>
        public void ApplyDebugDamage(int hp)
        {
            ApplyDamageFromImpact(new DamageSource
            {
                Damage = hp,
                Penetration = DamageSource.MaxPenetration,
                SourceTarget = Target,
                HitPosition = transform.position,
                IsCausedByWeapon = false,
                Weapon = "Debug"
            });
        }
        #region Stats

        public bool GetIsPenetratingHit(int penetration)
        {
            // A penetration equal to the armor counts as penetrating.
            return penetration >= Armor;
        }

        #endregion

        #region Damage
        public void ApplyDamageFromExplosion(DamageSource damageSource)
        {
            // Each point of armor above the penetration divides the damage further, and the
            // divisor is at least 1. Integer division truncates the result. For example, armor 5
            // and penetration 2 give a divisor of 4, so 100 damage becomes 25.
            int definiteDamageReduction = Armor - damageSource.Penetration + 1;
            definiteDamageReduction = Mathf.Max(1, definiteDamageReduction);

            int finalDamage = damageSource.Damage / definiteDamageReduction;

            ApplyFinalDamage(damageSource, finalDamage);
        }

        public void ApplyDamageFromImpact(DamageSource damageSource)
        {
            // Impact damage is all or nothing: full damage if the hit penetrates, otherwise none.
            int finalDamage = GetIsPenetratingHit(damageSource.Penetration) ? damageSource.Damage : 0;

            ApplyFinalDamage(damageSource, finalDamage);
        }

        private void ApplyFinalDamage(DamageSource damageSource, int finalDamage)
        {
            // Damage of zero or less, invincibility, or a non-positive multiplier returns early.
            // In those cases no event fires and the recent-damage record is not touched.
            if (IsDestroyed)
            {
                return;
            }
            if (IsInvincible)
            {
                return;
            }
            if (DifficultyMultiplier <= 0)
            {
                return;
            }
            if (finalDamage <= 0)
            {
                return;
            }
            // The multiplier is applied after armor. For example, 10 damage at 1.3 removes 13 hit
            // points.
            HitPoints -= Mathf.RoundToInt(finalDamage * DifficultyMultiplier);

            if (damageSource.IsCausedByWeapon)
            {
                MostRecentDamage = MostRecentDamage.MergeWithDamageSource(damageSource);
            }
            // OnDamaged fires before the destroyed check. Mirroring Damageables receive the
            // unscaled source here and apply impact rules with their own armor.
            OnDamaged.Invoke(damageSource);

            // The destroyed flag is set before the events fire, so any damage that arrives inside
            // those listeners is ignored.
            if (!IsDestroyed && HitPoints <= 0)
            {
                IsDestroyed = true;
                Debug.Log(name + ": Is destroyed!");
                OnDestroyed.Invoke();
                DestroyedEvent destroyedEvent = new DestroyedEvent
                {
                    Destroyed = this,
                    DamageSource = damageSource
                };
                OnDestroyedAction?.Invoke(destroyedEvent);
                // The static event fires for every Damageable, after the instance event has fired.
                OnAnythingDestroyed?.Invoke(destroyedEvent);
            }
        }

        /// <summary>
        /// Adding the same Damageable twice subscribes it twice, so its damage is mirrored twice.
        /// </summary>
        public void AddDamageToBeMirroredFrom(Damageable damageable)
        {
            this.mirrorDamageFrom.Add(damageable);
            damageable.OnDamaged.AddListener(this.ApplyDamageFromImpact);
        }

        public void RemoveDamageMirror(Damageable toRemove)
        {
            // Removing a source that was never added does nothing.
            if (this.mirrorDamageFrom.Contains(toRemove))
            {
                this.mirrorDamageFrom.Remove(toRemove);
                toRemove.OnDamaged.RemoveListener(this.ApplyDamageFromImpact);
            }
        }

        public void AddDamageToBeMirroredFrom(List<Damageable> damageables)
        {
            foreach (Damageable damageable in damageables)
            {
                this.mirrorDamageFrom.Add(damageable);
                damageable.OnDamaged.AddListener(this.ApplyDamageFromImpact);
            }
        }

        /// <summary>
        /// Removes all damage mirroring from other damageables.
        /// </summary>
        public void ClearMirroredDamageSources()
        {
            foreach (Damageable damageable in mirrorDamageFrom)
            {
                damageable.OnDamaged.RemoveListener(this.ApplyDamageFromImpact);
            }
            mirrorDamageFrom.Clear();
        }

        /// <summary>
        /// If this game object has children with damageable components, follow all of those.
        /// </summary>
        public void AssignAllChildrenAsInherited()
        {
            // This only replaces the list and does not subscribe. The listeners attach on the next
            // OnEnable. This object's own Damageable is left out of the list.
            mirrorDamageFrom = new List<Damageable>(GetComponentsInChildren<Damageable>());
            mirrorDamageFrom.Remove(this);
        }

        #endregion

    }
}
