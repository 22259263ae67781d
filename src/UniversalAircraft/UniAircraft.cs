/*
 * Builds a flyable aircraft at runtime from a UniAircraftData description and then flies it with
 * its own force and torque model in place of Unity's built-in gravity and drag. InitializeAircraft
 * instantiates the model, fills a static name-to-Transform dictionary, and uses it to wire
 * colliders, gear, damageable parts, countermeasures, weapons, radar and the AI pilot; it clears
 * the dictionary when it finishes. Each frame, Update moves the brakes, animated parts, sensors,
 * engines and fuel. FixedUpdate chooses the input source (no input after ejection or bypass, the
 * AI pilot, or the player), recomputes mass, runs RunPhysics, and freezes the body once it has
 * been still for over a second. Fuselage collisions record a destruction reason from the struck
 * physics material, and DestroyAircraft later uses that reason to pick effects and craters.
 * Critical hit points start periodic random part loss and fire damage, and Damage.OnDestroyed
 * calls DestroyAircraft.
 */
namespace Falcon.UniversalAircraft
{
	#region Using Directives

	using Cysharp.Threading.Tasks;
	using System;
	using System.Collections.Generic;
	using Falcon.Audio;
	using Falcon.Constants;
	using Falcon.Controls;
	using Falcon.Damage;
	using Falcon.Effects;
	using Falcon.Effects.Visibility;
	using Falcon.Factions;
	using Falcon.Game2;
	using Falcon.Game2.Settings;
	using Falcon.Stores;
	using Falcon.Targeting;
	using Falcon.Utilities;
	using Falcon.Vehicles;
	using Falcon.Weapons;
	using Falcon.World;
	using UnityEngine;
	using UnityEngine.Events;

	#endregion Using Directives

	public partial class UniAircraft : MonoBehaviour
	{
		#region Static Fields and Constants

		public static UniAircraft Player = null;
		/// <summary>
		/// Scratch list shared by every aircraft. PopulateSubpartWorkingList clears and refills it
		/// on each call, so its contents reflect only the most recent call.
		/// </summary>
		private static List<Transform> subpartWorkingList = new List<Transform>();
		/// <summary>
		/// Static, so one dictionary serves every instance. PopulateSubartDictionary fills it, and
		/// InitializeAircraft clears it at the end, so lookups by name only work during Awake or
		/// initialization.
		/// </summary>
		private static Dictionary<string, Transform> subpartsByName = new Dictionary<string, Transform>();

		#endregion Static Fields and Constants

		#region Instance Fields

		#region Component References

		[Header("Component References")] public Rigidbody Rigidbody;

		public Target Target;

		public Damageable Damage;

		public Viewable Viewable;

		public LandingGear LandingGear;

		public FireControl FireControl;

		public StoresManagement Stores;

		public ReallySimpleWing HorizontalWing;

		public ReallySimpleWing VerticalWing;

		public ParticleSystem Dot;

		public DamageEffectsByHP DamageEffectsByHP;

		[Header("Destroyed Effects")] public ParticleSystem AirExplosionPrefab;

		public ParticleSystem GroundImpactPrefab;

		public ParticleSystem WaterImpactPrefab;

		public ParticleSystem HardFuselageImpactPrefab;
		public ParticleSystem SoftFuselageImpactPrefab;

		#endregion Component References

		[Header("Debug")] public Transform DebugModel;
		public bool ShowDebug = false;
		public bool ForceFrozen = false;
		public bool IsPilotBypassed = false;

		#region Forces

		[Header("Forces")] public float EmptyWeightKg;

		public bool IsGravityEnable = true;
		public bool UseBankForces = false;

		public List<UniAircraftEngineProperties> EngineData;

		[Header("Speed")] public float DryMaxSpeed;

		public float WetMaxSpeed;

		#endregion Forces

		#region Brakes

		/// <summary>
		/// Current brake deployment. Update moves it toward FlightControls.Brakes. Drag grows with
		/// it, and the freeze check in FixedUpdate requires it above 0.999.
		/// </summary>
		[Header("Brakes")] public float BrakeState;

		/// <summary>
		/// Seconds for the brakes to travel one full unit. A value of zero or less makes BrakeState
		/// jump straight to the input.
		/// </summary>
		public float BrakeDeployTime;

		public float BrakeDrag;

		#endregion Brakes

		#region Handling

		[Header("Handling")] public float AngularDrag;

		public float CriticalAOA;

		public float Wingspan;

		public float GroundedElevatorBoost;
		[Space]
		public float MaxPitchRateDeg;

		public float MaxYawRateDeg;
		public float MaxRollRateDeg;
		[Space]
		public float StallSpeedCleanKt;

		/// <summary>
		/// Each entry holds indicated airspeed in knots as x and the permitted G as y. GCurve is
		/// built from these points and sampled in RunPhysics to limit pitch rate.
		/// </summary>
		public List<Vector2> GLimits;

		#endregion Handling

		#region VTOL

		[Header("VTOL")] public Vector3 RCSTorque;

		/// <summary>
		/// Each entry holds indicated airspeed in knots as x and reaction-control effectiveness as
		/// y, sampled through RCSCurve.
		/// </summary>
		public List<Vector2> RCSSpeedLimits;

		#endregion VTOL

		#region Gibbing on destroy

		/// <summary>
		/// IsCriticallyDamaged compares fuselage hit points against CriticalDamage, which
		/// InitializeAircraft overwrites with data.CriticalHP.
		/// </summary>
		[Header("Gibbing on destroy")]
		[SerializeField, Tooltip("Below this, random parts start to be destroyed.")]
		private int CriticalDamage = 0;
		[SerializeField]
		private List<GameObject> hideOnDestroy;
		[SerializeField]
		private List<GameObject> gibs;

		#endregion Gibbing on destroy

		#region Game Difficulty Settings

		[Header("DifficultySettings")] public float FuelConsumptionMultiplier;
		/// <summary>
		/// Scales stores weight in the mass calculation in FixedUpdate. ApplyGameplaySettings sets
		/// it, and 0 makes stores weightless.
		/// </summary>
		public float StoresWeightMultiplier;

		#endregion Game Difficulty Settings

		/// <summary>
		/// Raised from three places: FixedUpdate on the first critical step, EjectPilots, and
		/// DestroyAircraft. A listener can therefore receive more than one call for the same
		/// aircraft.
		/// </summary>
		public event Action<UniAircraft> OnAircraftDestroyed;
		public FlightStats FlightStats = new FlightStats();
		public FlightInput FlightControls;
		public WeaponInput WeaponControls = new WeaponInput();
		public UniAircraftData Data;

		/// <summary>
		/// Breakable parts from which DestroyPartsAtRandom picks. Entries whose objects have been
		/// destroyed are pruned lazily by GetRandomDestructibleWing.
		/// </summary>
		private List<WingDamage> destructibleWings = new List<WingDamage>();
		/// <summary>
		/// The collision handlers use this set to separate wing contacts from fuselage contacts.
		/// Any contact on one of these colliders stops the fuselage handling.
		/// </summary>
		private HashSet<Collider> wingColliders = new HashSet<Collider>();
		/// <summary>
		/// Stacks pop the last seat added first, so pilots eject in reverse of the order in
		/// data.PilotSeats.
		/// </summary>
		private Stack<PilotProxy> ejectingPilots = new Stack<PilotProxy>();
		/// <summary>
		/// One canopy is popped for each ejecting pilot until the stack runs out.
		/// </summary>
		private Stack<Transform> ejectingCanopies = new Stack<Transform>();
		/// <summary>
		/// Reused buffer for Collision.GetContacts, so contact queries in the collision callbacks
		/// do not allocate a new array each time.
		/// </summary>
		private List<ContactPoint> contacts = new List<ContactPoint>();
		private MaterialLibrary materialLibrary;
		/// <summary>
		/// Holds the surface type from the most recent fuselage impact. Before any impact it keeps
		/// the default Air, because Air is the enum's zero value.
		/// </summary>
		private DestructionReason destroyedBy;
		/// <summary>
		/// Starts at the world origin. Scrape craters are only placed more than 14 m from the
		/// previous one.
		/// </summary>
		private Vector3 lastCraterPosition;
		/// <summary>
		/// Scrape damage builds up here and is applied, rounded up, each time applyDamageCountdown
		/// runs out.
		/// </summary>
		private float damageCounter;
		private float applyDamageCountdown;
		private InterpolatedCurve GCurve;
		private InterpolatedCurve RCSCurve;
		private const bool IgnoreMaxPitchRate = true;
		private List<UniAnimatedPart> AnimatedParts = new List<UniAnimatedPart>();
		private SwingWings SwingWings = new SwingWings();
		/// <summary>
		/// Counts down in Update. When it reaches zero a radar scan runs and the countdown resets
		/// to RadarUpdateDelay.
		/// </summary>
		private float radarUpdateCooldown;
		private const float RadarUpdateDelay = 1f;
		private float threatWarningUpdateCooldown;
		private const float ThreatWarningDelay = 1f;
		/// <summary>
		/// Time until the next random part loss while critically damaged. Awake sets the first one
		/// to 0.5 s.
		/// </summary>
		private float criticalCooldown;
		/// <summary>
		/// Seconds of continuous stillness. A value above 1 makes FixedUpdate freeze the rigidbody.
		/// </summary>
		private float stillCounter;
		/// <summary>
		/// FixedUpdate subtracts this from the rigidbody mass.
		/// </summary>
		private float massLostToDamage;
		/// <summary>
		/// Random per-aircraft offset for the Perlin noise in RunPhysics, so damaged aircraft do
		/// not wobble in step with each other.
		/// </summary>
		private float seed;

		#endregion Instance Fields

		#region Instance Properties

		public bool HasBeenDestroyed { get; private set; } = false;
		public Transform CockpitCameraLocation { get; private set; }
		public UniPilot UniPilot { get; private set; }
		public List<UniEngine> Engines { get; private set; } = new List<UniEngine>();
		public UniFuelTank Fuel { get; private set; }
		public float FuelDrainRateKgps { get; private set; }
		public Vector3 SpawnOffset { get; private set; }
		public UniAircraftDamage FlightDamage { get; private set; }
		public Radar Radar { get; private set; }
		public ThreatWarning ThreatWarning { get; private set; }
		public CountermeasureLauncher Countermeasures { get; private set; }
		public UniFlaps Flaps { get; private set; }
		public bool IsFrozen { get; private set; } = false;
		/// <summary>
		/// At or below CriticalDamage, FixedUpdate starts random part loss. With the default of 0,
		/// this begins only when hit points reach 0 or less.
		/// </summary>
		public bool IsCriticallyDamaged => Damage.HitPoints <= CriticalDamage;
		public float TimeInCriticalDamage { get; private set; }
		public bool ArePilotsEjected { get; private set; } = false;
		public bool IsInitialized { get; private set; } = false;

		#endregion Instance Properties

		#region Instance Methods

		/// <summary>
		/// Runs before InitializeAircraft and builds default systems from inspector values: engines
		/// from DebugModel, input, pilot, radar, threat warning, countermeasures, damage model and
		/// curves. InitializeAircraft later replaces most of these. Countermeasures is only created
		/// here, and Flaps and Fuel only in InitializeAircraft, which Update and FixedUpdate depend
		/// on.
		/// </summary>
		private void Awake()
		{
			// Load the debug model first
			if (DebugModel != null)
			{
				// Populate the subpart list
				PopulateSubartDictionary(DebugModel);

				// Setup engine data
				foreach (UniAircraftEngineProperties engineData in EngineData)
				{
					// Engines read their parts from the static dictionary, which Awake leaves
					// filled from DebugModel.
					UniEngine newEngine = new UniEngine(engineData, subpartsByName);
					Engines.Add(newEngine);
				}
			}

			// initialize input
			FlightControls = new FlightInput(true);

			// initialize autopilot
			UniPilot = new UniPilot(this);

			// Fuselage destruction reported by the Damageable leads straight to gibbing, effects
			// and removal of the GameObject.
			Damage.OnDestroyed.AddListener(() =>
			{
				DestroyAircraft();
			});

			criticalCooldown = .5f;

			Radar = new Falcon.Targeting.Radar(Target, transform);
			// A random first delay staggers radar scans, so aircraft spawned together do not all
			// scan on the same frame.
			radarUpdateCooldown = UnityEngine.Random.Range(0, RadarUpdateDelay);
			ThreatWarning = new ThreatWarning(Radar);
			threatWarningUpdateCooldown = UnityEngine.Random.Range(0, ThreatWarningDelay);
			Countermeasures = new CountermeasureLauncher(this);

			// Built from the inspector wing areas, and rebuilt in InitializeAircraft once
			// data.Physics has set the real areas.
			FlightDamage = new UniAircraftDamage(HorizontalWing.WingArea, VerticalWing.WingArea, Wingspan);

			GCurve = new InterpolatedCurve(GLimits);
			RCSCurve = new InterpolatedCurve(RCSSpeedLimits);

			// Recomputes flight stats after a floating-origin shift so values based on position
			// match the moved world. The offset argument is ignored.
			FloatingOrigin.OnOriginShiftFinished += UpdateFlightStats;
			materialLibrary = Resources.Load<MaterialLibrary>("GameMaterials");
			seed = UnityEngine.Random.Range(0, 1000f);
		}

		/// <summary>
		/// Listening only while enabled keeps a disabled or destroyed aircraft from reacting to
		/// settings changes.
		/// </summary>
		private void OnEnable()
		{
			GameSettings.OnGameplaySettingsChanged += ApplyGameplaySettings;
		}

		private void OnDisable()
		{
			GameSettings.OnGameplaySettingsChanged -= ApplyGameplaySettings;
		}

		/// <summary>
		/// Replaces the inertia tensor with the average of its three components. For example, (2,
		/// 6, 10) becomes (6, 6, 6), so a given torque turns the aircraft at the same rate about
		/// every axis.
		/// </summary>
		private void Start()
		{
			// Fix missing inertia cause easily
			float average = (Rigidbody.inertiaTensor.x + Rigidbody.inertiaTensor.y + Rigidbody.inertiaTensor.z) / 3;
			Rigidbody.inertiaTensor = Vector3.one * average;

			// Gib meshes start hidden and are only shown by GibAircraft.
			foreach (GameObject component in gibs)
			{
				component.SetActive(false);
			}
		}

		private void Update()
		{
			// The nozzle angle comes from the first engine, so this assumes Engines holds at least
			// one entry.
			Flaps.Update(FlightStats.IndicatedAirspeedKnots, FlightControls.NozzleAnalog * Engines[0].VTOLNozzleMax, FlightControls.AreFlapsRequested, Time.deltaTime);

			// update brakes
			float feedBrake = FlightControls.Brakes;
			if (BrakeDeployTime > 0)
			{
				// The step per frame is (1 / BrakeDeployTime) × deltaTime. With a 2 s deploy time
				// at 60 fps, the step is about 0.0083, so going from 0 to 1 takes 2 s.
				BrakeState = Mathf.MoveTowards(BrakeState, feedBrake, (1f / BrakeDeployTime) * Time.deltaTime);
			}
			else
			{
				BrakeState = feedBrake;
			}

			bool isGrounded = LandingGear.IsWeightOnWheels;

			foreach (UniAnimatedPart animatedPart in AnimatedParts)
			{
				// Animated parts receive the brake state already eased this frame, so their motion
				// follows the smoothed brakes rather than the raw input.
				animatedPart.Update(FlightControls, Flaps.Angle, FlightStats.IndicatedAirspeedKnots, BrakeState, isGrounded, Time.deltaTime);
			}
			RunSensorsAndSignature();
			if (Damage.IsAlive)
			{
				// Swing wings stop auto-sweeping once the fuselage is dead.
				SwingWings.UpdateAutoSpeed(Time.deltaTime, FlightStats.IndicatedAirspeedKnots);
			}

			// Update Engine
			bool isPlayer = IsPlayer(this);
			// For each engine, the order is: enable or disable, spool, set throttle, then update
			// the engine with the new throttle.
			foreach (UniEngine engine in Engines)
			{
				engine.SetEnabledForAllInstancesOfEngine(FlightControls.IsEngineOn);
				engine.UpdateEngineSpooling(Time.deltaTime);
				// The player aircraft passes ThrottleSafe and Afterburner, while AI aircraft pass
				// Throttle and AfterburnerSafe.
				engine.UpdateThrottles(isPlayer ? FlightControls.ThrottleSafe : FlightControls.Throttle, isPlayer ? FlightControls.Afterburner : FlightControls.AfterburnerSafe);
				engine.UpdateEngine(Time.deltaTime);
				engine.SetIsPlayer(isPlayer);
			}

			// Update Fuel
			Fuel.Update(Time.deltaTime);
		}

		/// <summary>
		/// Physics step. It chooses who controls the aircraft, handles critical damage, runs the
		/// custom flight model, then freezes or releases the rigidbody.
		/// </summary>
		private void FixedUpdate()
		{
			// For example, 10000 kg empty + 3000 kg fuel + 2000 kg stores × 1 − 500 kg lost gives
			// 14500 kg.
			Rigidbody.mass = EmptyWeightKg + Fuel.GetTotalFuelWeightKg() + Stores.GetTotalWeight() * StoresWeightMultiplier - massLostToDamage;

			// Gravity and drag are switched off here because RunPhysics applies its own gravity
			// and speed-based drag each step. isKinematic is reset so the freeze check below can
			// decide again.
			Rigidbody.useGravity = false;
			Rigidbody.drag = 0; // Will be added on in RunPhysics()
			Rigidbody.angularDrag = 0; // Will be added on in RunPhysics()
			Rigidbody.isKinematic = false;

			// Main physics
			if (ArePilotsEjected || IsPilotBypassed)
			{
				// With pilots ejected the throttle is forced to 0. When the pilot is bypassed, the
				// throttle keeps the value it has after ResetControls.
				ResetControls();
				FlightControls.Throttle = IsPilotBypassed ? FlightControls.Throttle : 0;
			}
			else if (!IsPlayer(this) && !ArePilotsEjected)
			{
				// The AI pilot computes its inputs first, and then they become this aircraft's
				// flight and weapon controls.
				UniPilot.Update(Time.fixedDeltaTime);
				UniPilot.UpdateGForces(Time.fixedDeltaTime);

				FlightControls = UniPilot.FlightInput;
				WeaponControls = UniPilot.WeaponInput;
			}
			else if (IsPlayer(this))
			{
				UniPilot.UpdateGForces(Time.fixedDeltaTime);
				// The player counts as landing with the gear down below 1000 ft AGL, or with the
				// nozzles past 45° below stall speed (for example, 60° nozzles at 90 kt when stall
				// is 120 kt).
				UniPilot.IsLanding = LandingGear.IsGearLowered && FlightStats.AltitudeFeetAGL < 1000;
				UniPilot.IsLanding |= GetNozzleAngle() > 45 && FlightStats.IndicatedAirspeedKnots < GetStallSpeedKt();
			}

			// On the first critical step the destroyed event fires once, guarded by
			// HasBeenDestroyed. Random part loss then runs every step after that.
			if (IsCriticallyDamaged)
			{
				if (!HasBeenDestroyed)
				{
					OnAircraftDestroyed?.Invoke(this);
					HasBeenDestroyed = true;
					Target.IsDestroyed = true;
				}
				DestroyPartsAtRandom(Time.fixedDeltaTime);
				TimeInCriticalDamage += Time.fixedDeltaTime;
			}

			// The selected weapon is pointed at the radar lock, or given null when nothing is
			// locked.
			if (FireControl.GetSelectedWeaponCount() > 0)
			{
				FireControl.GetActiveWeapon().SetTarget(Radar.IsLocked ? Radar.LockedTarget : null);
			}

			// RunPhysics reads FlightStats from the previous step, and the stats are refreshed
			// only after the forces have been added.
			RunPhysics();
			UpdateFlightStats(Vector3.zero);

			Countermeasures.IsChaffContinouslyLaunching = WeaponControls.IsChaffFiring;
			Countermeasures.IsFlareContinouslyLaunching = WeaponControls.IsFlareFiring;
			Countermeasures.Update();

			// Freeze physics when still
			bool shouldFreeze = Rigidbody.velocity.sqrMagnitude < 0.01f
			                    && Rigidbody.angularVelocity.sqrMagnitude < 0.01f
			                    && FlightControls.Throttle <= 0.001f
			                    && FlightControls.Afterburner < 0.001f
			                    && BrakeState > 0.999f;
			// Any step with motion, throttle, afterburner or released brakes resets the counter to
			// 0. At 0.02 s per step, freezing needs roughly 50 consecutive still steps.
			stillCounter = shouldFreeze ? stillCounter + Time.fixedDeltaTime : 0;
			// ForceFrozen freezes the aircraft at once, whatever the motion or controls.
			if (stillCounter > 1 || ForceFrozen)
			{
				Rigidbody.isKinematic = true;
				Rigidbody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
				Rigidbody.angularVelocity = Vector3.zero;
				Rigidbody.velocity = Vector3.zero;
				IsFrozen = true;
			}
			else
			{
				// Because the freeze is checked every step, a frozen aircraft thaws on the first
				// step when a condition fails, for example when the throttle rises.
				Rigidbody.isKinematic = false;
				Rigidbody.constraints = RigidbodyConstraints.None;
				IsFrozen = false;
			}
		}

		private void OnDestroy()
		{
			// Removes the static event handler so the destroyed instance is no longer called after
			// an origin shift.
			FloatingOrigin.OnOriginShiftFinished -= UpdateFlightStats;
			Radar.SetActive(false);
			ThreatWarning.SetActive(false);
		}

		/// <summary>
		/// An impact counts as fuselage only when none of its contacts touch a wing collider.
		/// </summary>
		private void OnCollisionEnter(Collision collision)
		{
			bool isFuselageImpact = true;

			// GetContacts fills the shared buffer and returns how many entries are valid, so only
			// that many are read.
			int numContacts = collision.GetContacts(contacts);
			for (int i = 0; i < numContacts; i++)
			{
				if (wingColliders.Contains(contacts[i].thisCollider))
				{
					isFuselageImpact = false;
					break;
				}
			}

			if (isFuselageImpact)
			{
				HandleFuselageImpact(collision);
			}
		}

		/// <summary>
		/// Runs on every step of continued contact and uses the same wing-collider test as
		/// OnCollisionEnter to decide whether the fuselage is scraping.
		/// </summary>
		private void OnCollisionStay(Collision collision)
		{
			bool isScraping = true;

			int numContacts = collision.GetContacts(contacts);
			for (int i = 0; i < numContacts; i++)
			{
				if (wingColliders.Contains(contacts[i].thisCollider))
				{
					isScraping = false;
					break;
				}
			}

			if (isScraping)
			{
				HandleFuselageScrape(collision);
			}
		}

		#endregion Instance Methods

		#region Instance Methods

		/// <summary>
		/// Callers check this before GetSubpart, because indexing the dictionary with a missing
		/// name throws KeyNotFoundException.
		/// </summary>
		private static bool HasSubpart(string meshName)
		{
			return subpartsByName.ContainsKey(meshName);
		}

		private static Transform GetSubpart(string meshName)
		{
			return subpartsByName[meshName];
		}

		/// <summary>
		/// Names that are not found are skipped silently. The list keeps the order of subpartNames,
		/// and the result is true when at least one name resolved.
		/// </summary>
		private static bool PopulateSubpartWorkingList(List<string> subpartNames)
		{
			subpartWorkingList.Clear();

			foreach (string subpartName in subpartNames)
			{
				Transform subpartXform;
				if (subpartsByName.TryGetValue(subpartName, out subpartXform))
				{
					subpartWorkingList.Add(subpartXform);
				}
			}

			return subpartWorkingList.Count > 0;
		}

		/// <summary>
		/// GetComponentsInChildren includes parentObject itself and, by default, only active
		/// objects. Two objects with the same name make Dictionary.Add throw ArgumentException.
		/// </summary>
		private static void PopulateSubartDictionary(Transform parentObject)
		{
			subpartsByName.Clear();

			Transform[] transforms = parentObject.GetComponentsInChildren<Transform>();

			foreach (Transform xform in transforms)
			{
				subpartsByName.Add(xform.name, xform);
			}
		}

		private static void ClearSubparts()
		{
			subpartsByName.Clear();
		}

		/// <summary>
		/// Builds the whole aircraft from data. The order matters: the subpart dictionary is filled
		/// first and used by every later step, then cleared near the end. After that, gameplay
		/// settings are applied once engines, gun and pilot exist, and the optional air start comes
		/// last.
		/// </summary>
		public void InitializeAircraft(UniAircraftData data, JFaction faction, PilotSkill skill, bool shouldAirStart)
		{
			// Name
			name = data.Name;

			// Data
			Data = data;

			// Build model
			Transform model = Instantiate(Resources.Load<Transform>(data.ModelPath), transform);
			// Renamed so the model has a fixed name whatever its resource path was.
			model.name = "Model";
			PopulateSubartDictionary(model);
			// An Animator is always added, but it only gets a controller when data.AnimatorPath is
			// non-empty. LandingGear uses this Animator later.
			Animator animator = model.gameObject.AddComponent<Animator>();
			if (data.AnimatorPath.Length > 0)
			{
				animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(data.AnimatorPath);
			}

			// Set dot colour
			var mainModule = Dot.main;
			// The colour is set before Play so particles start with it.
			mainModule.startColor = data.GetDotColor();
			Dot.Play();

			// Setup camera location
			CockpitCameraLocation = HasSubpart(data.Cockpit.CameraLocation) ? GetSubpart(data.Cockpit.CameraLocation) : transform;

			GetComponentInChildren<FlybyAudio>().FlybyEventName = data.FlybyEventName;

			// Build colliders
			foreach (string collider in data.Colliders)
			{
				if (HasSubpart(collider))
				{
					GameObject colliderObject = GetSubpart(collider).gameObject;
					// Collider subparts go on the Aircraft layer. Unity needs convex MeshColliders
					// on non-kinematic rigidbodies.
					colliderObject.layer = LayerIDs.Aircraft.ID;

					MeshCollider meshCollider = colliderObject.AddComponent<MeshCollider>();
					meshCollider.convex = true;
					// SetParent keeps the world pose here, so the collider stays where it was in
					// the model while now hanging off the aircraft root.
					colliderObject.transform.SetParent(transform);
				}
			}

			// Setup target
			Target.TargetType = data.TargetType;
			// Without a TargetCenter subpart, the target keeps its existing centre.
			if (HasSubpart(data.TargetCenter))
			{
				Target.SetTargetCenter(GetSubpart(data.TargetCenter));
			}

			Target.InitializeSignature(data.Signature);
			Target.SetFaction(faction);

			// setup radar systems
			Transform radarMountPoint = HasSubpart(data.Radar.MountPoint) ? GetSubpart(data.Radar.MountPoint) : transform;
			// Replaces the radar created in Awake and mounts it on the named subpart, or on the
			// aircraft root when that subpart is missing.
			Radar = new Radar(Target, radarMountPoint);
			Radar.Initialize(data.Radar);
			Radar.SetActive(true);
			ThreatWarning = new ThreatWarning(Radar);
			ThreatWarning.SetActive(true);

			// Countermeasures
			// Setup flare
			PopulateSubpartWorkingList(data.Countermeasures.FlareHardpoints);
			// Flares and chaff use the same working list one after another, so each launcher is
			// handed the list right after it is filled for it.
			Countermeasures.InitializeHardpointsFlare(subpartWorkingList);

			// Setup chaff
			PopulateSubpartWorkingList(data.Countermeasures.ChaffHardpoints);
			Countermeasures.InitializeHardpointsChaff(subpartWorkingList);

			Countermeasures.InitializeLauncher(data.Countermeasures);

			// Pilot seats
			foreach (string pilotSeat in data.PilotSeats)
			{
				if (HasSubpart(pilotSeat))
				{
					AddNewPilotProxy(GetSubpart(pilotSeat), faction.Name);
				}
			}

			// Wingtip trails
			Dictionary<string, FalconWingtipTrail> wingtipTrailDictionary = new Dictionary<string, FalconWingtipTrail>();
			// Trails are keyed by subpart name so damageable parts can switch them off later. A
			// duplicate name makes Dictionary.Add throw.
			foreach (string wingtipTrail in data.WingTrails)
			{
				if (HasSubpart(wingtipTrail))
				{
					FalconWingtipTrail wingTrailInstance = Instantiate(Resources.Load<FalconWingtipTrail>("Effects/Trails/WingtipTrail"), GetSubpart(wingtipTrail));
					wingTrailInstance.name = wingtipTrail;
					wingTrailInstance.OwnShip = this;
					wingtipTrailDictionary.Add(wingTrailInstance.name, wingTrailInstance);
				}
			}

			// Setup swing wings
			if (data.SwingWings.HasSwingWings)
			{
				SwingWings.InitializeWithData(data.SwingWings, subpartsByName);
			}

			// Setup LOD
			if (data.LODGroups.Count > 0)
			{
				// One LOD is built for each data entry, in data order. Unity expects screen
				// heights to decrease from one LOD to the next. A group whose meshes are all
				// missing still adds an LOD with no renderers.
				List<LOD> LODs = new List<LOD>();
				List<Renderer> renderers = new List<Renderer>();

				foreach (LODGroupProperties lodGroupData in data.LODGroups)
				{
					renderers.Clear();

					foreach (string meshName in lodGroupData.Meshes)
					{
						if (HasSubpart(meshName))
						{
							Renderer renderer = GetSubpart(meshName).GetComponent<Renderer>();
							renderers.Add(renderer);
						}
					}

					// MinScreenSizePercent is divided by 100, so 25 becomes a screen-relative
					// height of 0.25.
					LOD lod = new LOD(lodGroupData.MinScreenSizePercent / 100f, renderers.ToArray());
					LODs.Add(lod);
				}

				if (LODs.Count > 0)
				{
					gameObject.AddComponent<LODGroup>().SetLODs(LODs.ToArray());
				}
			}

			// Setup shadow
			if (HasSubpart("Shadow"))
			{
				// The shadow is a separate object outside the aircraft hierarchy. The "Shadow"
				// subpart mesh is moved under it and placed at its origin, and ShadowSource links
				// it back to the aircraft.
				Shadow newShadow = Instantiate(Resources.Load<Shadow>("Aircraft/_AircraftShadow"));
				newShadow.name = data.Name + "Shadow";
				newShadow.ShadowSource = transform;

				Transform shadowMesh = GetSubpart("Shadow");
				shadowMesh.SetParent(newShadow.transform);

				shadowMesh.localPosition = Vector3.zero;
				shadowMesh.localRotation = Quaternion.identity;
			}

			// Setup viewable
			Viewable.MinimumDistance = data.MinCamDistance;
			if (HasSubpart(data.FlybyFocus))
			{
				Viewable.SetFlybyFocus(GetSubpart(data.FlybyFocus));
			}

			// misc stuff
			foreach (string canopyPart in data.CanopyMeshes)
			{
				// Canopy meshes are pushed in data order, so the last listed canopy leaves with
				// the first pilot.
				if (HasSubpart(canopyPart))
				{
					ejectingCanopies.Push(GetSubpart(canopyPart));
				}
			}

			// Initialize values
			EmptyWeightKg = data.Physics.EmptyWeightKg;
			Fuel = new UniFuelTank(data.Physics.InternalFuelWeightKg, 1f);
			// Initial mass without stores. FixedUpdate recalculates the full mass on every physics
			// step.
			Rigidbody.mass = EmptyWeightKg + Fuel.GetTotalFuelWeightKg();
			AngularDrag = data.Physics.AngularDrag;
			CriticalAOA = data.Physics.CriticalAOA;
			GroundedElevatorBoost = data.Physics.GroundedElevatorBoost;
			MaxPitchRateDeg = data.Physics.MaxPitchRateDeg;
			MaxRollRateDeg = data.Physics.MaxRollRateDeg;
			MaxYawRateDeg = data.Physics.MaxYawRateDeg;
			HorizontalWing.WingArea = data.Physics.WingArea;
			// The vertical wing is given half the main wing area. For example, 30 m² makes it 15
			// m².
			VerticalWing.WingArea = data.Physics.WingArea / 2f;
			Wingspan = data.Physics.Wingspan;
			StallSpeedCleanKt = data.Physics.StallSpeedCleanKt;
			BrakeDeployTime = data.Physics.BrakeDeployTime;
			BrakeDrag = data.Physics.BrakeDrag;
			DryMaxSpeed = data.Physics.MaxSpeedDry;
			WetMaxSpeed = data.Physics.MaxSpeedWet;

			// Inspector G limits are thrown away and rebuilt from data before GCurve is recreated.
			GLimits.Clear();
			foreach (GLimitEntryProperty gLimitEntry in data.Physics.GLimits)
			{
				GLimits.Add(new Vector2(gLimitEntry.Knots, gLimitEntry.G));
			}

			GCurve = new InterpolatedCurve(GLimits);

			RCSTorque = new Vector3(data.Physics.RCSTorquePitch, data.Physics.RCSTorqueYaw, data.Physics.RCSTorqueRoll);
			RCSSpeedLimits.Clear();
			foreach (RCSSpeedLimitProperty limitEntry in data.Physics.RCSLimits)
			{
				RCSSpeedLimits.Add(new Vector2(limitEntry.Knots, limitEntry.RCSEffectiveness));
			}

			RCSCurve = new InterpolatedCurve(RCSSpeedLimits);

			// Flaps are created only here. Update and RunPhysics use them, so the aircraft must be
			// initialized before it runs.
			Flaps = new UniFlaps(data.FlapSpeed, data.FlapStates, data.Physics.StallSpeedCleanKt);
			FlightDamage = new UniAircraftDamage(HorizontalWing.WingArea, VerticalWing.WingArea, Wingspan);

			// The engines built in Awake are discarded and rebuilt from data.Engines using this
			// model's subparts.
			Engines.Clear();
			foreach (UniAircraftEngineProperties engineData in data.Engines)
			{
				UniEngine newEngine = new UniEngine(engineData, subpartsByName);
				Engines.Add(newEngine);
			}

			LandingGear.SetAnimator(animator);
			LandingGear.AeroDrag = data.LandingGear.AeroDrag;

			foreach (string gearMeshName in data.LandingGear.HideGeometry)
			{
				// Only gear subparts that carry a Renderer are added to the hide list.
				if (HasSubpart(gearMeshName))
				{
					Renderer renderer = GetSubpart(gearMeshName).GetComponent<Renderer>();
					if (renderer != null)
					{
						LandingGear.HideGeometry.Add(renderer);
					}
				}
			}

			foreach (UniWheelProperties wheel in data.LandingGear.Wheels)
			{
				FreeWheel wheelPrefab;
				// Any position other than Left or Right uses the centre gear prefab.
				switch (wheel.Position)
				{
					case UniWheelPosition.Center:
						wheelPrefab = Resources.Load<FreeWheel>("Aircraft/_GearCenter");
						break;

					case UniWheelPosition.Left:
						wheelPrefab = Resources.Load<FreeWheel>("Aircraft/_GearLeft");
						break;

					case UniWheelPosition.Right:
						wheelPrefab = Resources.Load<FreeWheel>("Aircraft/_GearRight");
						break;

					default:
						wheelPrefab = Resources.Load<FreeWheel>("Aircraft/_GearCenter");
						break;
				}

				// A missing attach point logs an error and skips that wheel, so the aircraft can
				// end up with fewer wheels than listed.
				if (!HasSubpart(wheel.AttachPoint))
				{
					Debug.LogError($"Could not find AttachPoint {wheel.AttachPoint}!");
					continue;
				}

				// TransformPoint moves SuspensionRootOffset down the attach point's own down axis,
				// including its scale. An offset of 0.5 places the wheel 0.5 local units below the
				// attach point.
				Vector3 position = GetSubpart(wheel.AttachPoint).TransformPoint(Vector3.down * wheel.SuspensionRootOffset);

				FreeWheel wheelInstance = Instantiate(wheelPrefab, transform);
				wheelInstance.name = wheel.Name;
				// The wheel takes the aircraft's rotation, not the attach point's.
				wheelInstance.transform.SetPositionAndRotation(position, transform.rotation);

				wheelInstance.InitializeWheelWithData(data.LandingGear, wheel);

				if (HasSubpart(wheel.WheelDummy))
				{
					wheelInstance.SetWheelDummy(GetSubpart(wheel.WheelDummy));
				}

				if (HasSubpart(wheel.GearDummy))
				{
					wheelInstance.SetGearDummy(GetSubpart(wheel.GearDummy));
				}

				foreach (string collateral in wheel.Collateral)
				{
					if (HasSubpart(collateral))
					{
						wheelInstance.AddCollateral(GetSubpart(collateral).gameObject);
					}
				}

				LandingGear.AddWheel(wheelInstance);
			}

			// Setup AnimatedParts
			AnimatedParts.Clear();
			// Parts named in data but missing from the model are skipped.
			foreach (AnimatedPartProperties animatedPartData in data.AnimatedParts)
			{
				if (HasSubpart(animatedPartData.Part))
				{
					UniAnimatedPart animatedPart = new UniAnimatedPart(animatedPartData, GetSubpart(animatedPartData.Part));
					AnimatedParts.Add(animatedPart);
				}
			}

			// Damage
			Damage.MaxHitpoints = data.FuselageHP;
			CriticalDamage = data.CriticalHP;

			DamageEffectsByHP.Effects.Clear();
			// The fire effect uses CriticalHP / FuselageHP as its trigger fraction. For example,
			// 200 / 1000 gives 0.2. The float cast keeps this from rounding down to 0.
			if (data.FireFX.Length > 0)
			{
				DamageEffectsByHP.DamageEffect newEffect = new DamageEffectsByHP.DamageEffect()
				{
					ParticlePrefab = Resources.Load<ParticleSystem>(data.FireFX),
					SpawnLocation = null,
					SpawnChance = 1f,
					AttachToParent = true,
					SpawnEffectAtImpact = true,
					TriggerWithPercent = true,
					TriggerPercent = (float)data.CriticalHP / data.FuselageHP
				};
				DamageEffectsByHP.Effects.Add(newEffect);
			}

			// Each data effect can be tied to a subpart. When its SpawnLocation name is missing,
			// it gets a null location.
			foreach (DamageEffectProperties effectData in data.DamageEffects)
			{
				DamageEffectsByHP.DamageEffect newEffect = new DamageEffectsByHP.DamageEffect()
				{
					ParticlePrefab = Resources.Load<ParticleSystem>(effectData.EffectPath),
					SpawnLocation = HasSubpart(effectData.SpawnLocation) ? GetSubpart(effectData.SpawnLocation) : null,
					SpawnChance = effectData.SpawnChance,
					AttachToParent = effectData.AttachToParent,
					SpawnEffectAtImpact = effectData.SpawnEffectAtImpact,
					TriggerHp = effectData.TriggerHP,
					TriggerWithPercent = effectData.TriggerWithPercent,
					TriggerPercent = effectData.TriggerPercent
				};

				DamageEffectsByHP.Effects.Add(newEffect);
			}

			// Inspector gibs are replaced by the data gib meshes, which are hidden until
			// GibAircraft shows them.
			gibs.Clear();
			foreach (string gibMeshPath in data.GibMeshes)
			{
				if (HasSubpart(gibMeshPath))
				{
					GameObject gibMesh = GetSubpart(gibMeshPath).gameObject;
					gibMesh.SetActive(false);
					gibs.Add(gibMesh);
				}
			}

			hideOnDestroy.Clear();
			foreach (string hideMeshPath in data.HideMeshesOnDestroy)
			{
				if (HasSubpart(hideMeshPath))
				{
					hideOnDestroy.Add(GetSubpart(hideMeshPath).gameObject);
				}
			}

			AirExplosionPrefab = Resources.Load<ParticleSystem>(data.AirExplosionFX);
			GroundImpactPrefab = Resources.Load<ParticleSystem>(data.GroundExplosionFX);
			WaterImpactPrefab = Resources.Load<ParticleSystem>(data.WaterExplosionFX);

			// Damageable parts
			Dictionary<string, WingDamage> destructibleParts = new Dictionary<string, WingDamage>();
			// Clearing first means only the parts set up below feed damage into the fuselage.
			Damage.ClearMirroredDamageSources();
			foreach (UniDamageablePartProperties damageableData in data.DamageableParts)
			{
				if (HasSubpart(damageableData.ColliderMesh))
				{
					Transform partMesh = GetSubpart(damageableData.ColliderMesh);

					// Setup new damageable part as new parent
					Damageable damageable = Instantiate(Resources.Load<Damageable>("Aircraft/_DamageablePart"), transform);
					// The new Damageable copies the mesh's local pose, and the mesh is then moved
					// under it keeping its world pose. The Damageable becomes the part's parent
					// without moving the mesh. The prefab must carry a WingDamage component, which
					// is read without a null check.
					damageable.transform.localPosition = partMesh.localPosition;
					damageable.transform.localRotation = partMesh.localRotation;
					partMesh.SetParent(damageable.transform, true);
					damageable.name = damageableData.Name;

					damageable.MaxHitpoints = damageableData.Hp;

					// The part root sits on the Hitbox layer while its collider sits on the
					// Aircraft layer, so hits and physics contacts go to different layers.
					damageable.gameObject.layer = LayerIDs.Hitbox.ID;

					// Setup collider
					MeshCollider newCollider = partMesh.gameObject.AddComponent<MeshCollider>();
					newCollider.convex = true;
					newCollider.gameObject.layer = LayerIDs.Aircraft.ID;

					WingDamage wingDamage = damageable.GetComponent<WingDamage>();
					wingDamage.Mass = damageableData.Mass;
					wingDamage.BreakImpulse = damageableData.BreakImpulse;
					wingDamage.Hitbox = newCollider;
					wingDamage.PhysicsCollider = newCollider;
					wingDamage.PhysicsDamages = damageableData.PhysicsDamage;
					// Breaking a part resets the stillness counter, so a frozen aircraft is woken
					// up and reacts.
					wingDamage.OnWingDestroyedAction += () => { stillCounter = 0; };

					if (damageableData.ContributesDamage)
					{
						// Only parts marked ContributesDamage pass their damage on to the
						// fuselage.
						Damage.AddDamageToBeMirroredFrom(wingDamage.GetComponent<Damageable>());
					}

					if (HasSubpart(damageableData.VisualMesh))
					{
						wingDamage.WingModel = GetSubpart(damageableData.VisualMesh).gameObject;
					}

					foreach (string collateralItem in damageableData.Collateral)
					{
						if (HasSubpart(collateralItem))
						{
							Transform subpart = GetSubpart(collateralItem);
							wingDamage.CollateralObjects.Add(subpart.gameObject);
						}
					}

					foreach (var physicsDamage in damageableData.PhysicsDamage)
					{
						wingDamage.OnWingDestroyedAction += () => ApplyWingDamage(physicsDamage.Wing, physicsDamage.WingAreaDamage);
						// ControlDamage is scaled by 100 and rounded. For example, 0.35 becomes
						// 35.
						wingDamage.OnWingDestroyedAction += () => ApplyControlDamage(physicsDamage.Control, Mathf.RoundToInt(physicsDamage.ControlDamage * 100));
					}

					foreach (UniEngineDestroyProperties destroyEngineData in damageableData.DestroyEngines)
					{
						// Each lambda captures its own foreach variable, so every handler disables
						// the engine instance named in its own entry.
						wingDamage.OnWingDestroyedAction += () => DestroyEngine(destroyEngineData.Engine, destroyEngineData.Instance);
					}

					foreach (string trailInstance in damageableData.DestroyTrails)
					{
						if (wingtipTrailDictionary.TryGetValue(trailInstance, out FalconWingtipTrail trail))
						{
							wingDamage.OnWingDestroyedAction += () =>
							{
								// The trail may already be destroyed, and Unity's null comparison
								// catches that.
								if (trail != null)
								{
									trail.enabled = false;
								}
							};
						}
					}

					foreach (string wheelName in damageableData.DestroyWheels)
					{
						wingDamage.OnWingDestroyedAction += () => LandingGear.DestroyWheelByName(wheelName);
					}

					// Part names must be unique, because a duplicate makes Dictionary.Add throw.
					destructibleParts.Add(damageableData.Name, wingDamage);
				}
			}

			// Parent-child links are made in a second pass so a child listed after its parent is
			// already present.
			foreach (UniDamageablePartProperties damageableData in data.DamageableParts)
			{
				if (damageableData.HasChild)
				{
					bool hasData = destructibleParts.ContainsKey(damageableData.Name);
					bool hasChild = destructibleParts.ContainsKey(damageableData.ChildPart);
					// A link is made only when both named parts were actually built.
					if (hasData && hasChild)
					{
						destructibleParts[damageableData.Name].ChildWing = destructibleParts[damageableData.ChildPart];
					}
				}
			}

			// Refresh wing collision object
			GetComponent<WingCollisionHandler>().Initialize();

			// Refresh destructable wings
			destructibleWings.Clear();
			// RunPhysics does not use this list. DestroyPartsAtRandom draws from it.
			foreach (WingDamage destructibleData in destructibleParts.Values)
			{
				destructibleWings.Add(destructibleData);
			}

			// Setup guns
			GunLoader.LoadAllGunsSafe();
			// An unknown weapon name means no gun is created here, and FireControl.Gun stays as it
			// was.
			if (GunLoader.GunData.TryGetValue(data.Gun.Weapon, out GunData gunData))
			{
				Gun newGun = Instantiate(Resources.Load<Gun>("Aircraft/_AircraftGun"), transform);
				newGun.name = gunData.Name;

				List<Transform> barrels = new List<Transform>();
				foreach (string barrelName in data.Gun.Barrels)
				{
					if (HasSubpart(barrelName))
					{
						barrels.Add(GetSubpart(barrelName));
					}
				}
				// Barrels that are missing from the model are left out, so the gun may fire from
				// fewer barrels than listed.
				newGun.InitializeFixedGun(gunData, barrels, data.Gun.RecoilForce);

				FireControl.Gun = newGun;
			}

			// Setup weapon systems
			Stores.AircraftName = data.Name;
			Stores.StationCount = data.Stations.Count;

			List<Station> stations = new List<Station>();
			foreach (StationProperties stationData in data.Stations)
			{
				// AttachPoint is looked up without a HasSubpart check, so a missing name throws
				// KeyNotFoundException and stops initialization at this point.
				Station newStation = new Station()
				{
					StationNumber = stationData.Number,
					Pylon = HasSubpart(stationData.PylonMesh) ? GetSubpart(stationData.PylonMesh).gameObject : null,
					StationReference = GetSubpart(stationData.AttachPoint),
					FireOrder = stationData.FireOrder,
					HidePylonWhenUnloaded = stationData.HidePylonWhenUnloaded,
					IsHardpoint = stationData.IsHardpoint,
					IsMirrored = stationData.MirrorLaunchers
				};
				stations.Add(newStation);
			}

			Stores.InitializeStations(stations);

			// Setup smart scaling
			SmartScaling smartScaling = model.gameObject.AddComponent<SmartScaling>();
			smartScaling.SetScalingTransform(model);
			smartScaling.ActiveMethod = SmartScaling.Method.Melbevia;

			// Finally, setup the AI controls
			UniPilot = new UniPilot(this, data.DefaultTactics, skill);

			// IsInitialized is set before the dictionary is cleared.
			IsInitialized = true;

			// From here on HasSubpart returns false, so name lookups by this or any later code
			// find nothing until the dictionary is filled again.
			ClearSubparts();

			// Called here because the settings adjust engines, the gun and the pilot, which only
			// now exist.
			ApplyGameplaySettings();

			if (shouldAirStart)
			{
				LandingGear.ForceGearLowered(false);
				// The gear is raised first, then the aircraft is given 350 kt of indicated
				// airspeed along its nose and half throttle.
				StartPlaneInAir(350);
			}
		}

		/// <summary>
		/// Only the first engine with a matching name is searched, and within it only the first
		/// matching instance is shut down. Unknown names do nothing.
		/// </summary>
		public void DestroyEngine(string engineName, string instanceName)
		{
			foreach (UniEngine engine in Engines)
			{
				if (engine.Name == engineName)
				{
					foreach (UniEngineInstance instance in engine.Instances)
					{
						if (instance.Name != instanceName)
						{
							continue;
						}
						instance.SetIsOperational(false);
						break;
					}
					break;
				}
			}
		}

		/// <summary>
		/// The player aircraft gets its damage, ammo, stores-weight, fuel and pilot-G settings from
		/// GameSettings. Every other aircraft is reset to the full, unscaled values.
		/// </summary>
		public void ApplyGameplaySettings()
		{
			bool isPlayer = IsPlayer(this);

			if (isPlayer)
			{
				float damagePercentage = GameSettings.Gameplay.Damage2 switch
				{
					PlayerDamage.Full => 1,
					PlayerDamage.Reduced => .5f,
					PlayerDamage.Disabled => 0,
					_ => 1,
				};

				// Every Damageable under the aircraft gets the multiplier, the fuselage and each
				// breakable part alike.
				Damageable[] damageables = GetComponentsInChildren<Damageable>();
				foreach (Damageable damageable in damageables)
				{
					damageable.DifficultyMultiplier = damagePercentage;
				}

				if (FireControl.Gun != null)
				{
					FireControl.Gun.UseAmmo = GameSettings.Gameplay.GunAmmo2 == GunAmmo.Limited;
				}

				{
					StoresWeightMultiplier = GameSettings.Gameplay.StoresWeight2 switch
					{
						StoresWeight.Weightless => 0f,
						StoresWeight.Weighted => 1f,
						_ => 1f,
					};

					foreach (UniEngine engine in Engines)
					{
						// Half fuel gives each engine a 0.5 multiplier, and Disabled gives 0.
						float throttlePercentage = GameSettings.Gameplay.Fuel2 switch
						{
							Falcon.Game2.Settings.Fuel.Full => 1,
							Falcon.Game2.Settings.Fuel.Half => .5f,
							Falcon.Game2.Settings.Fuel.Disabled => 0,
							_ => 1,
						};

						engine.SetDifficultyMultiplier(throttlePercentage);
					}

					// Reduced maps to 2 and Disabled to 0. The multiplier is passed to UniPilot as
					// it stands.
					UniPilot.DifficultyGForcesMultiplier = GameSettings.Gameplay.GForcesPilot2 switch
					{
						GForcesPilot.Full => 1f,
						GForcesPilot.Reduced => 2f,
						GForcesPilot.Disabled => 0f,
						_ => 1f
					};
				}
			}
			else
			{
				// For non-player aircraft only the root Damageable is reset here. Breakable parts
				// keep whatever multiplier they already have.
				Damage.DifficultyMultiplier = 1;

				if (FireControl.Gun != null)
				{
					// AI guns take their ammo rule from the gun's own data entry.
					FireControl.Gun.UseAmmo = GunLoader.GunData[Data.Gun.Weapon].UseAmmo;
				}

				StoresWeightMultiplier = 1;

				foreach (UniEngine engine in Engines)
				{
					engine.SetDifficultyMultiplier(1);
				}
				UniPilot.DifficultyGForcesMultiplier = 1f;
			}
		}

		/// <summary>
		/// Uses the first engine that has a VTOL nozzle. For example, a 90° maximum at 0.6 analog
		/// input gives 54°. It returns 0 when no engine can vector thrust.
		/// </summary>
		public float GetNozzleAngle()
		{
			foreach (UniEngine engine in Engines)
			{
				if (engine.VTOLNozzleMax > 0)
				{
					return engine.VTOLNozzleMax * FlightControls.NozzleAnalog;
				}
			}
			return 0;
		}

		public void StartPlaneInAir(float indicatedAirspeedKt)
		{
			// IAS is converted to TAS at the true world altitude, which adds the floating-origin
			// offset to the local height, and then from knots to metres per second.
			float trueAirspeed = indicatedAirspeedKt * Atmosphere.IASToTASAtAltitudeMeters(transform.position.y + FloatingOrigin.TotalOffset.y);
			trueAirspeed *= Units.KnotsToMetersSecond;
			Rigidbody.velocity = transform.forward * trueAirspeed;

			FlightControls.Throttle = .5f;
		}

		/// <summary>
		/// Comes from the flaps, so it changes with the flap setting.
		/// </summary>
		public float GetStallSpeedKt()
		{
			return Flaps.StallSpeedKt;
		}

		/// <summary>
		/// The stores fraction of the current mass, subtracted from 1. For example, 2000 kg of
		/// stores in 14500 kg gives about 0.862. The StoresWeightMultiplier is not applied here.
		/// </summary>
		public float GetWeightPenaltyMultiplier()
		{
			float percent = Stores.GetTotalWeight() / Rigidbody.mass;
			return 1 - percent;
		}

		/// <summary>
		/// Builds the cockpit camera pose: the camera location tilted by PitchDownOffset degrees
		/// about its own right axis, at unit scale.
		/// </summary>
		public Matrix4x4 GetFullCockpitMatrix()
		{
			Quaternion downRotation = Quaternion.AngleAxis(Data.Cockpit.PitchDownOffset, CockpitCameraLocation.right);
			Quaternion targetCockpitRotation = downRotation * CockpitCameraLocation.rotation;
			return Matrix4x4.TRS(CockpitCameraLocation.position, targetCockpitRotation, Vector3.one);
		}

		private void ResetControls()
		{
			FlightControls.Reset();
			WeaponControls.Reset();
		}

		/// <summary>
		/// The custom flight model. It shifts the wings for damage and wobble, sets lift, applies
		/// thrust per engine instance, applies drag sized so thrust balances it at top speed,
		/// applies gravity, and applies control torques and damping that depend on speed, altitude,
		/// load and damage.
		/// </summary>
		private void RunPhysics()
		{
			#region Physics override

			float stallSpeed = GetStallSpeedKt();

			Falcon.World.Environment environment = SingletonMonobehaviour<Falcon.World.Environment>.Instance;
			// Without an Environment there is no wind, so airspeed equals ground speed.
			Vector3 windVelocity = environment != null ? environment.WindVelocityMS : Vector3.zero;

			Vector3 right = transform.right;
			Vector3 forward = transform.forward;
			// Velocity relative to the air mass, in the aircraft's local frame.
			Vector3 localVelocity = transform.InverseTransformVector(Rigidbody.velocity - windVelocity);
			// Only the forward component, scaled from true to indicated, is kept. Sideslip and
			// vertical motion do not count, and the value goes negative when flying backward.
			float trueSpeedMS = (localVelocity * Atmosphere.TASToIASAtAltitudeMeters(FlightStats.Altitude)).z;
			float indicatedSpeedKT = Units.ConvertSpeed(trueSpeedMS, Units.Speed.Knots);
			float machAtAltitude = Atmosphere.GetMachAtAltitudeMeters(indicatedSpeedKT, Rigidbody.position.y + FloatingOrigin.TotalOffset.y);

			// Wheels on the ground switch off wing wobble and wind on the wings, and boost
			// elevator authority.
			bool wheelsTouchingGround = LandingGear != null && LandingGear.IsWeightOnWheels;

			float damageMainWing = FlightDamage.GetMainWingDamageNormalized();
			float damageVertWing = FlightDamage.GetVerticalWingDamageNormalized();
			Vector3 shift = Vector3.zero;

			// Main wing damage shifts the wing sideways by MainWingXOffset plus noise scaled by
			// damage, and moves the centre of mass a quarter of the offset. For example, an offset
			// of 2 moves it 0.5 to the right.
			if (damageMainWing > 0)
			{
				shift += Vector3.right * FlightDamage.MainWingXOffset;
				shift += (Vector3.right * (Perlin.Noise(Time.time * 5, seed) * damageMainWing));
				Rigidbody.centerOfMass = (Vector3.right * FlightDamage.MainWingXOffset * 0.25f);
			}
			else
			{
				Rigidbody.centerOfMass = Vector3.zero;
			}

			// Wing areas follow the damage model every step, so lost area lowers lift at once.
			HorizontalWing.WingArea = FlightDamage.MainWingArea;
			VerticalWing.WingArea = FlightDamage.VerticalWingArea;

			Vector3 rotShift = Vector3.zero;

			// Lost yaw authority moves the vertical wing forward. For example, authority 0.4 moves
			// it 0.6 forward.
			if (FlightDamage.YawAuthority < 1)
			{
				rotShift += Vector3.forward * (1 - FlightDamage.YawAuthority);
			}

			if (damageVertWing > 0)
			{
				rotShift += (Vector3.up * (Perlin.Noise(Time.time * 5, seed * 5) * damageVertWing));
			}

			if (damageMainWing > 0)
			{
				rotShift += (Vector3.forward * (Perlin.Noise(Time.time * 5, seed * 10) * damageMainWing));
			}

			// A fully destroyed main wing moves both wings back one unit.
			if (damageMainWing >= 1)
			{
				shift += Vector3.back;
				rotShift += Vector3.back;
			}

			// Wing visual offsets

			float visAirspeedFraction = Mathf.InverseLerp(stallSpeed * 0.25f, stallSpeed * 0.75f, indicatedSpeedKT);
			// Goes from 1 at 0.9 × CriticalAOA to 0 at 1.5 × CriticalAOA, with flap angle added to
			// the measured AoA.
			float visWingAoa = Mathf.InverseLerp(CriticalAOA * 1.5f, CriticalAOA * .9f, HorizontalWing.AngleOfAttackAbs + Flaps.AddedWingAOA);
			// Wobble appears when either speed or AoA is poor. For example, with a 120 kt stall at
			// 60 kt, the speed fraction is (60 − 30) / (90 − 30) = 0.5, and with a normal AoA
			// visMult is 1 − 0.5 = 0.5.
			float visMult = 1f - Mathf.Min(visAirspeedFraction, visWingAoa);

			if (wheelsTouchingGround)
			{
				visMult = 0f;
			}

			// The wings sink back along z by up to 2 units as visMult rises, and the vertical wing
			// also rises by up to 1.
			Vector3 rotTargetForMainWing = new Vector3(0, 0, -Mathf.Lerp(0, 2, visMult));
			Vector3 rotTargetForVertWing = new Vector3(0, Mathf.Lerp(0, 1, visMult), -Mathf.Lerp(0, 2, visMult));

			// The noise amplitude scales with wingspan. A 12 m span gives up to 3 units of
			// sideways wobble on the main wing and 1.5 on the vertical wing.
			rotTargetForMainWing += new Vector3(Perlin.Noise(Time.time * 4, seed * 30) * (Wingspan / 4) * visMult, 0, 0);
			rotTargetForVertWing += new Vector3(0, Perlin.Noise(Time.time * 4, seed * 50) * (Wingspan / 8) * visMult, 0);

			HorizontalWing.transform.localPosition = rotTargetForMainWing + shift;
			VerticalWing.transform.localPosition = rotTargetForVertWing + rotShift;

			// Occlude lift based on the airspeed
			float liftOffRatio = Maths.Remap(stallSpeed * 0.5f, stallSpeed * 1.25f, 0.25f, 1f, indicatedSpeedKT);

			// Set wing angle
			HorizontalWing.AngleOfAttackOffset = Flaps.AddedWingAOA;
			// Both wings share a lift factor remapped from 0.25 at half stall speed to 1 at 1.25 ×
			// stall. With a 120 kt stall, 105 kt gives 0.625.
			HorizontalWing.LiftMultiplier = liftOffRatio;
			VerticalWing.LiftMultiplier = liftOffRatio;
			HorizontalWing.CriticalAOA = CriticalAOA;
			// The vertical wing uses a fixed critical AoA of 15, whatever the aircraft data says.
			VerticalWing.CriticalAOA = 15;

			// On the ground, wind has no effect on the wings.
			HorizontalWing.WindFactor = wheelsTouchingGround ? 0 : 1;
			VerticalWing.WindFactor = wheelsTouchingGround ? 0 : 1;

			HorizontalWing.enabled = true;
			VerticalWing.enabled = true;

			// Forces
			float changeFuelDrainRate = 0;
			float totalCorrectedThrust = 0;
			Vector3 forcesThrust = Vector3.zero;
			float totalXOffset = 0;

			foreach (UniEngine engine in Engines)
			{
				foreach (UniEngineInstance instance in engine.Instances)
				{
					// Every instance, running or not, is told whether the tank still holds fuel.
					instance.HasFuel = Fuel.HasFuel;

					if (instance.IsNotRunning)
					{
						continue;
					}

					float currentTrueThrust = instance.GetTrueThrust(FlightStats.Altitude);

					float ramAirMul = machAtAltitude;
					// Thrust is multiplied by (1 + Mach). At Mach 0.8 it is 1.8 times the altitude
					// thrust.
					currentTrueThrust += currentTrueThrust * ramAirMul;

					// Thrust is tilted about the aircraft's right axis by the nozzle input times
					// the instance's maximum angle. At full nozzle with 90°, forward thrust is
					// turned to point along the aircraft's up axis.
					Vector3 instanceThrust = Quaternion.AngleAxis((-FlightControls.NozzleAnalog) * instance.VTOLMaxAngle, right) * forward * currentTrueThrust;

					// Only the sum of offsets sets where the combined thrust acts. Engines at +2
					// and −2 balance, but if one of them stops, the offset becomes nonzero and
					// creates a turning torque.
					totalXOffset += instance.XOffset;
					forcesThrust += instanceThrust;
					totalCorrectedThrust += currentTrueThrust;
					// The rate is summed over every running instance to give the total fuel
					// drain.
					changeFuelDrainRate += instance.GetImmediateFuelDrainRate(FlightControls.Throttle, FlightControls.Afterburner, FlightStats.Altitude);
				}
			}

			// The same drain rate is stored on the tank, which uses it when Fuel.Update runs, and
			// exposed on the aircraft.
			Fuel.FuelDrainRateKgps = changeFuelDrainRate;
			FuelDrainRateKgps = changeFuelDrainRate;

			Rigidbody.AddForceAtPosition(forcesThrust, Rigidbody.position + right * totalXOffset, ForceMode.Force);

			// Speed limit

			// Drag for now
			float enginessTopSpeedMetersSec = Data.Engines[0].HasAfterburner && FlightControls.IsAfterburning
				? DryMaxSpeed + (WetMaxSpeed - DryMaxSpeed) * FlightControls.Afterburner
				: DryMaxSpeed;

			// Adds up the rated thrust of every instance, running or not, using afterburner
			// ratings while afterburning. This keeps drag from collapsing when engines stop.
			float absoluteTopSpeedThrustTest = 0;
			foreach (UniEngine engine in Engines)
			{
				foreach (UniEngineInstance instance in engine.Instances)
				{
					absoluteTopSpeedThrustTest += FlightControls.IsAfterburning ? instance.ABThrust : instance.MilThrust;
				}
			}

			// The drag coefficient is thrust divided by top speed, so drag × speed equals thrust
			// at top speed. For example, 100000 N at 300 m/s gives about 333 per m/s.
			float drag = GetDragForTopSpeedKnots(Mathf.Max(absoluteTopSpeedThrustTest, totalCorrectedThrust), enginessTopSpeedMetersSec);
			// Above top speed, extra drag grows from 0 to a full extra share at 1.5 × top speed,
			// so speed is capped more strongly the further it overshoots.
			float dragGLimit = Maths.Remap(enginessTopSpeedMetersSec, enginessTopSpeedMetersSec * 1.5f, 0f, 1f, indicatedSpeedKT);
			// Flaps, brakes and gear each multiply the drag in turn below. For example, 100 with
			// ExtraDrag 0.2 gives 120, full brakes with BrakeDrag 0.5 give 180, and fully lowered
			// gear with AeroDrag 0.3 gives 234.
			float realDrag = drag + (drag * dragGLimit);

			// Increase drag with flaps
			realDrag += realDrag * Flaps.ExtraDrag;

			// Increase drag with brakes out
			realDrag += realDrag * BrakeState * BrakeDrag;

			// Increase drag with landing gear out
			realDrag += realDrag * LandingGear.AeroDrag * LandingGear.GetAverageGearState();

			// Gravity is applied here by hand because useGravity is turned off in FixedUpdate.
			Vector3 gravity = IsGravityEnable ? Physics.gravity * Rigidbody.mass : Vector3.zero;
			// Drag opposes the ground-relative rigidbody velocity, not the air-relative velocity
			// used for airspeed.
			Vector3 frictionCompensation = realDrag * -Rigidbody.velocity;
			Rigidbody.AddForce(gravity + frictionCompensation, ForceMode.Force);

			#endregion

			#region Control torque

			// Compute control torque
			float RCSEffectiveness = RCSCurve.HasPoints ? RCSCurve.Sample(indicatedSpeedKT) : 0f;
			// Reaction-control power is zero unless the first instance of the first engine is
			// running and not spooling. It then ramps with that instance's throttle between
			// RCSThrottleNeededMin and RCSThrottleNeededMax.
			float RCSPower = 0;
			if (!Engines[0].Instances[0].IsSpooling && Engines[0].Instances[0].IsRunning)
			{
				RCSPower = Maths.Remap(Data.Physics.RCSThrottleNeededMin, Data.Physics.RCSThrottleNeededMax, 0, 1, Engines[0].Instances[0].GetTrueThrottle());
			}
			RCSEffectiveness *= RCSPower;

			float torquePitch = FlightControls.PitchSafe * RCSEffectiveness * RCSTorque.x;
			float torqueYaw = FlightControls.YawSafe * RCSEffectiveness * RCSTorque.y;
			// Roll torque takes the negated input, matching the negated roll term added below.
			float torqueRoll = -FlightControls.RollSafe * RCSEffectiveness * RCSTorque.z;

			#endregion Control torque

			#region G limit

			// Compute G limit
			float gLimit = GCurve.Sample(indicatedSpeedKT);
			// A G limit that depends on speed is turned into the fastest turn rate possible at the
			// current speed.
			float maxTurnRateDegSec = FlightCalculator.CalculateGLimitedTurnRateDeg(trueSpeedMS, gLimit);
			// Positive pitch input gets half the turn rate.
			maxTurnRateDegSec = FlightControls.PitchSafe <= 0 ? maxTurnRateDegSec : maxTurnRateDegSec * 0.5f;

			// 0 at half stall speed and 1 at stall speed. It scales roll and yaw authority and the
			// angular damping.
			float airspeedFraction = Mathf.InverseLerp(stallSpeed * 0.5f, stallSpeed, indicatedSpeedKT);
			maxTurnRateDegSec *= FlightDamage.PitchAuthority;

			float finalMaxYawRateDeg = MaxYawRateDeg * FlightDamage.YawAuthority;
			float finalMaxRollRateDeg = MaxRollRateDeg * FlightDamage.RollAuthority;

			// On the ground, pitch authority is multiplied by GroundedElevatorBoost, with a
			// minimum of 1.
			float decelerationMultiplier = wheelsTouchingGround ? Mathf.Max(GroundedElevatorBoost, 1) : 1;

			// Yaw uses twice AngularDrag for both its control torque and its damping.
			float damperPitchInfluence = AngularDrag * 2.0f;

			// Each torque is rate × damping coefficient, so damping equal to coefficient × angular
			// velocity settles at the commanded rate. Full pitch with 20°/s settles near 0.349
			// rad/s before the penalty and density factors.
			torquePitch += FlightControls.PitchSafe * maxTurnRateDegSec * Mathf.Deg2Rad * decelerationMultiplier * AngularDrag;
			torqueRoll -= FlightControls.RollSafe * finalMaxRollRateDeg * airspeedFraction * Mathf.Deg2Rad * AngularDrag;
			torqueYaw += FlightControls.YawSafe * finalMaxYawRateDeg * airspeedFraction * Mathf.Deg2Rad * damperPitchInfluence;

			// Now apply it

			float dragPenalty = GetWeightPenaltyMultiplier();
			// Heavier stores reduce every control torque through the weight-penalty fraction.
			torquePitch *= dragPenalty;
			torqueRoll *= dragPenalty;
			torqueYaw *= dragPenalty;

			// Occlude with altitude
			float airMult = Atmosphere.DensityAtAltitudeMetersNormalized(FlightStats.Altitude);
			// Control torque shrinks with normalized air density, so the aircraft turns more
			// slowly at high altitude.
			torquePitch *= airMult;
			torqueRoll *= airMult;
			torqueYaw *= airMult;

			// yaw stabilizes in a bank
			if (UseBankForces)
			{
				// right.y grows with bank angle. Banking adds yaw toward the low wing's opposing
				// side and a pitch loss that grows with the square of the bank.
				float bankFraction = right.y;
				torqueYaw -= (bankFraction) * 2 * Mathf.Deg2Rad * airspeedFraction * damperPitchInfluence;
				torquePitch -= (Mathf.Abs(bankFraction) * Mathf.Abs(bankFraction)) * 2 * Mathf.Deg2Rad * airspeedFraction * AngularDrag;
			}

			// compute spin out if needed
			if (FlightDamage.GetMainWingDamageNormalized() > 0 && !wheelsTouchingGround)
			{
				// SPIN OUT
				// Calculate base spin out rate
				float spinoutMultiplier = Mathf.InverseLerp(stallSpeed * 0.75f, stallSpeed * 1.25f, indicatedSpeedKT);

				// Up × forward gives a horizontal axis perpendicular to the nose. Torque about it
				// pitches the aircraft in world space.
				Vector3 spinoutTorque = Vector3.Cross(Vector3.up, forward);
				// The spin-out torque grows with speed, from nothing at 0.75 × stall to full
				// strength at 1.25 × stall.
				float spinoutTorqueRate = 5 * Mathf.Deg2Rad;
				Rigidbody.AddTorque(spinoutTorque * spinoutTorqueRate * spinoutMultiplier * FlightDamage.GetMainWingDamageNormalized() * AngularDrag);

				// Plane roll
				float rollDamageLeft = (1f - FlightDamage.LeftWingNormalized) * 10f * Mathf.Deg2Rad;
				float rollDamageRight = (1f - FlightDamage.RightWingNormalized) * 10f * Mathf.Deg2Rad;
				// Unequal wing loss makes a roll. For example, with the left wing at 0.5 and the
				// right intact, rollDamage is −5° in radians, about −0.087.
				float rollDamage = -rollDamageLeft + rollDamageRight;
				Vector3 spinoutRoll = forward;
				Rigidbody.AddTorque(spinoutRoll * rollDamage * spinoutMultiplier * AngularDrag);
			}

			Rigidbody.AddRelativeTorque(torquePitch, torqueYaw, torqueRoll, ForceMode.Force);

			#endregion

			#region Angular drag override

			// Damping on the local z axis fades from AngularDrag at no main wing damage to 0 at 50
			// % damage. At 25 % damage it is half of AngularDrag.
			float yawDrag = AngularDrag * Maths.Remap(0f, 0.5f, 1f, 0f, FlightDamage.GetMainWingDamageNormalized());
			Vector3 angularVelocity = transform.InverseTransformVector(Rigidbody.angularVelocity);
			// Local x, y and z hold pitch, yaw and roll. Each is damped against its own angular
			// velocity with the coefficient its control torque uses.
			Vector3 torqueDrag = new Vector3(AngularDrag * -angularVelocity.x, damperPitchInfluence * -angularVelocity.y, yawDrag * -angularVelocity.z);
			// Damping never drops below 10 % of full, so the aircraft keeps some rotation
			// resistance at very low speed.
			torqueDrag *= Mathf.Max(airspeedFraction, .1f);

			Rigidbody.AddRelativeTorque(torqueDrag);

			#endregion
		}

		private void AddNewPilotProxy(Transform pilotParent, string factionName)
		{
			// The pilot is parented to the seat subpart and stacked for EjectPilots.
			PilotProxy pilotProxy = Instantiate<PilotProxy>(Resources.Load<PilotProxy>("Pilots/Pilot"), pilotParent);
			pilotProxy.name = $"Pilot ({factionName})";
			ejectingPilots.Push(pilotProxy);
		}

		public async UniTaskVoid EjectPilots()
		{
			// Ejection runs only once for each aircraft.
			if (ArePilotsEjected) { return; }

			// Ejecting counts as losing the aircraft, so the destroyed event fires if it has not
			// fired yet.
			if (!HasBeenDestroyed)
			{
				OnAircraftDestroyed?.Invoke(this);
				HasBeenDestroyed = true;
				Target.IsDestroyed = true;
			}
			ArePilotsEjected = true;
			while (ejectingPilots.Count > 0)
			{
				// Each pilot leaves with the aircraft's current velocity. The eject task runs
				// without being awaited.
				ejectingPilots.Pop().Eject(Rigidbody.velocity).Forget();

				// Eject the canopy
				if (ejectingCanopies.Count > 0)
				{
					// A canopy is separated and given an immediate velocity change of 20 along the
					// aircraft's up axis and 5 backward. Then 0.15 s pass before the pilot delay.
					Debris
						.SeparateAndPhysicalize(ejectingCanopies.Pop().gameObject, Rigidbody, Debris.Effect.None, 0.5f, 0, 20)
						.AddForce((transform.up * 20f - transform.forward * 5), ForceMode.VelocityChange);
					await UniTask.Delay(TimeSpan.FromSeconds(0.15), cancellationToken: this.GetCancellationTokenOnDestroy());
				}

				// Pilots leave 0.25 s apart. Destroying the aircraft cancels the pending delays.
				await UniTask.Delay(TimeSpan.FromSeconds(0.25), cancellationToken: this.GetCancellationTokenOnDestroy());
			}
		}

		public void ApplyWingDamage(WingDamageLocations location, float area)
		{
			FlightDamage.ApplyWingDamage(location, area);
		}

		public void ApplyControlDamage(ControlDamageLocations control, float controlDamage)
		{
			FlightDamage.ApplyControlDamage(control, controlDamage);
		}

		/// <summary>
		/// The lost mass adds up and is subtracted from the rigidbody mass on every physics step.
		/// </summary>
		public void ApplyLostMassDamage(float lostMass)
		{
			massLostToDamage += lostMass;
		}

		public void DestroyWheel(string wheel)
		{
			// Resetting the stillness counter wakes a frozen aircraft so it can settle on its
			// remaining gear.
			stillCounter = 0;
			LandingGear.DestroyWheelByName(wheel);
		}

		/// <summary>
		/// The order is: gib the model, maybe spawn a crater, play an effect by destruction reason,
		/// stop the engines, raise the destroyed event, then remove the GameObject.
		/// </summary>
		public void DestroyAircraft()
		{
			// Gib our aircraft
			GibAircraft();

			// Spawn crater
			float terrainHeight = TerrainTools.GetTerrainHeightAtPosition(transform.position);

			// Craters appear only within 15 units of the terrain and only when the last fuselage
			// impact was on ground, soft or hard.
			bool isCloseToGround = FlightStats.Altitude - terrainHeight < 15;
			bool craterGround = destroyedBy == DestructionReason.GroundHard || destroyedBy == DestructionReason.GroundSoft;
			if (isCloseToGround && craterGround)
			{
				WorldCraters.Instance.SpawnCraterGroundClamped(transform.position, CraterSize.Large);
			}

			// Air uses the aircraft's rotation, while ground and water effects are spawned
			// upright.
			switch (destroyedBy)
			{
				case DestructionReason.Air:
					Instantiate(AirExplosionPrefab, transform.position, transform.rotation);
					break;

				case DestructionReason.GroundSoft:
				case DestructionReason.GroundHard:
					Instantiate(GroundImpactPrefab, transform.position, Quaternion.identity);
					break;

				case DestructionReason.Water:
					Instantiate(WaterImpactPrefab, transform.position, Quaternion.identity);
					break;

				default:
					break;
			}

			foreach (UniEngine engine in Engines)
			{
				engine.DestroyAllInstances();
			}

			OnAircraftDestroyed?.Invoke(this);

			FinalDestroyAircraft();
		}

		/// <summary>
		/// Locks the detected enemy closest in angle to the given direction. It skips
		/// same-coalition targets and the current lock, so repeated calls move the lock to another
		/// target.
		/// </summary>
		public void LockTargetInDirection(Vector3 direction)
		{
			if (Radar == null)
			{
				return;
			}

			float biggestAngle = float.MaxValue;
			Target bestTarget = null;

			// DetectedTargets comes from the periodic scans in RunSensorsAndSignature, so a target
			// can be up to RadarUpdateDelay old.
			foreach (Target radarTarget in Radar.DetectedTargets)
			{
				if (radarTarget.Coalition == Target.Coalition ||
				    radarTarget == Radar.LockedTarget) continue;

				Vector3 vectorTo = radarTarget.Position - transform.position;
				float angle = Vector3.Angle(direction, vectorTo);

				if (angle < biggestAngle)
				{
					bestTarget = radarTarget;
					biggestAngle = angle;
				}
			}

			// When no candidate remains and something is locked, LockTarget is called with null.
			if (Radar.LockedTarget != bestTarget)
				Radar.LockTarget(bestTarget, true);
		}

		public void UnlockTarget()
		{
			// ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
			if (Radar != null)
				Radar.UnlockTarget();
		}

		public void LockTargetFront()
		{
			LockTargetInDirection(transform.forward);
		}

		/// <summary>
		/// Falls back to the nose direction when there is no game instance or no active camera.
		/// </summary>
		public void LockTargetInPlayerCameraDirection()
		{
			// Only meant for the player aircraft, so the active camera can be used directly.
			if (SingletonMonobehaviour<FlightGame>.Instance != null && SingletonMonobehaviour<FlightGame>.Instance.Cameras.ActiveCamera !=
			    null)
			{
				LockTargetInDirection(SingletonMonobehaviour<FlightGame>.Instance.Cameras.ActiveCamera.transform.forward);
			}
			else
			{
				LockTargetFront();
			}
		}

		/// <summary>
		/// The top speed is converted from knots by Units.KnotsToMetersSecond, and the result is
		/// thrust per metre per second of speed.
		/// </summary>
		private static float GetDragForTopSpeedKnots(float thrust, float topSpeedKt)
		{
			float topSpeedMetersSecond = topSpeedKt * Units.KnotsToMetersSecond;
			return thrust / topSpeedMetersSecond;
		}

		/// <summary>
		/// Hides the listed meshes, shows the gibs, then breaks every remaining visible mesh off as
		/// debris thrown by an explosion force.
		/// </summary>
		private void GibAircraft()
		{
			// No gibbing if aircraft goes down in water
			if (destroyedBy != DestructionReason.Water)
			{
				foreach (GameObject hidden in hideOnDestroy)
				{
					hidden.SetActive(false);
				}

				foreach (GameObject gibbed in gibs)
				{
					gibbed.SetActive(true);
				}

				MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer renderer in renderers)
				{
					// Skips inactive meshes, meshes with a "Shapes/" shader, and meshes on the
					// hitbox, physics and aircraft layers, so collider and hitbox meshes are not
					// thrown as debris.
					if (renderer.gameObject.activeInHierarchy && !renderer.sharedMaterial.shader.name.StartsWith("Shapes/") && renderer.gameObject.layer != LayerIDs.Hitbox.ID && renderer.gameObject.layer != LayerIDs.EasyHitbox.ID && renderer.gameObject.layer != LayerIDs.Physics.ID && renderer.gameObject.layer != LayerIDs.Aircraft.ID)
					{
						Rigidbody physics = Debris.SeparateAndPhysicalize(renderer.gameObject, Rigidbody, Debris.Effect.Random, UnityEngine.Random.Range(0.1f, 0.3f));
						// Acceleration mode makes the 5000 push independent of each piece's mass.
						// It falls off across 25 m with an upward modifier of 1.
						physics.AddExplosionForce(5000f, transform.position, 25f, 1f, ForceMode.Acceleration);
					}
				}
			}
		}

		private void HandleFuselageImpact(Collision collision)
		{
			// Only the first contact is used to decide the surface and the hit point.
			ContactPoint contactPoint = collision.GetContact(0);

			// Materials are tested in this order: ground, then hard, then water. Anything else
			// counts as Air.
			if (materialLibrary.IsGround(contactPoint.otherCollider.sharedMaterial))
			{
				destroyedBy = DestructionReason.GroundSoft;
			}
			else if (materialLibrary.IsHard(contactPoint.otherCollider.sharedMaterial))
			{
				destroyedBy = DestructionReason.GroundHard;
			}
			else if (materialLibrary.IsWater(contactPoint.otherCollider.sharedMaterial))
			{
				destroyedBy = DestructionReason.Water;
			}
			else
			{
				destroyedBy = DestructionReason.Air;
			}

			// handle damage
			float force = collision.impulse.magnitude;
			if (force > 5000)
			{
				// Above an impulse of 5000, damage is impulse × 0.00005 × speed, rounded up. For
				// example, 20000 at speed 50 gives 50.
				int dmg = Mathf.CeilToInt(force * 0.00005f * FlightStats.Speed);
				// The int.MaxValue argument and the "World" label mark this as terrain damage with
				// no attacker.
				DamageSource damageSource = new DamageSource(dmg, int.MaxValue, 0, 0, null, collision.collider, contactPoint.point, false, "World");
				Damage.ApplyDamageFromImpact(damageSource);
				Debug.Log($"{name}: IMPACT DAMAGE FOR {dmg}");
			}

			// handle impact effect
			if (collision.impulse.magnitude > 5000)
			{
				// Impact effects play only for hard or soft ground. Water and air impacts show
				// nothing here.
				if (destroyedBy == DestructionReason.GroundHard)
				{
					Instantiate(HardFuselageImpactPrefab, transform.position, Quaternion.identity).Play();
				}
				else if (destroyedBy == DestructionReason.GroundSoft)
				{
					Instantiate(SoftFuselageImpactPrefab, transform.position, Quaternion.identity).Play();
				}
			}
		}

		private void HandleFuselageScrape(Collision collision)
		{
			ContactPoint contactPoint = collision.GetContact(0);

			// Below speed 5, scraping adds no damage.
			if (FlightStats.Speed >= 5)
			{
				// At speed 40 this adds 10 per second, so each 0.5 s flush applies 5.
				damageCounter += FlightStats.Speed * 0.25f * Time.fixedDeltaTime;
			}

			// The countdown only runs while scraping continues, so damage left over when contact
			// ends stays in the counter until the next scrape.
			applyDamageCountdown -= Time.fixedDeltaTime;
			if (applyDamageCountdown <= 0)
			{
				// apply contact damage
				if (damageCounter > 0)
				{
					int dmg = Mathf.CeilToInt(damageCounter);
					DamageSource damageSource = new DamageSource(dmg, int.MaxValue, 0, 0, Target, collision.collider, contactPoint.point, false, "World");
					Debug.Log($"{name}: DAMAGE OVER TIME FOR {damageCounter}");
					Damage.ApplyDamageFromImpact(damageSource);
					damageCounter = 0;
				}

				applyDamageCountdown = .5f;
			}

			// handle crater visuals
			bool isGroundImpact = destroyedBy == DestructionReason.GroundSoft;
			// Scrape craters need soft ground from the last impact and at least 14 m from the
			// previous scrape crater.
			bool isImpactCrateable = Vector3.Distance(contactPoint.point, lastCraterPosition) > 14;
			if (isImpactCrateable && isGroundImpact)
			{
				WorldCraters.Instance.SpawnCrater(contactPoint.point, CraterSize.Aircraft);
				lastCraterPosition = contactPoint.point;
			}
		}

		/// <summary>
		/// Called every physics step while critical. Every 1 to 2 seconds, one random breakable
		/// part is destroyed and the fuselage takes fire damage.
		/// </summary>
		private void DestroyPartsAtRandom(float deltaTime)
		{
			criticalCooldown -= deltaTime;
			// Set on every call, so the target stays marked as critical while this runs.
			Target.IsCriticalHP = true;

			if (criticalCooldown <= 0)
			{
				criticalCooldown = UnityEngine.Random.Range(1f, 2f);

				bool didWing = false;

				WingDamage thingToDestroy = GetRandomDestructibleWing();
				if (thingToDestroy != null)
				{
					// The part stops mirroring into the fuselage before it is destroyed.
					Damage.RemoveDamageMirror(thingToDestroy.GetComponent<Damageable>());
					thingToDestroy.DestroyWingWithDamage();
					didWing = true;
				}

				Collider hitCollider = didWing ? thingToDestroy.Hitbox : null;
				Vector3 point = didWing ? thingToDestroy.Hitbox.transform.position : transform.position;
				// Fire damage is a tenth of max hit points using integer division. 1000 gives 100,
				// and anything below 10 gives 0. The last attacker is credited.
				DamageSource cookOffDamage =
					new DamageSource(Damage.MaxHitpoints / 10, int.MaxValue, 100, 1, Damage.MostRecentDamage.SourceTarget,
						hitCollider, point, false, "Fire");
				Damage.ApplyDamageFromImpact(cookOffDamage);
			}
		}

		/// <summary>
		/// Iterating backward lets RemoveAt drop destroyed parts without skipping entries. Unity
		/// objects that have been destroyed compare equal to null.
		/// </summary>
		private WingDamage GetRandomDestructibleWing()
		{
			// Clear out null entries
			for (int i = destructibleWings.Count - 1; i >= 0; i--)
			{
				if (destructibleWings[i] == null)
				{
					destructibleWings.RemoveAt(i);
				}
			}

			// Random one
			if (destructibleWings.Count > 0)
			{
				// Range with int arguments excludes the upper bound, so every index from 0 to
				// Count − 1 can be picked.
				return destructibleWings[UnityEngine.Random.Range(0, destructibleWings.Count)];
			}
			else
			{
				return null;
			}
		}

		private void FinalDestroyAircraft()
		{
			Radar.SetActive(false);
			ThreatWarning.SetActive(false);

			DamageEffectsByHP.CleanUpEffects();

			// The radar and threat warning are shut down and damage effects cleaned up before the
			// object is destroyed.
			Destroy(gameObject);
		}

		/// <summary>
		/// Scans and threat refreshes run on their own one-second timers. The signature is
		/// refreshed every frame from the first engine, and radar emission is always reported as
		/// on.
		/// </summary>
		private void RunSensorsAndSignature()
		{
			radarUpdateCooldown -= Time.deltaTime;
			if (radarUpdateCooldown <= 0)
			{
				Radar.ScanForTargets();
				radarUpdateCooldown = RadarUpdateDelay;
			}

			threatWarningUpdateCooldown -= Time.deltaTime;
			if (threatWarningUpdateCooldown <= 0)
			{
				ThreatWarning.Refresh();
				threatWarningUpdateCooldown = ThreatWarningDelay;
			}

			Target.Signature.EngineThrottle = Engines[0].Throttle;
			Target.Signature.IsEngineAfterburning = Engines[0].HasAfterburner && Engines[0].Afterburner > 0.1f;
			Target.Signature.IsEngineRunning = Engines[0].IsAnyInstanceRunning();
			Target.Signature.IsRadarEmitting = true;
		}

		private void UpdateFlightStats(Vector3 offset)
		{
			// Uses the fixed timestep even when called from the origin-shift event.
			FlightStats.UpdateFlightStats(transform, Rigidbody, SingletonMonobehaviour<Falcon.World.Environment>.Instance, Time.fixedDeltaTime);
		}

		#endregion Instance Methods

		/// <summary>
		/// Chosen by HandleFuselageImpact from the surface material. It decides gibbing, craters
		/// and the explosion effect when the aircraft is destroyed.
		/// </summary>
		protected enum DestructionReason
		{
			Air = 0,
			GroundSoft = 1,
			GroundHard = 2,
			Water = 3,
		}
	}
}
