using System.Collections.Generic;
using Falcon.Game2.Cameras;
using Falcon.Targeting;
using Falcon.Vehicles;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Falcon.Weapons
{
    /// <summary>
    /// A gun on an aircraft or a vehicle turret. While IsFiring it fires pooled Bullets through its
    /// Barrels at the rate of its GunData, one round per FireDelay seconds, until the ammo runs out.
    /// Sequential firing takes the barrels in turn; otherwise every barrel fires each round.
    /// </summary>
    public class Gun : MonoBehaviour
    {
        [Tooltip("Round fired when the gun data names no projectile.")]
        [SerializeField] private Bullet bulletPrefab;
        [Tooltip("Muzzle flash used when the gun data names none.")]
        [SerializeField] private ParticleSystem muzzleFlashPrefab;
        [Tooltip("Most degrees that aim assist turns a round toward TargetPosition.")]
        [SerializeField] private float aimAssistAngle = 2f;

        /// <summary>
        /// Invoked for every round that leaves a barrel.
        /// </summary>
        public UnityEvent OnFired = new UnityEvent();

        private GunData data = new GunData();
        private readonly List<Barrel> barrels = new List<Barrel>();
        /// <summary>
        /// The body the gun rides on: rounds inherit its velocity and pass through it.
        /// </summary>
        private Rigidbody parentRigidbody;
        private readonly List<Rigidbody> ignoredRigidbodies = new List<Rigidbody>();
        private int nextBarrel;
        private float fireCooldown;
        private bool useAimAssist;

        public bool IsFiring { get; set; }

        /// <summary>
        /// When off, firing does not draw on AmmoCount.
        /// </summary>
        public bool UseAmmo { get; set; }

        public int AmmoCount { get; private set; }

        public bool HasAmmo => !UseAmmo || AmmoCount > 0;

        public bool UseAimAssist
        {
            get => useAimAssist;
            set
            {
                useAimAssist = value;
                foreach (Barrel barrel in barrels)
                {
                    barrel.UseAimAssist = value;
                }
            }
        }

        /// <summary>
        /// The point aim assist turns the rounds toward.
        /// </summary>
        public Vector3 TargetPosition { get; set; }

        public Bullet BulletPrefab => bulletPrefab;

        public float MuzzleVelocity => data.Gun.MuzzleVelocity;

        /// <summary>
        /// How far a round flies before its time to live runs out.
        /// </summary>
        public float MaxRange => MuzzleVelocity * bulletPrefab.TimeToLive;

        public void InitializeFixedGun(GunData gunData, List<Transform> barrelTransforms, float recoilForce)
        {
            LoadGunData(gunData);

            Target owner = GetComponentInParent<Target>();
            foreach (Transform barrelTransform in barrelTransforms)
            {
                AddBarrel(new BarrelProperties
                {
                    Owner = owner,
                    Transform = barrelTransform,
                    FirePoint = barrelTransform,
                    Rigidbody = parentRigidbody,
                    UseAimAssist = useAimAssist,
                    AimAssistAngle = aimAssistAngle,
                    RecoilForce = recoilForce
                });
            }

            // A gun whose barrels are missing from the model fires from its own transform.
            if (barrels.Count == 0)
            {
                AddBarrel(new BarrelProperties { Owner = owner, Transform = transform, FirePoint = transform, Rigidbody = parentRigidbody, UseAimAssist = useAimAssist, AimAssistAngle = aimAssistAngle, RecoilForce = recoilForce });
            }
        }

        /// <summary>
        /// The barrel is the first part of the vehicle model whose name starts with the turret's
        /// Barrels name; it recoils as the turret data says.
        /// </summary>
        public void InitializeVehicleTurretGun(VehicleTurretData turretData, GunData gunData, GameObject vehicleModel)
        {
            LoadGunData(gunData);

            Transform barrelTransform = TurretAim.FindModelPart(vehicleModel, turretData.Model.Barrels);
            if (barrelTransform == null)
            {
                barrelTransform = transform;
            }

            AddBarrel(new BarrelProperties
            {
                Owner = GetComponentInParent<Target>(),
                Transform = barrelTransform,
                FirePoint = barrelTransform,
                Rigidbody = parentRigidbody,
                UseAimAssist = useAimAssist,
                AimAssistAngle = aimAssistAngle,
                UseRecoil = turretData.Recoil.HasRecoil,
                RecoilForce = turretData.Recoil.Force,
                RecoilDistance = turretData.Recoil.Distance,
                RecoilRecovery = turretData.Recoil.Recovery
            });
        }

        public void ReloadAmmo()
        {
            AmmoCount = data.AmmoCount;
        }

        public Transform GetFirePoint(int index = 0)
        {
            return barrels.Count > 0 ? barrels[index % barrels.Count].FirePoint : transform;
        }

        /// <summary>
        /// Traces a round from the first fire point in steps of timeStep seconds, as the bullets
        /// fly, for as long as a round lives. On a miss the hit's point is the last traced position.
        /// </summary>
        public (bool hit, RaycastHit hitInfo) GetPredictedImpactPoint(float timeStep, Vector3 shooterVelocity)
        {
            Transform firePoint = GetFirePoint(0);
            Vector3 position = firePoint.position;
            Vector3 velocity = shooterVelocity + firePoint.forward * MuzzleVelocity;
            Vector3 acceleration = Physics.gravity * bulletPrefab.GravityModifier;
            RaycastHit hit = new RaycastHit();

            for (float t = 0f; t < bulletPrefab.TimeToLive; t += timeStep)
            {
                velocity += acceleration * timeStep;
                Vector3 step = velocity * timeStep;
                if (Bullet.FindHit(position, step, ignoredRigidbodies, out hit))
                {
                    return (true, hit);
                }

                position += step;
                hit.point = position;
            }

            return (false, hit);
        }

        private void LoadGunData(GunData gunData)
        {
            ClearBarrels();

            data = gunData;
            UseAmmo = gunData.UseAmmo;
            AmmoCount = gunData.AmmoCount;

            if (gunData.Projectile.Length > 0)
            {
                bulletPrefab = Resources.Load<Bullet>(gunData.Projectile);
            }
            if (gunData.MuzzleFlash.Length > 0)
            {
                muzzleFlashPrefab = Resources.Load<ParticleSystem>(gunData.MuzzleFlash);
            }

            parentRigidbody = GetComponentInParent<Rigidbody>();
            ignoredRigidbodies.Clear();
            if (parentRigidbody != null)
            {
                ignoredRigidbodies.Add(parentRigidbody);
            }
        }

        private void AddBarrel(BarrelProperties properties)
        {
            properties.MuzzleFlashPrefab = muzzleFlashPrefab;
            // Enough pooled rounds for every round one barrel can have in the air at once, at the
            // shortest randomized delay.
            float shortestDelay = data.Gun.FireDelay * (1f - Mathf.Clamp01(data.Gun.FireDelayRandomization));
            int roundsInFlight = Mathf.CeilToInt(bulletPrefab.TimeToLive / (shortestDelay > 0f ? shortestDelay : Time.fixedDeltaTime)) + 1;
            barrels.Add(new Barrel(properties, bulletPrefab, roundsInFlight, data.Name));
        }

        private void ClearBarrels()
        {
            foreach (Barrel barrel in barrels)
            {
                barrel.ClearBulletPool();
            }
            barrels.Clear();
            nextBarrel = 0;
        }

        private void Update()
        {
            foreach (Barrel barrel in barrels)
            {
                barrel.UpdateBarrel();
            }
        }

        /// <summary>
        /// Rounds are fired in the physics step, several in one step when the delay is shorter
        /// than the step. The cooldown carries over between steps, so the rate holds on average.
        /// </summary>
        private void FixedUpdate()
        {
            fireCooldown -= Time.fixedDeltaTime;

            if (!IsFiring || barrels.Count == 0)
            {
                fireCooldown = Mathf.Max(fireCooldown, 0f);
                return;
            }

            while (fireCooldown <= 0f && HasAmmo)
            {
                FireRound();
                // FireDelayRandomization is a fraction of the delay, drawn anew for each round. A
                // delay of zero fires one round per step.
                float delay = data.Gun.FireDelay * (1f + Random.Range(-data.Gun.FireDelayRandomization, data.Gun.FireDelayRandomization));
                fireCooldown += delay > 0f ? delay : Time.fixedDeltaTime;
            }
        }

        private void FireRound()
        {
            if (data.Gun.UseSequentialFiring)
            {
                FireBarrel(barrels[nextBarrel]);
                nextBarrel = (nextBarrel + 1) % barrels.Count;
            }
            else
            {
                foreach (Barrel barrel in barrels)
                {
                    if (HasAmmo)
                    {
                        FireBarrel(barrel);
                    }
                }
            }

            Vector3 position = transform.position;
            if (data.Shake.IsContinuous)
            {
                CameraShake.SetMinShakeAtPosition(position, data.Shake.MinRadius, data.Shake.MaxRadius, data.Shake.Power);
            }
            else
            {
                CameraShake.AddShakeAtPosition(position, data.Shake.MinRadius, data.Shake.MaxRadius, data.Shake.Power);
            }
        }

        private void FireBarrel(Barrel barrel)
        {
            Vector3 parentVelocity = parentRigidbody != null ? parentRigidbody.GetPointVelocity(barrel.FirePoint.position) : Vector3.zero;
            barrel.FireFromBarrel(MuzzleVelocity, data.Gun.Deviation, TargetPosition, parentVelocity);

            if (UseAmmo)
            {
                AmmoCount--;
            }

            OnFired.Invoke();
        }

        private void OnDestroy()
        {
            ClearBarrels();
        }
    }
}
