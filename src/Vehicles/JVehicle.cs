/*
 * Turns a shared vehicle prefab into a specific ground vehicle from loaded data and drives it on
 * each physics step. InitializeVehicle copies the looked-up data into the damage, targeting,
 * hitbox, scaling, audio, turret and spinner components. The static spawn helpers instantiate the
 * prefab and lay out groups and formations with vee and box offsets. Each FixedUpdate,
 * RunMovementAI turns MoveTarget, the formation slot and the facing into Input throttle and turn,
 * and ApplyMovement then integrates heading and speed and clamps the vehicle to terrain sampled on
 * a staggered counter. Destruction from the Damageable hands the meshes to a new wreck object and
 * destroys this one.
 */
using Falcon.Audio;
using Falcon.Damage;
using Falcon.Effects.Visibility;
using Falcon.Factions;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Utilities;
using Falcon.World;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles
{
    public class JVehicle : MonoBehaviour
    {
        //--------------------------------
        // Properties
        //--------------------------------

        [Header("References")]
        [SerializeField]
        private Damageable damage;
        [SerializeField]
        private Target target;
        [SerializeField]
        private TargetingSystem targeting;
        [SerializeField]
        private SmartScaling scaling;
        [SerializeField]
        private VehicleEngineAudio engineAudio;
        [SerializeField]
        private BoxCollider hitboxReal;

        [Header("Prefabs")]
        [SerializeField]
        private VehicleGunTurret gunTurretPrefab;
        [SerializeField]
        private VehicleMissileTurret missileTurretPrefab;
        [SerializeField]
        private GameObject craterPrefab;

        [Header("Effects")]
        [SerializeField]
        private MaterialLibrary materialLibrary;

        [Header("Movement")]
        public float BoostModifier;
        /// <summary>
        /// While true, RunMovementAI zeroes throttle and turn and ignores MoveTarget.
        /// </summary>
        public bool IsParked = true;
        /// <summary>
        /// FormationLead and FormationPosition are read together: a lead plus a position above zero
        /// make this vehicle adjust BoostModifier to hold its vee slot relative to the lead.
        /// </summary>
        public JVehicle FormationLead;
        public int FormationPosition;
        /// <summary>
        /// When within 1 unit of MoveTarget, the vehicle turns in place toward FaceDirection
        /// instead of leaving the turn input untouched.
        /// </summary>
        public bool ShouldFaceDirectionWhenStopped;

        [Header("Debug")]
        public bool EnableDebugInput;
        /// <summary>
        /// When both AutoInit strings are non-empty, Start loads all data and initializes this
        /// vehicle by name and faction.
        /// </summary>
        [SerializeField]
        private string AutoInitVehicle = "";
        [SerializeField]
        private string AutoInitFaction = "";

        /// <summary>
        /// Cached prefab shared by all spawns, loaded from Resources on the first SpawnVehicle
        /// call.
        /// </summary>
        private static JVehicle vehiclePrefab;

        private VehicleData data = new VehicleData();
        private List<SpinningPart> spinningParts = new List<SpinningPart>();
        private Transform visualModel;
        private bool hasTrail;
        private ParticleSystem trail;
        private PhysicMaterial groundMaterial;
        /// <summary>
        /// Yaw in degrees and the source of truth for rotation. ApplyMovement rebuilds the rotation
        /// from it each step, so terrain tilt never feeds back into steering.
        /// </summary>
        private float heading;
        private float turnSpeed = 0f;
        private float speed;
        /// <summary>
        /// Counts down once per FixedUpdate and resets to SkipUpdates at zero. Terrain raycasts run
        /// when it reaches zero and throttle updates run when it is a multiple of 30, so both
        /// happen only on some steps.
        /// </summary>
        private int skipUpdateCounter;
        private const int SkipUpdates = 60;
        private const float ShakePower = 0.5f;
        private const float ShakeFrequency = 0.25f;
        /// <summary>
        /// Drives throttle from the forward offset to MoveTarget, with a setpoint of zero.
        /// </summary>
        private PID throttlePID = new PID(2f, 0f, 8f);

        /// <summary>
        /// World-space destination. It is shifted with the floating origin, and it is set to the
        /// spawn position on initialization, so a new vehicle does not head for the world origin.
        /// </summary>
        public Vector3 MoveTarget = Vector3.zero;
        public Quaternion FaceDirection = Quaternion.identity;
        public const float FormationSpacing = 75f;

        public VehicleData Data => data;
        public Damageable Damage => damage;
        public Target Target => target;
        /// <summary>
        /// Speed as a fraction of MaxSpeed, taken as absolute so reversing counts as positive. A
        /// MaxSpeed at or near zero yields 0 instead of being divided by.
        /// </summary>
        public float NormalizedSpeed => data.Movement.MaxSpeed > Mathf.Epsilon ? Mathf.Abs(speed / data.Movement.MaxSpeed) : 0f;
        public VehicleInput Input = new VehicleInput();
        public Action OnVehicleGameObjectDestroyed;

        private bool isTerrainBelow;
        private Vector3 terrainIntersection = Vector3.zero;
        private Vector3 normal = Vector3.up;

        /// <summary>
        /// Movement is skipped when speed, turn rate and both inputs are all near zero, so a
        /// vehicle at rest costs only the AI check.
        /// </summary>
        private bool IsPhysicsUpdatedNeeded =>
            Maths.ApproxmiatelyNotEqual(speed, 0f) ||
            Maths.ApproxmiatelyNotEqual(turnSpeed, 0f) ||
            Maths.ApproxmiatelyNotEqual(Input.Throttle, 0f) ||
            Maths.ApproxmiatelyNotEqual(Input.Turn, 0f);

        //--------------------------------
        // Unity interface
        //--------------------------------

        void Awake()
        {
            // Heading starts from the placed yaw, so the first ApplyMovement does not snap the
            // rotation.
            heading = transform.eulerAngles.y;
            // A random start in 0..59 spreads the periodic terrain raycasts and throttle updates
            // of many vehicles over different steps.
            skipUpdateCounter = UnityEngine.Random.Range(0, SkipUpdates);
        }

        void OnEnable()
        {
            damage.OnDestroyedAction += DestroyVehicle;
            // These subscriptions are paired with OnDisable, so a disabled vehicle neither reacts
            // to destruction nor keeps a handler on the static origin event.
            FloatingOrigin.OnOriginShiftFinished += OffsetMoveTargetWithOriginShift;
        }

        void OnDisable()
        {
            damage.OnDestroyedAction -= DestroyVehicle;
            FloatingOrigin.OnOriginShiftFinished -= OffsetMoveTargetWithOriginShift;
        }

        void OnDestroy()
        {
            // Lets listeners drop their reference. It fires for both wreck conversion and plain
            // deletion, because both end in Destroy.
            OnVehicleGameObjectDestroyed?.Invoke();
        }

        private void Start()
        {
            if (AutoInitVehicle.Length > 0 && AutoInitFaction.Length > 0)
            {
                StoresLoader.LoadAllStoresSafe();
                VehicleLoader.LoadAllVehiclesSafe();
                FactionLoader.LoadFactionsSafe();
                JFaction faction = FactionLoader.GetFactionByName(AutoInitFaction);
                InitializeVehicle(AutoInitVehicle, faction);
            }

            // Initial terrain sample from 10 units above the placed position. It fills
            // isTerrainBelow, the hit point, the normal and the ground material before the first
            // movement step; later samples come from ApplyMovement.
            isTerrainBelow = TerrainTools.GetTerrainIntersectionBelow(
                transform.position + Vector3.up * 10f,
                false,
                out terrainIntersection, out normal, out groundMaterial
            );
        }

        private void Update()
        {
            // Spinners animate per rendered frame rather than per physics step.
            foreach (SpinningPart spinner in spinningParts)
            {
                spinner.Spin(Time.deltaTime);
            }
        }

        void FixedUpdate()
        {
            // The decrement comes before the AI, so the multiple-of-30 check and ApplyMovement's
            // zero check see the same value, and the reset comes last. With a counter of 1, this
            // step decrements it to 0, recomputes throttle, resamples terrain if the vehicle
            // moves, and then resets the counter to 60.
            skipUpdateCounter--;
            RunMovementAI();

            // Static vehicles never move, and other vehicles skip movement and bumps while fully
            // at rest.
            if (IsPhysicsUpdatedNeeded && !data.IsStatic)
            {
                ApplyMovement();
                ApplyFakeTerrainBumps(groundMaterial);
            }

            if (skipUpdateCounter <= 0)
            {
                skipUpdateCounter = SkipUpdates;
            }
        }

        public void InitializeVehicleDebug(string vehicleName, Coalition coalition)
        {
            FactionLoader.LoadFactionsSafe();
            VehicleLoader.LoadAllVehiclesSafe();
            // Blue selects one hard-coded faction name and every other coalition selects the
            // other. Both names must exist in the loaded factions, or the dictionary indexer
            // throws.
            JFaction faction = coalition == Coalition.Blue ? FactionLoader.FactionsByName["USA"] : FactionLoader.FactionsByName["USSR"];
            InitializeVehicle(vehicleName, faction);
        }

        public static JVehicle SpawnVehicle(string vehicleName, JFaction faction, Vector3 position, Quaternion rotation, bool groundClamp = true)
        {
            VehicleLoader.LoadAllVehiclesSafe();

            if (vehiclePrefab == null)
                vehiclePrefab = Resources.Load<JVehicle>("Vehicles/_Vehicle");

            // With groundClamp the height is replaced by the terrain height at that spot; the
            // given y is kept only when it is false.
            if (groundClamp)
                position.y = TerrainTools.GetTerrainHeightAtPosition(position);

            // Initialization runs right after instantiation: after Awake and OnEnable, but before
            // Start.
            JVehicle vehicle = Instantiate(vehiclePrefab, position, rotation);
            vehicle.InitializeVehicle(vehicleName, faction);
            return (vehicle);
        }

        public static VehicleGroup SpawnVehicleGroup(string groupName, FormationElement element, JFaction faction, Vector3 position, Quaternion rotation)
        {
            List<JVehicle> vehicles = new List<JVehicle>();
            JVehicle leadVehicle = SpawnVehicle(element.Unit, faction, position, rotation);
            vehicles.Add(leadVehicle);

            // Index 0 is the leader at the given position. Followers 1..Count-1 take vee offsets
            // in the leader's local space, so the layout follows its rotation. A Count of 0 or 1
            // yields just the leader.
            for (int i = 1; i < element.Count; i++)
            {
                Vector3 offsetVector = FormationBuilder.GetOffsetVee(i, FormationSpacing);
                JVehicle vehicle = SpawnVehicle(element.Unit, faction, leadVehicle.transform.TransformPoint(offsetVector), rotation);
                vehicles.Add(vehicle);
            }

            return (new VehicleGroup(groupName, vehicles));
        }

        public static VehicleFormation SpawnVehicleFormation(string name, Formation formation, JFaction faction, Vector3 position, Quaternion rotation)
        {
            return SpawnVehicleFormation(name, formation.Type, formation.Groups, faction, position, rotation);
        }

        /// <summary>
        /// elements must hold at least one entry, since the first group spawns from elements[0].
        /// Later groups are placed by 3-wide box offsets from the first group's leader, using the
        /// widest group's width as spacing.
        /// </summary>
        public static VehicleFormation SpawnVehicleFormation(string name, FormationType type, List<FormationElement> elements, JFaction faction, Vector3 position, Quaternion rotation)
        {
            VehicleFormation vehicleFormation = new VehicleFormation(name, type);
            VehicleGroup firstGroup = SpawnVehicleGroup(name + " 1", elements[0], faction, position, rotation);
            vehicleFormation.AddGroup(firstGroup);

            float maxGroupWidth = GetMaxGroupWidth(elements);

            for (int i = 1; i < elements.Count; i++)
            {
                Vector3 offsetVector = FormationBuilder.GetOffset3WideBox(i, maxGroupWidth);
                // Groups are numbered from 1: the first is name 1 and element i becomes name i+1.
                VehicleGroup group = SpawnVehicleGroup($"{vehicleFormation.Name} {i + 1}", elements[i], faction, firstGroup.Leader.transform.TransformPoint(offsetVector), rotation);
                vehicleFormation.AddGroup(group);
            }

            return (vehicleFormation);
        }

        public static float GetMaxGroupWidth(List<FormationElement> elements)
        {
            float max = 0f;

            foreach (FormationElement element in elements)
            {
                // Each vee width is padded by 1.5 so neighbouring groups keep a gap; an empty list
                // returns 0.
                float width = FormationBuilder.GetVeeWidth(FormationSpacing, element.Count) * 1.5f;
                if (width > max)
                    max = width;
            }

            return (max);
        }

        public void InitializeVehicle(string vehicleName, JFaction faction)
        {
            VehicleLoader.LoadAllVehiclesSafe();

            // A missing name logs an error and returns before any component is configured.
            if (!VehicleLoader.Vehicles.TryGetValue(vehicleName, out data))
            {
                Debug.LogError("Could not find vehicle data " + vehicleName);
                return;
            }

            MoveTarget = transform.position;

            // The GameObject takes the data name, which ConvertToWreck later uses to name the
            // wreck.
            name = data.Name;

            damage.MaxHitpoints = data.HP;
            damage.Armor = data.Armor;

            target.TargetType = data.TargetType;
            target.IsStatic = data.IsStatic;
            // The target centre, the view target and the hitbox are all placed half the height up,
            // which treats the vehicle origin as its base.
            target.SetTargetCenterPosition(Vector3.up * data.Size.Height * 0.5f);
            target.SetFaction(faction);
            target.InitializeSignature(data.Signature);

            Viewable viewable = GetComponent<Viewable>();
            viewable.ViewTarget.localPosition = Vector3.up * data.Size.Height * 0.5f;
            // The camera minimum distance is the largest dimension plus 5; height 3, width 4 and
            // length 8 give 13.
            viewable.MinimumDistance = Mathf.Max(data.Size.Height, data.Size.Width, data.Size.Length) + 5f;

            targeting.LoadTargetingProperties(data.Targeting);

            hitboxReal.center = new Vector3(0f, data.Size.Height * 0.5f, 0f);
            hitboxReal.size = new Vector3(data.Size.Width, data.Size.Height, data.Size.Length);

            UnityEngine.Object mdlPrefab = Resources.Load(data.ModelPath);
            // The model is parented without keeping its world position, so it sits at the vehicle
            // origin.
            GameObject mdl = Instantiate(mdlPrefab, transform, false) as GameObject;
            mdl.name = mdlPrefab.name;

            // With no submesh name, the whole model tilts for the fake bumps; otherwise the first
            // matching child tilts.
            if (data.VisualSubmesh.Length == 0)
                visualModel = mdl.transform;
            else
                visualModel = GetVisualSubmesh(mdl.transform, data.VisualSubmesh);

            if (data.Effects.HasTrail)
                trail = SpawnTrailEffect();

            scaling.SetScalingTransform(mdl.transform);
            scaling.ScalePower = data.Scaling.Power;
            scaling.ScaleOffset = data.Scaling.Offset;
            scaling.enabled = data.Scaling.Enabled;

            if (data.EngineSound.Length > 0f)
                engineAudio.Initialize(data.EngineSound);

            // Each Gun or Missile entry gets its own turret instance under the vehicle, sharing
            // this vehicle's targeting system and model.
            foreach (VehicleTurretData t in data.Turrets)
            {
                if (t.Type == VehicleTurretType.Gun)
                    Instantiate(gunTurretPrefab, transform).InitializeTurret(t, targeting, mdl);

                if (t.Type == VehicleTurretType.Missile)
                    Instantiate(missileTurretPrefab, transform).InitializeTurret(t, targeting, mdl);
            }

            // Cleared first, so calling InitializeVehicle again does not keep the spinners of an
            // earlier call.
            spinningParts.Clear();
            foreach (VehicleSpinnerData s in data.Spinners)
            {
                SpinningPart spinner = new SpinningPart(GetVisualSubmesh(mdl.transform, s.PartName), s.SpinSpeedVector);
                spinningParts.Add(spinner);
            }
        }

        public Vector3 GetFormationPositionFromLead(int position)
        {
            // Slot positions are vee offsets from this vehicle's transform, the same layout
            // SpawnVehicleGroup uses, so followers aim for where they were spawned relative to the
            // lead.
            Vector3 offsetVector = FormationBuilder.GetOffsetVee(position, FormationSpacing);
            return (transform.TransformPoint(offsetVector));
        }

        ParticleSystem SpawnTrailEffect()
        {
            GameObject trailPS = Instantiate(Resources.Load(data.Effects.Trail) as GameObject, transform, false);
            trail = trailPS.GetComponent<ParticleSystem>();
            // The trail sits TrailOffset units behind the vehicle along its local back axis.
            trail.transform.localPosition = -Vector3.forward * data.Effects.TrailOffset;
            hasTrail = true;
            return trail;
        }

        /// <summary>
        /// Searches the root and all descendants in hierarchy order and returns the first transform
        /// whose name starts with meshName, so a shorter name can match an earlier, longer one.
        /// With no match it falls back to the root.
        /// </summary>
        Transform GetVisualSubmesh(Transform vehicleModelRoot, string meshName)
        {
            Transform[] meshes = vehicleModelRoot.GetComponentsInChildren<Transform>();

            foreach (Transform t in meshes)
            {
                if (t.name.StartsWith(meshName))
                    return (t);
            }

            return (vehicleModelRoot);
        }

        void OffsetMoveTargetWithOriginShift(Vector3 offset)
        {
            // MoveTarget is a plain vector that the shift does not move, so it is offset here to
            // keep pointing at the same place in the world.
            MoveTarget += offset;
        }

        private void RunMovementAI()
        {
            if (EnableDebugInput)
                return;

            if (IsParked)
            {
                Input.Throttle = 0f;
                Input.Turn = 0f;
                return;
            }

            Vector3 moveTarget = MoveTarget;
            // The target is flattened to the vehicle's height, so slopes count toward neither
            // distance nor turning.
            moveTarget.y = transform.position.y;
            float distance = Vector3.Distance(transform.position, moveTarget);

            // Within 1 unit the vehicle counts as arrived and stops throttling.
            if (distance > 1f)
            {
                Vector3 localTarget = transform.InverseTransformPoint(moveTarget);
                // Steering follows the target's local sideways offset. When the target is behind
                // and within 15 units, the sign flips, so the vehicle steers the opposite way from
                // a target ahead; farther targets behind are turned toward.
                float turnValue = localTarget.normalized.z > 0f || distance > 15f ? localTarget.x : -localTarget.x;
                // Doubling and then clamping saturates steering once the sideways offset reaches
                // 0.5: an offset of 0.2 gives 0.4 and an offset of 3 gives 1.
                Input.Turn = Mathf.Clamp(turnValue * 2f, -1f, 1f);

                // Boost and throttle are recomputed only when the counter is 30 or 0, twice per
                // 60-step cycle, and keep their values in between.
                if (skipUpdateCounter % 30 == 0)
                {
                    // This is the slot's forward offset in this vehicle's frame: positive when the
                    // slot is ahead, negative when it is behind, and 0 for a vehicle with no lead
                    // or at slot 0.
                    float distanceToChangeBoost = FormationLead != null && FormationPosition > 0 ? transform.InverseTransformPoint(FormationLead.GetFormationPositionFromLead(FormationPosition)).z : 0f;
                    // The magnitude is remapped from the 5 to 10 range onto 0 to 0.15 and then
                    // given the offset's sign, so a vehicle trailing its slot speeds up and one
                    // ahead of it slows down.
                    BoostModifier = Maths.Remap(5f, 10f, 0f, 0.15f, Mathf.Abs(distanceToChangeBoost));
                    if (distanceToChangeBoost < 0f)
                        BoostModifier *= -1f;
                    // The PID output for the forward offset is negated and clamped to -1..1. The
                    // time step is scaled by 60, so a 0.02 fixed step passes 1.2.
                    Input.Throttle = -Mathf.Clamp(throttlePID.Update(0f, localTarget.z, Time.fixedDeltaTime * 60f), -1f, 1f);
                    // Throttle is cut as the target swings sideways: the sideways part of the unit
                    // direction, over 0.7 to 1, is mapped onto a factor of 1 to 0.
                    Input.Throttle *= Maths.Remap(0.7f, 1f, 1f, 0f, Mathf.Abs(localTarget.normalized.x));
                }
            }
            else
            {
                Input.Throttle = 0f;

                if (ShouldFaceDirectionWhenStopped)
                {
                    // SignedAngle gives degrees around up, and dividing by 15 saturates the turn
                    // at 15 degrees: 30 degrees gives 1 and 6 gives 0.4.
                    Vector3 faceDirection = FaceDirection * Vector3.forward;
                    float turnValue = Vector3.SignedAngle(transform.forward, faceDirection, Vector3.up);
                    Debug.DrawRay(transform.position, faceDirection * 100, Color.yellow);
                    Input.Turn = Mathf.Clamp(turnValue / 15f, -1f, 1f);
                }
            }
        }

        void ApplyMovement()
        {
            // Turn rate and speed ease toward their targets through SmoothDamp.Move. Called from
            // FixedUpdate, Time.deltaTime returns the fixed step.
            turnSpeed = SmoothDamp.Move(turnSpeed, Input.Turn * data.Movement.TurnRate, data.Movement.TurnAccel, Time.deltaTime);
            heading += turnSpeed * Time.deltaTime;

            // Target speed is MaxSpeed times 1 plus BoostModifier, times throttle: MaxSpeed 20,
            // boost 0.1 and throttle 0.5 give 11.
            speed = SmoothDamp.Move(speed, (data.Movement.MaxSpeed + data.Movement.MaxSpeed * BoostModifier) * Input.Throttle, data.Movement.Acceleration, Time.deltaTime);
            // Motion is along the current forward, which on slopes still carries the tilt from the
            // previous step until the height is clamped below.
            transform.position += transform.forward * speed * Time.deltaTime;

            if (skipUpdateCounter <= 0)
            {
                // The raycast starts 1000 units up, so it still finds terrain after the vehicle
                // has climbed. It runs only on counter steps; between them the last hit height and
                // normal are reused.
                isTerrainBelow = TerrainTools.GetTerrainIntersectionBelow(
                    transform.position + Vector3.up * 1e3f,
                    false,
                    out terrainIntersection, out normal, out groundMaterial
                );
            }

            if (isTerrainBelow)
            {
                // Clamp to terrain
                Vector3 pos = transform.position;
                // Only the height is snapped. On steps without a new raycast this is the last
                // sampled height.
                pos.y = terrainIntersection.y;
                transform.position = pos;

                Quaternion euler = Quaternion.AngleAxis(heading, Vector3.up);
                transform.rotation = euler;

                // Forward is projected onto the ground plane and used with the normal as up. This
                // pitches and rolls the vehicle to the slope while keeping its heading.
                Vector3 alignedForward = Vector3.ProjectOnPlane(transform.forward, normal);
                transform.rotation = Quaternion.LookRotation(alignedForward, normal);

                if (hasTrail)
                    PlayMovementEffect(groundMaterial);
            }
            else
            {
                // Fly!
                Vector3 pos = transform.position;
                // Without terrain below, the vehicle is held at height 0 and kept level.
                pos.y = 0f;
                transform.position = pos;

                Quaternion euler = Quaternion.AngleAxis(heading, Vector3.up);
                transform.rotation = euler;

                // Off terrain, the trail is played without the material check used on terrain.
                if (trail != null)
                {
                    if (trail.isStopped || trail.isPaused)
                        trail.Play();
                }
            }
        }

        void ApplyFakeTerrainBumps(PhysicMaterial ground)
        {
            if (visualModel == null)
                return;

            // Hard ground halves both the noise frequency and the tilt. With ShakePower 0.5, the
            // tilt range is ±0.5 degrees on soft ground and ±0.25 degrees on hard ground.
            float shakeMultiplier = materialLibrary.IsHard(ground) ? 0.5f : 1f;
            // Noise is sampled by world position, so the bumps depend on where the vehicle is
            // rather than on time.
            Vector3 perlinInputPosition = (transform.position * ShakeFrequency * shakeMultiplier);

            Vector3 localEulers = Vector3.zero;
            localEulers.x = Mathf.Lerp(-1f, 1f, Mathf.PerlinNoise(perlinInputPosition.x, perlinInputPosition.z)) * ShakePower * shakeMultiplier;
            // The offsets of 50 and 100 sample a different area of the noise, so roll does not
            // mirror pitch.
            localEulers.z = Mathf.Lerp(-1f, 1f, Mathf.PerlinNoise(perlinInputPosition.x + 50f, perlinInputPosition.z + 100f)) * ShakePower * shakeMultiplier;

            // Only the visual model's local rotation changes, leaving the root, the hitbox and
            // targeting unaffected.
            visualModel.localRotation = Quaternion.Euler(localEulers);
        }

        void PlayMovementEffect(PhysicMaterial material)
        {
            // The trail plays on soft ground and stops on hard ground; the state checks avoid
            // restarting a system that is already playing.
            if (materialLibrary.IsHard(material))
            {
                if (trail.isPlaying)
                    trail.Stop();
            }
            else
            {
                if (trail.isStopped || trail.isPaused)
                    trail.Play();
            }
        }

        public void SetFaction(JFaction faction)
        {
            target.SetFaction(faction);
        }

        public void DestroyVehicle(DestroyedEvent destroyedEvent)
        {
            // Handler for the Damageable's destroyed event; the event data is not used.
            DestroyVehicle();
        }

        public void DestroyVehicle()
        {
            // The target is marked destroyed before the wreck is built.
            target.IsDestroyed = true;

            if (data.Effects.HasDestroyEffect)
            {
                // The effect is placed at the vehicle's pose but not parented, so the vehicle's
                // destruction does not remove it.
                Instantiate(Resources.Load(data.Effects.Destroyed), transform.position, transform.rotation);
            }

            ConvertToWreck();
        }

        public void ConvertToWreck(bool spawnWithEffects = true)
        {
            foreach (VehicleMissileTurret ms in GetComponentsInChildren<VehicleMissileTurret>())
            {
                ms.UnloadAllMunitions();
            }

            // The new object carries the Wreck component from creation and takes the vehicle's
            // pose.
            GameObject wreck = new GameObject(name + "Wreck", typeof(Wreck));
            wreck.transform.position = transform.position;
            wreck.transform.rotation = transform.rotation;

            SmartScaling currentScaling = GetComponentInChildren<SmartScaling>();
            currentScaling.enabled = false;
            if (currentScaling != null)
            {
                // The wreck gets its own SmartScaling, copying power, offset and method and
                // applying them to the whole wreck, while the vehicle's own scaling is switched
                // off.
                SmartScaling wreckScaling = wreck.AddComponent<SmartScaling>();
                wreckScaling.enabled = true;
                wreckScaling.SetScalingTransform(wreck.transform);
                wreckScaling.ScalePower = currentScaling.ScalePower;
                wreckScaling.ScaleOffset = currentScaling.ScaleOffset;
                wreckScaling.ActiveMethod = currentScaling.ActiveMethod;
            }

            Wreck wreckComp = wreck.GetComponent<Wreck>();
            wreckComp.TimeToLive = data.Wreck.TimeToLive;

            Color desaturatedColor = new Color(0.5f, 0.5f, 0.5f, 1f);

            // Take the model and make it a wreck
            foreach (MeshRenderer ren in GetComponentsInChildren<MeshRenderer>())
            {
                // Each renderer moves with its world pose kept and its local scale reset to 1.
                // Reading material creates a per-renderer copy, so the grey tint touches only this
                // wreck.
                ren.transform.SetParent(wreck.transform, true);
                ren.transform.localScale = Vector3.one;

                ren.material.SetColor("_Color", desaturatedColor);
            }

            // Spawn any post-destruction effects
            if (spawnWithEffects)
            {
                foreach (string eff in data.Wreck.Effects)
                {
                    // Each wreck effect is spawned at the wreck's origin under it and started
                    // explicitly.
                    GameObject effect = Instantiate(Resources.Load(eff), wreck.transform, false) as GameObject;
                    ParticleSystem effectSystem = effect.GetComponent<ParticleSystem>();
                    effectSystem.Play();
                }
            }

            // Spawn impact crater (optional)
            if (craterPrefab != null)
            {
                GameObject craterObject = Instantiate(craterPrefab, wreckComp.transform, false);
                // Crater height is a fifth of its size but at least 1: size 10 gives 10 by 2 by
                // 10, and size 3 gives 3 by 1 by 3.
                craterObject.transform.localScale = new Vector3(data.Wreck.CraterSize, Mathf.Max(1f, data.Wreck.CraterSize * 0.2f), data.Wreck.CraterSize);
            }

            // Clean up old model
            DeleteVehicle();
        }

        /// <summary>
        /// Removes the GameObject without a wreck or effects. OnDestroy then raises
        /// OnVehicleGameObjectDestroyed, and when called from ConvertToWreck, only the meshes
        /// already moved to the wreck survive.
        /// </summary>
        public void DeleteVehicle()
        {
            Destroy(gameObject);
        }
    }
}
