/*
 * Drives one vehicle gun. Each physics step it may advance a burst timer and refreshes a
 * noise-based aim error for air targets. It then either aims and fires at the TargetingSystem's
 * target or idles. Fire is allowed only when TurretAim reports it is aimed, a random aiming delay
 * has run out while the target stayed visible and in range, and any burst is active.
 * InitializeTurret configures everything from VehicleTurretData and the loaded gun data, replaces
 * the targeting system, and computes the same range values as Start.
 */
using System;
using Falcon.Audio;
using Falcon.Targeting;
using Falcon.Utilities;
using Falcon.Weapons;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Falcon.Vehicles
{
    public class VehicleGunTurret : MonoBehaviour, IAutoReferenceAssignable
    {
        [Header("Required References")]
        [SerializeField] private TurretAim aim;
        [SerializeField] private Gun gun;
        [SerializeField] private TargetingSystem targetingSystem;
        [SerializeField] private GunAudio gunAudio;

        [Header("Targeting")]
        [Tooltip("Hard limit for range that something can be targeted by this turret.")]
        public float MaxRange = 1000f;
        /// <summary>
        /// The smaller of MaxRange and the gun's own range; targets at or beyond it are never fired
        /// on.
        /// </summary>
        public float TrueMaxRange { get; private set; } = 1000f;

        [Tooltip("After acquiring a target, it takes at least this long before the turret can fire.")]
        public float AimingTimeMin = 1f;

        [Tooltip("After acquiring a target, it takes at most this long before the turret can fire.")]
        public float AimingTimeMax = 3f;

        [Header("Burst fire")]
        [Tooltip("When true, gun always fires in bursts. Note that in order for the bullet to inherit velocity, burst fire requires that this gun be a child of a Rigidbody.")]
        [SerializeField] private bool IsBurstFiring = false;

        [Tooltip("How long in seconds each burst will be.")]
        [SerializeField] private float BurstLength = 1.5f;

        [Tooltip("Time after a burst before a new burst can be started.")]
        [SerializeField] private float BurstDelay = 3f;

        [Header("Inaccuracy")]
        public float Leading = 100f;
        public float MinError = 15f;
        public float MaxError = 250f;
        [SerializeField, Range(1f, 10f)] private float offsetSpeed = 2f;
        [Tooltip("Below this distance, the gun will aim perfectly at the target.")]
        public float EffectiveRange = 300f;

        /// <summary>
        /// Reads through the assigned TargetingSystem, so it follows whichever system
        /// InitializeTurret installs.
        /// </summary>
        public Target Target => targetingSystem.Target;
        private Target lastTarget;
        private float aimCooldown = 0f;
         
        private Vector3 lastPosSelf = Vector3.zero;
        private Vector3 lastPosTarget = Vector3.zero;
        private Vector3 lastVelTarget = Vector3.zero;
        private Vector3 trueAimPosition = Vector3.zero;
        private Vector3 aimOffset = Vector3.zero;

        private bool hasLineOfSight;
        private float lineOfSightCooldown;
        private const float LineOfSightDelay = 0.5f;

        private float burstCooldown;
        private float burstTimeLeft = 0f;
        private bool isBurstCurrentlyFiring = false;

        private float seed;

        /// <summary>
        /// Compares with the target stored at the end of the previous FixedUpdate.
        /// </summary>
        private bool WasTargetChanged => Target != lastTarget;

        private void Awake()
        {
            // Random starting values spread the bursts and aiming delays of different turrets
            // apart, and the seed gives each turret its own noise pattern.
            burstCooldown = Random.Range(0f, BurstDelay);

            aimCooldown = GetRandomAimCooldown();
            seed = Random.Range(0f, 1000f);
        }

        private void Start()
        {
            TrueMaxRange = Mathf.Min(MaxRange, gun.MaxRange);
            // Targeting reaches 10% further than firing. With MaxRange 1000 and a gun range of
            // 800, TrueMaxRange is 800 and targets are tracked out to 880, but the turret only
            // fires below 800.
            targetingSystem.MaxRange = TrueMaxRange * 1.1f;

            // Line-of-sight checks start at a random point within their 0.5 s period, so turrets
            // created together do not all test on the same step.
            lineOfSightCooldown = Random.Range(0f, LineOfSightDelay);
        }

        private void FixedUpdate()
        {
            UpdateAimOffset();

            if (IsBurstFiring)
            {
                RunBurstFire();
            }
            

            if (targetingSystem.IsTargetValid)
            {
                RunTurretOnTarget();
            }
            else
            {
                ResetTurret();
            }

            // Stored last so that, on the next step, WasTargetChanged treats this step's target as
            // the previous one.
            lastTarget = Target;
        }

        public void InitializeTurret(VehicleTurretData turretData, TargetingSystem targeting, GameObject vehicleModel)
        {
            // Makes sure gun data is loaded before the GunData lookup below.
            GunLoader.LoadAllGunsSafe();

            name = turretData.Weapon;

            MaxRange = turretData.Firing.MaxRange;

            AimingTimeMin = turretData.Firing.AimTimeMin;
            AimingTimeMax = turretData.Firing.AimTimeMax;
            IsBurstFiring = turretData.Firing.IsBurstFiring; 
            BurstLength = turretData.Firing.BurstLength;
            BurstDelay = turretData.Firing.BurstDelay;

            Leading = turretData.Error.Leading;
            MinError = turretData.Error.MinError;
            MaxError = turretData.Error.MaxError;
            offsetSpeed = turretData.Error.OffsetSpeed;
            EffectiveRange = turretData.Error.EffectiveRange;

            aim.Initialize(turretData, vehicleModel);
            
            GunData gunData = GunLoader.GunData[turretData.Weapon];

            gun.InitializeVehicleTurretGun(turretData, gunData, vehicleModel);
            gunAudio.Initialize(gunData.Audio.Sound, gunData.Audio.IsLoopingAudio);

            targetingSystem = targeting;
            targetingSystem.ResetTargeting();

            TrueMaxRange = Mathf.Min(MaxRange, gun.MaxRange);
            targetingSystem.MaxRange = TrueMaxRange * 1.1f;
        }

        private void UpdateAimOffset()
        {
            // Returns early and leaves aimOffset as it is. The next check clears the offset for
            // targets other than fighters, attackers and bombers.
            if (MinError <= Mathf.Epsilon || Target == null)
            {
                return;
            }

            if (!IsAirTarget(Target.TargetType))
            {
                aimOffset = Vector3.zero;
                return;
            }

            aimOffset = Perlin.NoiseVec3(seed, Time.time / offsetSpeed);

            float distMod = 0f;

            // Error starts at EffectiveRange and grows by MinError per further EffectiveRange.
            // With 300 and 15, a target 900 away gives (900 − 300) / 300 × 15 = 30. Any target
            // nearer than 300 gives a negative value, which is clamped to 0. When EffectiveRange
            // is not positive, distMod stays 0 and the offset vanishes.
            if (EffectiveRange > 0)
            {
                distMod = ((Vector3.Distance(Target.Position, transform.position) - EffectiveRange) / EffectiveRange) * MinError;
                distMod = Mathf.Clamp(distMod, 0f, MaxError);
            }

            aimOffset *= distMod;
        }

        /// <summary>
        /// A two-state timer. While idle, burstCooldown counts down; on reaching zero it starts a
        /// burst and resets to BurstDelay, so the next burst begins BurstDelay after this one ends.
        /// While firing, burstTimeLeft counts down. The length of the next burst is drawn when the
        /// current one ends, between half and all of BurstLength, which is 0.75 to 1.5 s with the
        /// defaults.
        /// </summary>
        private void RunBurstFire()
        {
            if (isBurstCurrentlyFiring)
            {
                burstTimeLeft -= Time.fixedDeltaTime;
            }

            if (isBurstCurrentlyFiring && burstTimeLeft <= 0f)
            {
                isBurstCurrentlyFiring = false;

                burstTimeLeft = Random.Range((BurstLength * 0.5f), BurstLength);
            }

            if (!isBurstCurrentlyFiring)
            { 
                burstCooldown -= Time.fixedDeltaTime;
            }

            if (burstCooldown <= 0f)
            {
                burstCooldown = BurstDelay;
                
                isBurstCurrentlyFiring = true;
            }
        }

        private bool IsAirTarget(TargetType type)
        {
            return
            ( 
                (type == TargetType.Fighter) ||
                (type == TargetType.Attacker) ||
                (type == TargetType.Bomber)
            );
        }

        public void AutoAssignReferences()
        {
            // Each reference is filled from this GameObject only when unset, and each one found is
            // logged; gunAudio is never auto-assigned.
            if (aim == null)
            {
                aim = GetComponent<TurretAim>();

                if (aim != null)
                {
                    AutoAssign.Log(gameObject, aim.name, "TurretAim");
                }
            }

            if (gun == null)
            {
                gun = GetComponent<Gun>();

                if (gun != null)
                {
                    AutoAssign.Log(gameObject, gun.name, "Gun");
                }
            }

            if (targetingSystem == null)
            {
                targetingSystem = GetComponent<TargetingSystem>();

                if (targetingSystem != null)
                {
                    AutoAssign.Log(gameObject, targetingSystem.name, "Targeting");
                }
            }

            AutoAssign.SetDirty(this);
        }

        private void RunTurretOnTarget()
        {
            // A new target restarts the random aiming delay, so the turret does not fire at once
            // after switching.
            if (WasTargetChanged)
            {
                aimCooldown = GetRandomAimCooldown();
            }

            // The view check runs at most every LineOfSightDelay seconds, and the stored result is
            // used between checks.
            lineOfSightCooldown -= Time.fixedDeltaTime;
            if (lineOfSightCooldown <= 0f)
            {
                hasLineOfSight = IsPositionInView(Target.Position);
                lineOfSightCooldown = LineOfSightDelay;
            }

            bool inRange = IsPositionInRange(Target.Position);

            if (hasLineOfSight && inRange)
            {
                // The delay counts down only while the target is both visible and in range; losing
                // either restarts it in the else branch.
                aimCooldown -= Time.fixedDeltaTime;

                trueAimPosition = CalculateAimPosition();

                lastPosSelf = transform.position;
                lastPosTarget = Target.Position;
                lastVelTarget = Target.Velocity;

                // The error offset is added after the lead solution, and the gun is pointed at the
                // same offset position.
                aim.AimPosition = trueAimPosition + aimOffset;
                aim.IsIdle = false;

                gun.TargetPosition = aim.AimPosition;
                gun.IsFiring = IsFiringAllowed();
            }
            else
            {
                aimCooldown = GetRandomAimCooldown();
                gun.IsFiring = false;
                aim.IsIdle = true;
            }
        }

        private Vector3 CalculateAimPosition()
        {
            Vector3 pos = Target.Position;

            // Leading is a percentage: 100 uses the target's full velocity, 50 leads for half of
            // it, and 0 aims at the current position.
            Vector3 targetVelocity = Target.Velocity * (Leading / 100);

            // Projectiles with gravity use the iterative quadratic solver, with gravity scaled by
            // the bullet's modifier and measured from the aim origin. All others use a
            // straight-line lead from the barrels.
            if (gun.BulletPrefab.GravityModifier > Mathf.Epsilon)
            {
                bool solution = GunCalculator.GetTargetLeadingVelocityQuadratic(new GunCalculator.LaunchParams()
                {
                    distance = Vector3.Distance(aim.transform.position, Target.Position),
                    iterations = 10,
                    launcherVelocity = Vector3.zero,
                    launchPosition = aim.transform.position,
                    projectileAcceleration = Physics.gravity * gun.BulletPrefab.GravityModifier,
                    projectileSpeed = gun.MuzzleVelocity,
                    targetAcceleration = Vector3.zero,
                    targetPosition = Target.Position,
                    targetVelocity = targetVelocity
                }, out Vector3 solutionPosition);

                if (solution)
                {
                    // The solver's result is relative to the aim origin, so the origin is added
                    // back. If there is no solution, pos stays at the target's current position.
                    pos = aim.transform.position + solutionPosition;
                }
                else
                {
                    // Invalid solution
                    Debug.LogWarning(name + ": Created invalid guns solution!");
                }
            }
            else
            {
                pos = GunCalculator.ComputeGunLead(Target.Position, targetVelocity, aim.Barrels.position, Vector3.zero, gun.MuzzleVelocity);
            }
            
            return pos;
        }

        private bool IsFiringAllowed()
        {
            bool targetInSight = aim.IsAimed;
            bool aimTimeFinished = aimCooldown <= 0f;
            // Without burst fire this condition is always true.
            bool burstAllows = IsBurstFiring ? isBurstCurrentlyFiring : true;

            bool isFiring = targetInSight && aimTimeFinished && burstAllows;
            return isFiring;
        }

        private void ResetTurret()
        {
            aimCooldown = GetRandomAimCooldown();
            gun.IsFiring = false;
            aim.IsIdle = true;
        }

        private float GetRandomAimCooldown()
        {
            return Random.Range(AimingTimeMin, AimingTimeMax);
        }

        private bool IsPositionInView(Vector3 position)
        {
            // Both ends are raised 2 units so the line is not tested at ground level.
            return TerrainTools.HasLineOfSight(transform.position + Vector3.up * 2, position + Vector3.up * 2, TrueMaxRange);
        }

        private bool IsPositionInRange(Vector3 position)
        {
            // The comparison is strictly less than, so a target exactly at TrueMaxRange counts as
            // out of range.
            return Vector3.Distance(position, transform.position) < TrueMaxRange;
        }
    }
}
