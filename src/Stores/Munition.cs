/*
 * Flies a released store with its own physics rather than a Rigidbody. Launch copies the transform
 * into world-space position, rotation and inherited velocity. Each FixedUpdate then adds motor
 * thrust, gravity and altitude-scaled drag, blends seeker guidance when it applies, checks the
 * self-destruct, airburst and proximity fuzes, raycasts the step for impacts and writes the result
 * back to the transform. Before launch, InitializeSubStore (reached through Store.InitializeStore)
 * builds fins, seeker, motors and bomblets from StoreData. Explode and SelfDestruct spawn effects
 * and destroy the object, and OnDestroy removes it from the static launched lists.
 */
using Falcon.Audio;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Effects.Visibility;
using Falcon.Targeting;
using Falcon.Utilities;
using Falcon.World;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.ParticleSystem;

namespace Falcon.Stores
{
    /// <summary>
    /// Position, velocity and rotation are integrated by hand and the transform only mirrors them
    /// at the end of each FixedUpdate, so reading transform.position during a step returns where
    /// the munition was after the previous step.
    /// </summary>
    public class Munition : Store
    {
        [Header("Munition")]
        [SerializeField] private Viewable viewable;
        [SerializeField] private ShadowCasterMesh shadow;
        /// <summary>
        /// Only used by Explode to tell a water impact from a ground impact.
        /// </summary>
        [SerializeField] private MaterialLibrary materialLibrary;

        /// <summary>
        /// Set directly or through SetTarget; while guidance runs, FixedUpdate reassigns it to the
        /// seeker every step.
        /// </summary>
        [Header("Guidance")]
        public Target Target;

        public string Name => base.name;
        public Seeker Seeker => seeker;
        public bool HasSeeker => seeker != null;
        /// <summary>
        /// Reports GuidanceType.None when no seeker was built, so callers need no null check.
        /// </summary>
        public GuidanceType SeekerSignature => HasSeeker ? seeker.GuidanceProperties.GuideType : GuidanceType.None;

        /// <summary>
        /// Once set, FixedUpdate returns at once and the Rigidbody added by Jettison moves the
        /// store instead.
        /// </summary>
        public bool IsJettisoned { get; private set; }
        public bool IsLaunched { get; private set; }
        /// <summary>
        /// Grows by fixedDeltaTime only while launched and not jettisoned; the seeker delay, fuze
        /// arm time and self-destruct timer are all compared against it.
        /// </summary>
        public float SecondsSinceLaunch { get; private set; } = 0.0f;
        /// <summary>
        /// Guards the proximity and impact checks so a munition that already exploded this step
        /// does not explode again before its deferred destruction.
        /// </summary>
        public bool HasExploded { get; private set; } = false;

        /// <summary>
        /// The Target found above this store at launch; IsValidHit ignores its rigidbody, and
        /// damage sources credit it.
        /// </summary>
        private Target ownShip;
        /// <summary>
        /// Kept in world space and converted with ToUnitySpace before it reaches the transform or a
        /// raycast.
        /// </summary>
        private Vector3 position = Vector3.zero;
        private Vector3 velocity = Vector3.zero;
        private Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// Stays -1 until a raycast impact records the struck layer; Explode compares it with the
        /// terrain layer to decide on a crater.
        /// </summary>
        int impactLayer = -1;

        /// <summary>
        /// Filled by InitializeSubStore, one per motor stage whose FXParent child exists; their
        /// thrusts are summed each step.
        /// </summary>
        private List<Motor> Motors = new List<Motor>();
        /// <summary>
        /// Spawned as children during initialization and released only by a cluster airburst.
        /// </summary>
        private List<Bomblet> bomblets = new List<Bomblet>();

        private Seeker seeker;
        private DeployableFins fins;

        /// <summary>
        /// Null means an air burst to Explode; an impact sets it from the struck collider and
        /// ExplodeAsAirburst clears it.
        /// </summary>
        private PhysicMaterial impactMaterial;

        private StudioEventEmitter fireEmitter;
        private StudioEventEmitter windEmitter;
        private FMOD.Studio.PARAMETER_ID windSpeedId;

        /// <summary>
        /// Shared by every munition and capped at eight results; the raycast code reads only entry
        /// 0 and the overlap check reads only the count.
        /// </summary>
        private static RaycastHit[] raycastHits = new RaycastHit[8];
        private static Collider[] overlapHits = new Collider[8];

        public System.Action OnDestroyed;

        /// <summary>
        /// LaunchedMunitions gets every launched munition and LaunchedMissiles only those with a
        /// seeker; OnDestroy removes entries from both.
        /// </summary>
        public static List<Munition> LaunchedMunitions = new List<Munition>();
        public static List<Munition> LaunchedMissiles = new List<Munition>();

        /// <summary>
        /// Instantiate runs Awake before InitializeStore, so the emitters exist when
        /// InitializeSubStore sets the fire sound; both stop when the object is destroyed.
        /// </summary>
        private void Awake()
        {
            fireEmitter = base.gameObject.AddComponent<StudioEventEmitter>();
            fireEmitter.StopEvent = EmitterGameEvent.ObjectDestroy;

            // add wind emitter
            windEmitter = base.gameObject.AddComponent<StudioEventEmitter>();
            windSpeedId = windEmitter.GetParameterIdByName("Speed");

            windEmitter.Event = "event:/Effects/WindMotion";
            windEmitter.StopEvent = EmitterGameEvent.ObjectDestroy;
        }
        private void Start() { }
        /// <summary>
        /// Feeds the wind sound the current speed once per rendered frame, in the same units as
        /// velocity.
        /// </summary>
        private void Update()
        {
            if(IsLaunched)
                windEmitter.SetParameter(windSpeedId, velocity.magnitude, false);
        }

        /// <summary>
        /// Predicts one step of unpowered flight without touching this munition's state. Velocity
        /// is updated first and position then uses the new velocity. With Mass 227, gravity -9.81
        /// and modifier 1, gravity gives -2226.9 N, which is -9.81 m/s² after dividing by mass.
        /// Drag is 0.5·v²·Drag times normalized air density: at 200 m/s with Drag 0.05 and density
        /// 1 that is 1000 N against the motion, about 4.4 m/s².
        /// </summary>
        public (Vector3 newPosition, Vector3 newVelocity) CalculatedUnguidedMovement(Vector3 position, Vector3 velocity, float timeStep, float gravityModifier)
        {
            Vector3 gravForce = Vector3.up * StoreData.Store.Mass * Physics.gravity.y * gravityModifier;
            Vector3 dragForce = -velocity.normalized * (velocity.sqrMagnitude * 0.5f) * StoreData.Store.Drag;
            dragForce *= Atmosphere.DensityAtAltitudeMetersNormalized(position.y);

            Vector3 totalForce = gravForce + dragForce;
            Vector3 acceleration = new Vector3(totalForce.x / StoreData.Store.Mass, totalForce.y / StoreData.Store.Mass, totalForce.z / StoreData.Store.Mass);

            velocity += acceleration * timeStep;
            position += velocity * timeStep;

            return (position, velocity);
        }

        /// <summary>
        /// Casts only against terrain and buildings for the distance covered in one step; when
        /// nothing is hit, the returned hit is a stale shared-buffer entry, so read it only when
        /// isValidHit is true.
        /// </summary>
        public (bool isValidHit, RaycastHit hit) RunHitDetection(Vector3 position, Vector3 velocity, float timeStep)
        {
            int raycastMask = LayerIDs.Terrain.Mask | LayerIDs.Building.Mask;

            Vector3 origin = position;
            Vector3 direction = velocity.normalized;
            float distance = velocity.magnitude * timeStep;

            int hitCount = Physics.RaycastNonAlloc(origin, direction, raycastHits, distance, raycastMask);
            return (hitCount > 0 && IsValidHit(raycastHits[0]), raycastHits[0]);
        }

        /// <summary>
        /// Order per step: motors, forces, guided or unguided integration, self-destruct, airburst
        /// and proximity fuzes, impact raycast, then the transform write.
        /// </summary>
        private void FixedUpdate()
        {
            if (!IsLaunched || IsJettisoned)
                return;

            // propagate flight forces
            SecondsSinceLaunch += Time.fixedDeltaTime;

            // Motors advance before their Thrust is read below, so thrust reflects this step's
            // burn state.
            foreach (var motor in Motors)
                motor.Update(Time.fixedDeltaTime, velocity);

            Vector3 gravForce = Vector3.up * StoreData.Store.Mass * Physics.gravity.y;
            Vector3 dragForce = -velocity.normalized * (velocity.sqrMagnitude * 0.5f) * StoreData.Store.Drag;
            dragForce *= Atmosphere.DensityAtAltitudeMetersNormalized(position.y);

            Vector3 thrustForce = Vector3.zero;
            // Each motor pushes along the current nose, which is last step's rotation, and
            // simultaneously burning motors add up.
            foreach (var motor in Motors)
                thrustForce += transform.forward * motor.Thrust;

            Vector3 totalForce = gravForce + dragForce + thrustForce;
            Vector3 acceleration = new Vector3(totalForce.x / StoreData.Store.Mass, totalForce.y / StoreData.Store.Mass, totalForce.z / StoreData.Store.Mass);

            // orientation
            Quaternion targetRotation = Quaternion.LookRotation(velocity, transform.up);

            // propagate velocity and position
            Vector3 targetVelocity = velocity + acceleration * Time.fixedDeltaTime;
            // Guidance runs only past the seeker delay, with a target set and the seeker tracking;
            // HasGuidance guarantees InitializeSubStore created the seeker.
            if (StoreData.HasGuidance && SecondsSinceLaunch > StoreData.Guidance.SeekerDelay && Target != null && seeker.IsTracking)
            {
                seeker.AssignTarget(Target);
                seeker.Update();

                // Closure rate is the relative velocity projected onto the nose, so it is positive
                // while closing.
                float closureRate = Vector3.Dot(velocity - Target.Velocity, transform.forward);
                const float DYNAMIC_PRED_MINIMUM_KPH = 0f;
                const float DYNAMIC_PRED_MAXIMUM_KPH = 100f;
                // InverseLerp clamps to 0..1: a closure of 50 gives 0.5, which with Prediction 1
                // aims halfway between pursuit and proportional guidance. Closure at or below 0
                // gives pure pursuit, and 100 or more gives full proportional guidance.
                float normalizedClosureRateForPrediction = Mathf.InverseLerp(DYNAMIC_PRED_MINIMUM_KPH, DYNAMIC_PRED_MAXIMUM_KPH, closureRate);
                normalizedClosureRateForPrediction *= StoreData.Guidance.Prediction;
                Quaternion desiredGuidanceDirection = Quaternion.Slerp(seeker.RunPursuitGuidance(), seeker.RunProportionalGuidance(velocity), normalizedClosureRateForPrediction);
                // RotateTowards treats the limit as degrees per call, so the turn rate applies per
                // fixed step.
                float maxTurnRate = GetMaxTurnRateAtSpeed(targetVelocity.magnitude, StoreData.Guidance.MaxTurnRate, StoreData.Guidance.MaxG);
                Quaternion guidedRotation = Quaternion.RotateTowards(rotation, desiredGuidanceDirection, maxTurnRate);

                // With SpeedMinimum 75 and SpeedOptimal 150, a speed of 112.5 gives 0.5. Below the
                // minimum the munition follows its ballistic velocity and velocity-aligned
                // rotation; at optimal speed it flies along its nose with the guided rotation.
                float normalizedSpeedForLofting = Mathf.InverseLerp(StoreData.Guidance.SpeedMinimum, StoreData.Guidance.SpeedOptimal, velocity.magnitude);
                Vector3 desiredDirection = Vector3.Slerp(targetVelocity.normalized, transform.forward, normalizedSpeedForLofting);
                // Projecting onto the chosen direction keeps only the speed component along it, so
                // sharp direction changes bleed speed.
                velocity = desiredDirection * Vector3.Dot(desiredDirection, targetVelocity);
                position += velocity * Time.fixedDeltaTime;
                Quaternion loftedRotation = Quaternion.Slerp(targetRotation, guidedRotation, normalizedSpeedForLofting);
                rotation = SmoothDamp.Rotate(rotation, loftedRotation, StoreData.Guidance.Responsiveness, Time.fixedDeltaTime);
            }
            else
            {
                // Unguided flight eases the nose toward the velocity vector and keeps the
                // ballistic velocity unchanged.
                rotation = SmoothDamp.Rotate(rotation, targetRotation, 1.0f, Time.fixedDeltaTime);
                velocity = targetVelocity;
                position += velocity * Time.fixedDeltaTime;
            }

            // Destroy is deferred to the end of the frame, so the rest of this step still runs
            // after a self-destruct.
            if(StoreData.HasWarhead && SecondsSinceLaunch > StoreData.Warhead.SelfDestruct)
                SelfDestruct();

            // check if able to airburst
            if(StoreData.HasWarhead && StoreData.Warhead.Fuze == FuzeType.Airburst)
            {
                // Height is measured from transform.position, i.e. last step's position.
                if (SecondsSinceLaunch >= StoreData.Warhead.ArmTime &&
                    TerrainTools.GetHeightAboveTerrainAtPosition(transform.position) < StoreData.Warhead.BurstHeight)
                    ExplodeAsAirburst();
            }

            // check for proximity detonations
            int proximityMask = LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.Terrain.Mask | LayerIDs.Building.Mask;
            // Any aircraft, hitbox, terrain or building collider inside ProximityDistance fires
            // the fuze once armed; the HasExploded check prevents a second explosion after an
            // airburst in the same step.
            if (StoreData.Warhead.Fuze == FuzeType.Proximity)
            {
                if (SecondsSinceLaunch >= StoreData.Warhead.ArmTime)
                {
                    Vector3 center = transform.position;
                    float radius = StoreData.Warhead.ProximityDistance;
                    int mask = proximityMask;

                    int hitCount = Physics.OverlapSphereNonAlloc(center, radius, overlapHits, mask);
                    if (hitCount > 0 && !HasExploded)
                        ExplodeAsAirburst();
                }
            }

            // raycast for impacts
            Vector3 origin = position.ToUnitySpace();
            // The ray starts from the already-advanced position and covers one step's travel, so
            // it looks ahead along the next step's path.
            Vector3 direction = velocity.normalized;
            float distance = velocity.magnitude * Time.fixedDeltaTime;

            int hitCount2 = Physics.RaycastNonAlloc(origin, direction, raycastHits, distance, proximityMask);
            if (!HasExploded && hitCount2 > 0 && IsValidHit(raycastHits[0]))
            {
                RaycastHit hit = raycastHits[0];
                // Material and layer are stored so Explode can choose the water, ground or crater
                // outcome.
                impactMaterial = raycastHits[0].collider.sharedMaterial;
                impactLayer = raycastHits[0].collider.gameObject.layer;

                // check if hit a damageable and damage it if so
                Damageable damageable = raycastHits[0].collider.GetComponentInParent<Damageable>();
                if (damageable != null)
                {
                    // Direct impact damage is tied to the struck collider and point, separate from
                    // the splash damage Explode adds.
                    DamageSource impactDamage = new DamageSource(
                        StoreData.Warhead.ImpactDamage, StoreData.Warhead.ImpactPenetration,
                        0, 0, ownShip, raycastHits[0].collider, raycastHits[0].point, true, StoreData.Store.DisplayName);
                    damageable.ApplyDamageFromImpact(impactDamage);
                }

                Explode(hit.point, true);
                // Returning skips the transform write for an object already queued for
                // destruction.
                return;
            }

            transform.position = position.ToUnitySpace();
            transform.rotation = rotation;
        }
        /// <summary>
        /// List.Remove on an absent entry does nothing, so a jettisoned store that was never listed
        /// passes safely.
        /// </summary>
        private void OnDestroy()
        {
            if (IsLaunched || IsJettisoned)
            {
                LaunchedMunitions.Remove(this);
                LaunchedMissiles.Remove(this);
            }
            OnDestroyed?.Invoke();
        }
        private void OnTriggerEnter(Collider other) { }

        /// <summary>
        /// For example, a gameplay cap of 30 deg/s and a g-limited rate of 18 deg/s give 18, so the
        /// g-limit governs at low speed.
        /// </summary>
        private float GetMaxTurnRateAtSpeed(float speed, float maxTurnRate, float maxG)
        {
            // this is the maximum possible turn rate at current speed
            float gLimitedTurnRate = FlightCalculator.CalculateGLimitedTurnRateDeg(speed, maxG);
            // this is the maximum possible rate we allow, for gameplay reasons, at any speed
            float deltaLimit = maxTurnRate;
            // take the minimum of those two values as the maximum possible turn rate right now
            return Mathf.Min(deltaLimit, gLimitedTurnRate);
        }

        public void SetTarget(Target target)
        {
            Target = target;

            // alert seeker if attached
            if (seeker != null)
                seeker.AssignTarget(target);
        }

        /// <summary>
        /// Calling it twice has no effect. SetParent keeps the world pose, so the position captured
        /// next is where the store hung on the aircraft. The scale reset undoes any parent scaling.
        /// </summary>
        public void Launch(Vector3 inheritedVelocity)
        {
            if (IsLaunched)
                return;

            ownShip = GetComponentInParent<Target>();

            transform.SetParent(null);
            transform.localScale = Vector3.one;

            EnableVisibilityEnhancement();

            position = transform.position.ToWorldSpace();
            rotation = transform.rotation;
            velocity = inheritedVelocity;
            IsLaunched = true;
            HasExploded = false;
            viewable.enabled = true;
            shadow.SetShadowVisible(true);
            fireEmitter.Play();
            windEmitter.Play();

            foreach (var motor in Motors)
                motor.Prime();

            if (fins != null)
                fins.Deploy();

            // Only seeker-equipped munitions are listed as missiles, and the seeker gets whatever
            // Target was set before launch.
            if (HasSeeker)
            {
                LaunchedMissiles.Add(this);
                seeker.AssignTarget(Target);
            }

            LaunchedMunitions.Add(this);
        }

        /// <summary>
        /// False without a seeker or target; otherwise the seeker's own visibility test decides.
        /// </summary>
        public bool GetIsTargetTrackable()
        {
            if (!HasSeeker || Target == null)
                return false;
            else
                return seeker.GetIsTargetVisibleToSeeker(Target);
        }

        /// <summary>
        /// Hands the store to Unity physics; FixedUpdate stops flying it, and it is not added to
        /// the launched lists.
        /// </summary>
        public override void Jettison(Vector3 inheritedVelocity)
        {
            PhysicalizeStore(inheritedVelocity);
            IsJettisoned = true;
        }

        /// <summary>
        /// Clearing impactMaterial makes Explode spawn the air effect. A cluster body explodes
        /// without blast damage and then releases bomblets, while a unitary warhead deals splash
        /// damage.
        /// </summary>
        private void ExplodeAsAirburst()
        {
            impactMaterial = null;

            if (StoreData.Warhead.IsClusterMunition)
            {
                Explode(transform.position, false);
                LaunchBomblets();
            }
            else
                Explode(transform.position, true);
        }

        /// <summary>
        /// Spawns the air effect and removes the munition without splash damage and without setting
        /// HasExploded.
        /// </summary>
        public void SelfDestruct()
        {
            Instantiate(Resources.Load(StoreData.Effects.Air), transform.position, Quaternion.identity);
            foreach (var motor in Motors)
                motor.Destroy();

            Destroy(gameObject);
        }

        /// <summary>
        /// Effect choice: no impact material gives the Air effect at the munition; water gives the
        /// Water effect at the impact point; anything else gives the Ground effect plus a large
        /// crater only when the struck layer was terrain.
        /// </summary>
        public void Explode(Vector3 impactPoint, bool inflictDamage)
        {
            if (impactMaterial == null)
                Instantiate(Resources.Load(StoreData.Effects.Air), transform.position, Quaternion.identity);
            else
            {
                if (materialLibrary.IsWater(impactMaterial))
                    Instantiate(Resources.Load(StoreData.Effects.Water), impactPoint, Quaternion.identity);
                else
                {
                    Instantiate(Resources.Load(StoreData.Effects.Ground), transform.position, Quaternion.identity);

                    // check to see if we hit the terrain, and calculate a crater if so
                    if (impactLayer == LayerIDs.Terrain.ID)
                    {
                        WorldCraters.Instance.SpawnCrater(impactPoint, CraterSize.Large);
                    }
                }
            }

            if (inflictDamage)
            {
                Explosion explosion = new Explosion(
                    impactPoint,
                    StoreData.Warhead.Force,
                    StoreData.Warhead.BlastRadius);

                // Splash damage names no collider because it is not tied to a single hit.
                DamageSource source = new DamageSource(
                    StoreData.Warhead.SplashDamage,
                    StoreData.Warhead.SplashPenetration,
                    30,
                    2,
                    ownShip,
                    null,
                    impactPoint,
                    true,
                    StoreData.Store.DisplayName);

                Explosion.Trigger(explosion, source);
            }

            foreach (var motor in Motors)
                motor.Destroy();

            HasExploded = true;
            Destroy(gameObject);
        }

        /// <summary>
        /// Called from Store.InitializeStore after the model is loaded, so child transforms are
        /// available by name. Stages whose FXParent child is missing are skipped silently.
        /// </summary>
        protected override void InitializeSubStore(StoreData storeData)
        {
            // create fins
            if (storeData.HasFinDeploy)
                fins = new DeployableFins(storeData.FinDeploy, transform);

            // spawn bomblets
            if (storeData.HasWarhead && storeData.Warhead.IsClusterMunition)
            {
                SpawnBomblets();
            }

            // create seeker
            if (storeData.HasGuidance)
                this.seeker = new Seeker(storeData.Guidance, transform);

            fireEmitter.Event = storeData.Store.FireSound;

            // create motors
            foreach (var motorStage in storeData.MotorStages)
            {
                if (GetChildTransform(motorStage.FXParent) != null)
                {
                    Motor motor = new Motor(motorStage, GetChildTransform(motorStage.FXParent), GetChildTransform(motorStage.Discard));
                    Motors.Add(motor);
                }
            }
        }

        /// <summary>
        /// A hit is rejected only when its rigidbody is the launching aircraft's; colliders without
        /// a rigidbody, or a munition without an ownShip, always count.
        /// </summary>
        private bool IsValidHit(RaycastHit hit)
        {
            return hit.rigidbody == null ||
                    ownShip == null ||
                    (ownShip != null &&
                    hit.rigidbody != ownShip.Rigidbody);
        }
        /// <summary>
        /// Creates BombletCount bomblets as children so they ride along with the munition until
        /// released.
        /// </summary>
        private void SpawnBomblets()
        {
            GameObject bombletPrefab = Resources.Load("Stores/_Bomblet") as GameObject;
            for (int i = 0; i < StoreData.Warhead.BombletCount; i++)
            {
                var bombletObject = Instantiate(bombletPrefab, transform);
                Bomblet bomblet = bombletObject.GetComponent<Bomblet>();
                bomblets.Add(bomblet);
            }
        }
        /// <summary>
        /// Each bomblet inherits the munition's world-space position and velocity plus a random
        /// offset inside a sphere of radius BombletSpread, so a spread of 8 adds up to 8 units per
        /// second in any direction.
        /// </summary>
        private void LaunchBomblets()
        {
            foreach (var bomblet in bomblets)
            {
                Vector3 launchOrigin = position;
                Vector3 launchVelocity = UnityEngine.Random.insideUnitSphere * StoreData.Warhead.BombletSpread;
                launchVelocity += velocity;
                bomblet.Launch(StoreData, ownShip, launchOrigin, launchVelocity);
                bomblet.enabled = true;
            }
        }
    }
}
