/*
 * Holds one hit's damage figures, its source target, the collider and point it struck, and the
 * game time it was made, as a value passed to damage receivers. The full constructor stamps the
 * current Time.time and the copy constructor keeps the original stamp. MergeWithDamageSource reads
 * that stamp to fold a new hit into a running total from the same source.
 */
using UnityEngine;
using Falcon.Targeting;

namespace Falcon.Damage
{
    public struct DamageSource
    {
        /// <summary>
        /// The impact check is penetration &gt;= Armor, so this value passes any armor an int can
        /// hold.
        /// </summary>
        public const int MaxPenetration = int.MaxValue;

        public int Damage;
        public int Penetration;
        public int CriticalHitChance;
        public int MaxCriticalHits;
        public Target SourceTarget;
        /// <summary>
        /// The collider that this damage originally hit.
        /// </summary>
        public Collider HitCollider;
        public Vector3 HitPosition;
        /// <summary>
        /// Seconds of Time.time when the value was built; a default-constructed value holds 0.
        /// </summary>
        public float DamageTime;
        public string Weapon;
        public bool IsCausedByWeapon;

        public DamageSource(DamageSource damageSource)
        {
            this.Damage = damageSource.Damage;
            this.Penetration = damageSource.Penetration;
            this.CriticalHitChance = damageSource.CriticalHitChance;
            this.MaxCriticalHits = damageSource.MaxCriticalHits;
            this.SourceTarget = damageSource.SourceTarget;
            this.HitCollider = damageSource.HitCollider;
            this.HitPosition = damageSource.HitPosition;
            this.DamageTime = damageSource.DamageTime;
            this.Weapon = damageSource.Weapon;
            this.IsCausedByWeapon = damageSource.IsCausedByWeapon;
        }

        public DamageSource(int damage, int penetration, int criticalHitChance, int maxCriticalHits, Target source, Collider hitCollider, Vector3 hitPosition, bool isCausedByWeapon, string weapon)
        {
            this.Damage = damage;
            this.Penetration = penetration;
            this.CriticalHitChance = criticalHitChance;
            this.MaxCriticalHits = maxCriticalHits;
            this.SourceTarget = source;
            this.HitCollider = hitCollider;
            this.HitPosition = hitPosition;
            this.DamageTime = Time.time;
            this.Weapon = weapon;
            this.IsCausedByWeapon = isCausedByWeapon;
        }

        /// <summary>
        /// other is a copy, so adding to it leaves the caller's value alone. Take the same source,
        /// with this hit at most 5 s old: 30 damage here plus 20 in other returns 50, carrying
        /// other's newer DamageTime, so each merge restarts the window. Otherwise other comes back
        /// unchanged.
        /// </summary>
        public DamageSource MergeWithDamageSource(DamageSource other)
        {
            if (this.SourceTarget != other.SourceTarget || this.GetSecondsSinceLastDamage() > 5f)
            {
                return other;
            }

            other.Damage += this.Damage;

            return other;
        }

        public float GetSecondsSinceLastDamage()
        {
            return Time.time - DamageTime;
        }
    }
}
