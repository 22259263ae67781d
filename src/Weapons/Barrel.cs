using UnityEngine;
using Falcon.Utilities;

namespace Falcon.Weapons
{
    /// <summary>
    /// This is a wrapper around a gun barrel, it stores two properties to determine how far to fire from,
    /// has muzzle flash logic, and is the anchorpoint to determine where to send projectiles.
    /// </summary>
    public class Barrel
    {
        /// <summary>
        /// The properties of this barrel, has the distances and things to help find where it is for projectiles.
        /// </summary>
        private BarrelProperties properties;
        /// <summary>
        /// How far the barrel is retracted from its starting point.
        /// </summary>
        private float recoil = 0;
        /// <summary>
        /// The particle system when a shell leaves the barrel.
        /// </summary>
        private ParticleSystem muzzleFlash;
        /// <summary>
        /// A value to use aim assist and aim the projectiles towards a set target.
        /// </summary>
        public bool UseAimAssist = false;
        /// <summary>
        /// The bullets pooled to fire out from this barrel.
        /// </summary>
        private ObjectPoolActive<Bullet> pooledBullets;

        /// <summary>
        /// The transform in the hierarchy.
        /// </summary>
        public Transform Transform => properties.Transform;

        /// <summary>
        /// The transform where projectiles leave this gun from.
        /// </summary>
        public Transform FirePoint => properties.FirePoint;

        /// <summary>
        /// The rigidbody of this barrel that adds extra force to the body in recoil so it feels more lively.
        /// </summary>
        public Rigidbody Rigidbody => properties.Rigidbody;

        /// <summary>
        /// The rest position that every recoil offset is measured from, in the parent's space.
        /// </summary>
        private Vector3 localStartPosition = Vector3.zero;
        public string GunName = "";

        /// <summary>
        /// Constructor that initializes the properties of this gun barrel.
        /// </summary>
        /// <param name="props">The gun's properties.</param>
        public Barrel(BarrelProperties props, Bullet bulletPrefab, int maxBulletCount, string gunName)
        {
            // Must be assigned first, because FirePoint and Transform below read through it.
            properties = props;
            GunName = gunName;
            // Parented to the barrel transform, so the flash follows the barrel as it recoils.
            if (properties.MuzzleFlashPrefab != null)
                muzzleFlash = UnityEngine.Object.Instantiate(properties.MuzzleFlashPrefab, FirePoint.position, FirePoint.rotation, Transform);
            // Captured at construction, before any shot has moved the barrel.
            localStartPosition = Transform.localPosition;
            UseAimAssist = props.UseAimAssist;
            pooledBullets = new ObjectPoolActive<Bullet>(bulletPrefab, maxBulletCount, true);
        }

        /// <summary>
        /// Update the logic of the gun barrel.
        /// </summary>
        public void UpdateBarrel()
        {
            //if not using recoil do nothing in update.
            if (!properties.UseRecoil) return;

            //Slowly return back to its starting distance.
            //Avoids popping back...
            recoil = Mathf.MoveTowards(recoil, 0f, properties.RecoilRecovery * Time.deltaTime);

            //If not yet at the start position
            if (recoil > Mathf.Epsilon)
            {
                //subtract the recoil position from the starting position
                Transform.localPosition = localStartPosition - Vector3.forward * recoil;
            }
        }

        /// <summary>
        /// Fires a bullet from the gun barrel.
        /// </summary>
        /// <param name="muzzleVelocity">The speed of the bullet.</param>
        /// <param name="deviation">The std dev of the spread at the given point.</param>
        /// <param name="aimPosition">The position to aim the bullet towards when aim assist is used.</param>
        /// <param name="parentVelocity">The velocity of the object's parent.</param>
        public void FireFromBarrel(float muzzleVelocity, float deviation, Vector3 aimPosition, Vector3 parentVelocity)
        {
            //Set the rotation for the initial firing.
            Quaternion bulletDirection = FirePoint.rotation;

            //If using aim assist then change the rotation towards the aim position.
            if (UseAimAssist == true)
            {
                Quaternion desiredDirection = Quaternion.LookRotation(aimPosition - FirePoint.position, FirePoint.up);
                // Turns at most AimAssistAngle degrees toward the target. For example, a target
                // 10° off with a 3° limit is only corrected by 3°.
                bulletDirection = Quaternion.RotateTowards(bulletDirection, desiredDirection, properties.AimAssistAngle);
            }

            //Grab a bullet from the pool, turn it on and set it up to be ready to fire.
            Bullet bullet = pooledBullets.GetPooledObject();
            bullet.gameObject.SetActive(true);
            bullet.AddIgnoredRigidbody(Rigidbody);
            bullet.GunFiredFrom = GunName;
            //Fire the bullet out from the barrel with the set velocity and deviation.
            bullet.Fire(properties.Owner, FirePoint.position, bulletDirection, parentVelocity, muzzleVelocity, deviation);

            //try to play the muzzle flash if there is one.
            if (muzzleFlash != null)
                muzzleFlash.Play();

            //if using recoil then also add to the recoil amount.
            if (properties.UseRecoil)
            {
                // Sets rather than adds, so rapid fire never pushes the barrel further back than
                // RecoilDistance.
                recoil = properties.RecoilDistance;
                // Applied at once so the kick shows on the firing frame. UpdateBarrel then eases
                // it back.
                Transform.localPosition = localStartPosition - Vector3.forward * recoil;
            }
            // This impulse does not depend on UseRecoil. It pushes opposite the barrel's forward,
            // at the barrel's position.
            if(properties.RecoilForce > 0 && Rigidbody != null)
                Rigidbody.AddForceAtPosition( -Transform.forward * properties.RecoilForce, Transform.position, ForceMode.Impulse);

        }
        public void ClearBulletPool()
        {
            pooledBullets.Clear();
        }

        /// <summary>
        /// Removes the flash made in the constructor. It is also destroyed along with the barrel
        /// transform it is parented to.
        /// </summary>
        public void DestroyMuzzleFlash() { if (muzzleFlash != null) UnityEngine.Object.Destroy(muzzleFlash.gameObject); }
    }
}
