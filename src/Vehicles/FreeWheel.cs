/*
 * Simulates one aircraft wheel on a parent Rigidbody by casting a ray down from above the wheel on
 * each physics step. The measured suspension compression, sideways slide, brake input and ground
 * material become one force applied at the suspension root point. FixedUpdate runs the suspension
 * calculation first because it sets IsGrounded and GroundedMaterial, which the wheel, braking and
 * drag calculations then read in the same step. Update eases the steering angle and drives gear
 * animation or visibility, and LateUpdate places the wheel and strut visuals from the displacement
 * found during physics. Gear retraction is a 0 to 1 value eased toward a target set by RaiseGear
 * or LowerGear, and forces apply only while it stays below 0.99.
 */
using Falcon.Utilities;
using Falcon.World;
using System;
using System.Collections.Generic;
using UnityEngine;
using Falcon.Constants;

namespace Falcon.Vehicles
{
    /// <summary>
    /// A wheel that can be attached to any rigidbody in order to simulate traveling along terrain, with suspension, tire traction, gripping and slipping, etc. Used to simulate wheels on aircraft.
    /// </summary>
    public class FreeWheel : MonoBehaviour
    {
        /// <summary>
        /// Set each frame by LandingGear from the aircraft; together with physicsActive it gates
        /// every force calculation through ShouldPhysicsUpdate.
        /// </summary>
        public bool isFrozen = false;


        #region Encapsulated fields
        

        public bool IsGrounded { get; private set; } = false;
        public PhysicMaterial GroundedMaterial { get; private set; } = null;

        public bool IsWheelSlipping { get; private set; } = false;

        public Vector3 Up { get; private set; } = Vector3.up;

        public Vector3 Right { get; private set; } = Vector3.right;

        public Vector3 Forward { get; private set; } = Vector3.forward;

        public Vector3 WheelPosition { get; private set; } = Vector3.zero;

        /// <summary>
        /// Suspension compression in world units along Up, measured from the fully extended wheel
        /// point; zero when nothing is hit. CalculateSuspensionForces traces a worked example.
        /// </summary>
        public float WheelDisplacement { get; private set; } = 0f;
        public float WheelRotation { get; private set; } = 0f;

        public Vector3 WheelVelocity { get; private set; } = Vector3.zero;

        /// <summary>
        /// Derived from forward ground speed while grounded and eased toward zero in the air;
        /// RotateWheel shows how it is scaled.
        /// </summary>
        public float RPM { get; private set; } = 0f;

        public float RetractedState => retractPercent;

        /// <summary>
        /// Gear counts as extended, and forces apply, until retraction passes 0.99; the visuals
        /// follow the wheel only while retraction is below 0.01.
        /// </summary>
        public bool IsGearExtended => retractPercent < 0.99f;
        public bool IsGearFullyExtended => retractPercent < 0.01f;
        #endregion
        #region Serialized fields


        [HeaderAttribute("Animation")]
        [Tooltip("Animator used to trigger the \"GearUp\" animation.")]
        public Animator AircraftAnimator;
        /// <summary>
        /// Name of the animator float parameter that receives retractPercent, where 0 is lowered
        /// and 1 is raised.
        /// </summary>
        public string GearUpAnimationName = "GearUp";
        [Tooltip("When true, uses the above animator for gear animation. Otherwise gear will just show/hide after they finish raising/lowering.")]
        public bool useAnimation = false;
        [Tooltip("How long it takes to extend/retract the gear.")]
        [Min(0.1f)]
        public float retractTime = 3f;

        [HeaderAttribute("Visualization")]
        [Tooltip("Transform of the visual that is moved and rotated to represent the wheel")]
        [SerializeField]
        Transform wheelDummy;
        [SerializeField]
        Transform gearDummy;
        [Tooltip("Maximum height that the gear can be visually displaced upwards.")]
        public float maxGearHeight = 0.25f;

        [HeaderAttribute("Geometry")]
        [Tooltip("Radius of the wheel")]
        public float radius = 0.35f;
        [Tooltip("Upwards distance to the \"root\" of the suspension. All wheel forces forces are actually applied at this point. The closer to the center of mass, the more stable the vehicle will be when pushed by wheel forces.")]
        public float suspensionRootOffset = 0.5f;
        [Tooltip("Vertical motion the wheel is expected to be able to travel")]
        public float suspensionTravel = 0.5f;
        public bool physicsActive = true;

        [HeaderAttribute("Wheels")]
        [Tooltip("Max amount of sideways force (kN) that can be applied.")]
        public float maxSidewaysForce = 30f;
        [Tooltip("Force that the wheel applies laterally to resist sideways motion")]
        public float tractionForce = 35f;
        [Tooltip("Max force that the wheel generates when braking")]
        public float brakingForce = 50f;

        [HeaderAttribute("Off-road")]
        [Tooltip("Higher values incur a higher drag penalty when moving off road.")]
        public float offRoadDrag = 600f;
        [Tooltip("Higher values make for a smoother ride when traveling off road.")]
        [Range(1f, 10f)]
        public float offRoadBonus = 1f;
        [Tooltip("Lower values make for a slippier off-road experience.")]
        [Range(0f, 1f)]
        public float offRoadGripMultiplier = 0.1f;
        [Tooltip("Effectiveness of brakes when off-road")]
        [Range(0f, 1f)]
        public float offRoadBrakeMultiplier = 0.1f;

        [HeaderAttribute("Steering")]
        [SerializeField]
        [Tooltip("Curve to define how much steering is allowed at a given speed. Used to get the ")]
        List<Vector2> steeringCurveKeyframes = new List<Vector2>();
        public float steerSpeed = 30f;
        public float maxSteerAngle = 30f;

        [HeaderAttribute("Suspension")]
        public float springForce = 1600;
        public float dampingForce = 60;

        [HeaderAttribute("Brakes")]
        [Tooltip("When true, the brakes are always on, regardless of brake input.")]
        public bool parkingBrakeEnabled = false;
        [Range(0f, 1f)]
        public float brakeInput = 0f;
        [Range(-1f, 1f)]
        public float steerInput = 0f;
        #endregion
        #region Private fields

        MaterialLibrary materialLibrary;

        List<GameObject> collateralWhenDestroyed = new List<GameObject>();

        Rigidbody rigid;

        /// <summary>
        /// Fixed buffer for RaycastNonAlloc, shared by the physics-step raycast and the
        /// origin-shift raycast; hits beyond eight are dropped.
        /// </summary>
        RaycastHit[] hits = new RaycastHit[8];
        /// <summary>
        /// Replaced in Awake with the building and terrain layers, so the suspension ray ignores
        /// all other layers.
        /// </summary>
        LayerMask hitMask = ~0;

        InterpolatedCurve steeringCurve;

        /// <summary>
        /// This transform's position on the previous physics step, used to derive WheelVelocity by
        /// finite difference; shifted with the world in MoveWheelsAfterOriginShift.
        /// </summary>
        Vector3 lastPosition = Vector3.zero;
        Vector3 localVelocity = Vector3.zero;

        Quaternion startWheelRotation = Quaternion.identity;

        float gearStartDisplacement;

        const float AnimationUpdateRate = 0.05f;
        /// <summary>
        /// Counts down in Update so the animator parameter is written at most once every
        /// AnimationUpdateRate seconds.
        /// </summary>
        float animationCooldown = 0f;

        float turnAngle = 0f;
        float lastDisplace = 0f;
        /// <summary>
        /// Rate of change of WheelDisplacement since the previous step, positive while the
        /// suspension extends; it feeds the damping term.
        /// </summary>
        float displaceSpeed = 0f;

        /// <summary>
        /// 0 means fully lowered and 1 fully raised; eased toward targetRetractPercent in
        /// FixedUpdate.
        /// </summary>
        float retractPercent = 0f;
        float targetRetractPercent = 0f;

        bool hasWheelDummy = false;
        bool hasGearDummy = false;
        #endregion


        #region Calculated properties
        Vector3 HighestContactPoint => transform.position - Up * radius;
        Vector3 LowestContactPoint => transform.position - Up * (suspensionTravel - radius);
        Vector3 LowestWheelPoint => transform.position - Up * suspensionTravel;
        Vector3 RootOffsetPoint => transform.position + Up * suspensionRootOffset;
        Vector3 RaycastOriginPoint => transform.position + Up * RaycastStartAboveOriginDistance;

        /// <summary>
        /// The ray starts at whichever is higher, the top of wheel travel or the suspension root.
        /// With the defaults (travel 0.5, radius 0.35, root 0.5) it starts 0.85 above the
        /// transform.
        /// </summary>
        float RaycastStartAboveOriginDistance => Mathf.Max(suspensionTravel + radius, suspensionRootOffset);
        /// <summary>
        /// Ray length from its start down to the lowest point the tire can touch; the defaults give
        /// 0.85 + 0.5 + 0.35 = 1.7.
        /// </summary>
        float RaycastToLowestContactPointDistance => RaycastStartAboveOriginDistance + suspensionTravel + radius;

        bool ShouldPhysicsUpdate => !isFrozen && physicsActive;
        #endregion
        #region Events
        /// <summary>
        /// Raised by FixedUpdate once when retraction starts moving; which one fires depends on
        /// whether the target is below 0.5.
        /// </summary>
        public Action OnRetracting;
        public Action OnExtending;
        public Action<FreeWheel> OnWheelDestroyed;
        bool wasMoving = false;
        public bool IsMoving { get; private set; }
        #endregion
        #region Initialization

        /// <summary>
        /// The material library loads first because the initial GroundedMaterial and every later
        /// material comparison depend on it. The dummies are registered here so their starting
        /// rotation and height are captured before any motion.
        /// </summary>
        private void Awake()
        {
            materialLibrary = Resources.Load<MaterialLibrary>("GameMaterials");

            rigid = GetComponentInParent<Rigidbody>();
            SetSteeringCurve(steeringCurveKeyframes);

            SetWheelDummy(wheelDummy);
            SetGearDummy(gearDummy);

            GroundedMaterial = materialLibrary.road;

            hitMask = Constants.LayerIDs.Building.Mask | Constants.LayerIDs.Terrain.Mask;

            // Paired with the unsubscribe in OnDestroy; the handler shifts lastPosition so an
            // origin shift does not appear as a jump in wheel velocity.
            World.FloatingOrigin.OnOriginShiftFinished += MoveWheelsAfterOriginShift;
        }
        #endregion
        #region Physics
        private void Update()
        {
            // Speed is converted to knots to match the curve keys, and the multiplier also scales
            // the steering rate. For example, steerInput 0.5 with a 30° limit and multiplier 1
            // gives a 15° target, reached at 30°/s.
            float steerMultiplier = steeringCurve.Sample(rigid.velocity.magnitude * Units.MetersPerSecondToKnots);
            turnAngle = Mathf.MoveTowards(turnAngle, Mathf.Clamp(steerInput, -1f, 1f) * maxSteerAngle * steerMultiplier, steerSpeed * steerMultiplier * Time.deltaTime);

            if (useAnimation)
            {
                animationCooldown -= Time.deltaTime;
                // Throttled write: the parameter is pushed once the cooldown runs out, then the
                // cooldown restarts at 0.05 s.
                if (animationCooldown <= 0f)
                {
                    AircraftAnimator.SetFloat(GearUpAnimationName, retractPercent);
                    animationCooldown = AnimationUpdateRate;
                }

            }
            else
            {
                // Without an animator the wheel and gear objects are shown while extended and
                // hidden once retraction reaches 0.99.
                SetWheelVisibility(IsGearExtended);
            }
        }

        private void FixedUpdate()
        {
            // Axes are cached once per step and used by every force and geometry property below.
            Up = transform.up;
            Right = transform.right;
            Forward = transform.forward;

            retractPercent = Mathf.MoveTowards(retractPercent, targetRetractPercent, (1f / retractTime) * Time.fixedDeltaTime);
            IsMoving = Mathf.Abs(retractPercent - targetRetractPercent) > Mathf.Epsilon;

            // Fires only on the step where motion starts, not on every moving step; a target below
            // 0.5 means the gear is heading down.
            if (IsMoving != wasMoving && IsMoving == true)
            {
                if (targetRetractPercent < 0.5f)
                {
                    OnExtending?.Invoke();
                }
                else
                {
                    OnRetracting?.Invoke();
                }
            }

            wasMoving = IsMoving;


            if (IsGearExtended)
            {
                // Steering yaws this transform itself. Forward and Right were cached above, before
                // this rotation, so this step's turn reaches the force calculations on the next
                // step.
                transform.localEulerAngles = new Vector3(0f, turnAngle, 0f);
                // Runs before the velocity update, so it uses the previous step's localVelocity
                // and IsGrounded.
                RotateWheel();
                // The velocity comes from the position change, not from the rigidbody.
                WheelVelocity = (transform.position - lastPosition) / Time.fixedDeltaTime;
                localVelocity = transform.InverseTransformDirection(WheelVelocity);

                // Suspension must run first: it sets IsGrounded and GroundedMaterial, which the
                // wheel, braking and drag forces read.
                Vector3 totalForce = CalculateSuspensionForces();
                totalForce += CalculateWheelForces();
                totalForce += CalculateBrakingForce();
                totalForce += CalculateDragForces();

                // All forces act at the suspension root rather than at the contact point, which
                // sets the torque they put on the body.
                rigid.AddForceAtPosition(totalForce, RootOffsetPoint);
            }
            // Updated even when the gear is retracted, so the first velocity after extending is
            // measured over one step rather than a long gap.
            lastPosition = transform.position;

        }

        private void LateUpdate()
        {
            // While airborne the visual wheel hangs at full extension; when grounded it is raised
            // by the measured compression.
            WheelPosition = IsGrounded ? LowestWheelPoint + Up * WheelDisplacement : LowestWheelPoint;

            // Visuals are placed only when the gear is fully down, so during retraction they keep
            // their last pose.
            if (IsGearFullyExtended)
            {
                if (hasWheelDummy && wheelDummy != null)
                {
                    wheelDummy.position = WheelPosition;

                    // Composes the captured rest rotation, then the steering yaw, then the rolling
                    // angle about the axle.
                    wheelDummy.localRotation = startWheelRotation * Quaternion.AngleAxis(turnAngle, Vector3.up) * Quaternion.AngleAxis(-WheelRotation, Vector3.right);
                }
                if (hasGearDummy && gearDummy != null)
                {
                    Vector3 position = gearDummy.localPosition;
                    // The strut follows suspension compression, capped at maxGearHeight above its
                    // original local height.
                    position.y = gearStartDisplacement + Mathf.Min(WheelDisplacement, maxGearHeight);
                    gearDummy.localPosition = position;
                }
            }

        }
        #endregion
        #region API

        private void OnDestroy()
        {
            World.FloatingOrigin.OnOriginShiftFinished -= MoveWheelsAfterOriginShift;
        }

        /// <summary>
        /// Copies configuration from the aircraft data and rebuilds the steering curve.
        /// lastPosition is reset first so the next velocity sample starts from the current
        /// position. Expects a WheelAudio component on the same object.
        /// </summary>
        public void InitializeWheelWithData(Falcon.UniversalAircraft.UniLandingGearProperties gearData, Falcon.UniversalAircraft.UniWheelProperties wheelData)
        {
            lastPosition = transform.position;
            useAnimation = wheelData.UseAnimation;
            GearUpAnimationName = gearData.GearUpAnimationName;
            retractTime = gearData.RetractTime;

            maxGearHeight = wheelData.MaxGearTravel;
            suspensionRootOffset = wheelData.SuspensionRootOffset;
            suspensionTravel = wheelData.SuspensionTravel;
            radius = wheelData.Radius;

            maxSidewaysForce = wheelData.MaxSidewaysForce;
            tractionForce = wheelData.TractionForce;
            brakingForce = wheelData.BrakingForce;

            offRoadDrag = gearData.OffRoadDrag;
            offRoadBonus = gearData.OffRoadBonus;
            offRoadGripMultiplier = gearData.OffRoadGripMultiplier;
            offRoadBrakeMultiplier = gearData.OffRoadBrakeMultiplier;

            springForce = wheelData.SpringForce;
            dampingForce = wheelData.DampingForce;

            steerSpeed = wheelData.SteerSpeed;
            maxSteerAngle = wheelData.SteerMaxAngle;
            List<Vector2> steeringPoints = new List<Vector2>();
            foreach (var point in wheelData.SteeringCurve)
            {
                // Each data point maps its knots to x and its steering power to y, matching how
                // Update samples the curve.
                steeringPoints.Add(new Vector2(point.Knots, point.SteeringPower));
            }
            SetSteeringCurve(steeringPoints);

            var wheelAudio = GetComponent<Falcon.Audio.WheelAudio>();
            wheelAudio.InitializeExtend(gearData.ExtendAudioEvent);
            wheelAudio.InitializeRetract(gearData.RetractAudioEvent);
        }

        public void SetSteeringCurve(List<Vector2> points)
        {
            steeringCurveKeyframes = points;
            // Rebuilt on every call; Awake passes the serialized keyframes and
            // InitializeWheelWithData passes points from the aircraft data.
            steeringCurve = new InterpolatedCurve(steeringCurveKeyframes);
        }

        public void SetWheelDummy(Transform dummy)
        {
            if (dummy == null) return;
            wheelDummy = dummy;
            // Snaps the visual to full extension and records its rotation as the base that
            // LateUpdate composes steering and rolling onto.
            wheelDummy.position = LowestWheelPoint;
            startWheelRotation = wheelDummy.localRotation;
            hasWheelDummy = true;
        }

        public void SetGearDummy(Transform dummy)
        {
            if (dummy == null) return;
            gearDummy = dummy;
            // Stored so LateUpdate sets the strut height from its original value instead of adding
            // to the current one each frame.
            gearStartDisplacement = gearDummy.localPosition.y;
            hasGearDummy = true;
        }

        public void AddCollateral(GameObject collateral)
        {
            collateralWhenDestroyed.Add(collateral);
        }

        /// <summary>
        /// Detaches each collateral object and both visuals as physics debris, then disables this
        /// component so no further forces or visual updates run. The event fires last, so listeners
        /// such as LandingGear receive a wheel that is already disabled.
        /// </summary>
        public void DestroyWheel()
        {
            foreach (var collateral in collateralWhenDestroyed)
            {
                // Entries already destroyed elsewhere are skipped.
                if (collateral == null) continue;
                Falcon.Utilities.Debris.SeparateAndPhysicalize(collateral, rigid, Falcon.Utilities.Debris.Effect.None, 0.1f);
            }
            if (wheelDummy != null)
            {
                Utilities.Debris.SeparateAndPhysicalize(wheelDummy.gameObject, rigid, Falcon.Utilities.Debris.Effect.None, 0.1f);
            }
            if (gearDummy != null)
            {
                Utilities.Debris.SeparateAndPhysicalize(gearDummy.gameObject, rigid, Falcon.Utilities.Debris.Effect.None, 0.1f);
            }
            enabled = false;

            OnWheelDestroyed?.Invoke(this);
        }

        /// <summary>
        /// A non-instant call only sets the target; FixedUpdate then eases retractPercent there
        /// over retractTime seconds.
        /// </summary>
        public void RaiseGear(bool instant)
        {
            targetRetractPercent = 1f;
            if (instant)
            {
                retractPercent = targetRetractPercent;
                // An instant change sets the animator, when there is one, straight away instead of
                // waiting for the throttled Update.
                if (AircraftAnimator != null)
                    AircraftAnimator.SetFloat(GearUpAnimationName, retractPercent);
            }
        }

        public void LowerGear(bool instant)
        {
            targetRetractPercent = 0f;
            if (instant)
            {
                retractPercent = targetRetractPercent;
                if (AircraftAnimator != null)
                    AircraftAnimator.SetFloat(GearUpAnimationName, retractPercent);
            }
        }

        /// <summary>
        /// activeSelf is checked first so SetActive runs only on a real change, since Update calls
        /// this every frame.
        /// </summary>
        private void SetWheelVisibility(bool visible)
        {
            if (hasWheelDummy && wheelDummy != null)
            {
                var go = wheelDummy.gameObject;
                if (go.activeSelf != visible)
                {
                    go.SetActive(visible);
                }
            }
            if (hasGearDummy && gearDummy != null)
            {
                var go = gearDummy.gameObject;
                if (go.activeSelf != visible)
                {
                    go.SetActive(visible);
                }
            }
        }
        #endregion
        #region Calculation

        /// <summary>
        /// Force along the wheel's forward axis, opposing forward or backward travel, scaled by
        /// brake input or set to full by the parking brake.
        /// </summary>
        Vector3 CalculateBrakingForce()
        {
            if (IsGrounded == false) return Vector3.zero;
            if (ShouldPhysicsUpdate == false) return Vector3.zero;

            float slowingSmoothing = 1f;

            // Below 1 unit/s the force fades linearly with speed, so it shrinks toward nothing as
            // the wheel stops instead of reversing at full strength when the speed sign flips; at
            // 0.4 it is 40% strength.
            if (Mathf.Abs(localVelocity.z) < 1f)
            {
                slowingSmoothing = Mathf.InverseLerp(0f, 1f, Mathf.Abs(localVelocity.z));
            }

            // The clamp removes negative input; full input with the default brakingForce gives 50
            // × 1000 = 50000 along -Forward.
            float inputMultiplier = parkingBrakeEnabled ? 1f : Mathf.Clamp(brakeInput, 0f, float.MaxValue);

            float direction = Mathf.Sign(localVelocity.z);
            Vector3 result = -Forward * brakingForce * NtoKN * inputMultiplier * direction * slowingSmoothing;

            // Grass scales braking by offRoadBrakeMultiplier and sand by half of that; other
            // materials keep full braking.
            if (GroundedMaterial == materialLibrary.grass)
            {
                result *= offRoadBrakeMultiplier;
            }
            else if (GroundedMaterial == materialLibrary.sand)
            {
                result *= offRoadBrakeMultiplier * 0.5f;
            }

            Debug.DrawRay(transform.position, (result / NtoKN) * 0.1f, Color.red);
            return result;
        }

        void RotateWheel()
        {
            if (IsGrounded)
            {
                // Rolling speed comes from ground speed: 7 forward at radius 0.35 is 20 rad/s,
                // about 1146 degrees per second, stored as 1146 / 360 ≈ 3.18.
                float rotationAngle = localVelocity.z / radius * Mathf.Rad2Deg;
                RPM = rotationAngle / Rpm2DegS;
            }
            else
            {
                // Airborne wheels spin down linearly by 20 per second.
                RPM = Mathf.MoveTowards(RPM, 0f, 20f * Time.deltaTime);
            }

            // Converted back to degrees per second and integrated into the angle; the loop wraps
            // the angle once it exceeds 1080.
            WheelRotation -= RPM * Rpm2DegS * Time.deltaTime;
            while (WheelRotation > 1080f)
                WheelRotation -= 1080f;
        }

        /// <summary>
        /// Ramps lateral grip in after touchdown. Lerping with factor fixedDeltaTime at 0.02 s
        /// closes 2% of the remaining gap per step, so grip builds over many steps rather than at
        /// once.
        /// </summary>
        float landingSmoothing = 1f;

        Vector3 CalculateWheelForces()
        {
            if (ShouldPhysicsUpdate == false) return Vector3.zero;

            Vector3 sidewaysForce = Vector3.zero;

            landingSmoothing = Mathf.Lerp(landingSmoothing, IsGrounded ? 1f : 0f, Time.fixedDeltaTime);

            if (IsGrounded)
            {
                // Lateral force opposes sideways sliding in proportion to its speed: 2 sideways
                // with tractionForce 35 asks for -70000.
                float wantedTraction = -localVelocity.x * tractionForce * NtoKN;

                float maxSidewaysForceNewtons = maxSidewaysForce * NtoKN;

                // Grass scales the grip limit by offRoadGripMultiplier, so the default 0.1 leaves
                // 3000; sand scales it by offRoadBrakeMultiplier times four.
                if (GroundedMaterial == materialLibrary.grass)
                {
                    maxSidewaysForceNewtons *= offRoadGripMultiplier;
                }
                else if (GroundedMaterial == materialLibrary.sand)
                {
                    maxSidewaysForceNewtons *= offRoadBrakeMultiplier * 4f;
                }

                // Slipping means the wanted force exceeds the grip limit; in the example above,
                // 70000 exceeds the default 30000.
                IsWheelSlipping = Mathf.Abs(wantedTraction) > maxSidewaysForceNewtons;

                // Past the slip threshold the lateral force is held at the grip limit.
                wantedTraction = Mathf.Clamp(wantedTraction, -maxSidewaysForceNewtons, maxSidewaysForceNewtons);

                // Scaled by landingSmoothing so a freshly grounded wheel grips gradually.
                sidewaysForce = Right * wantedTraction * landingSmoothing;
            }
            else
            {
                IsWheelSlipping = false;
            }

            Debug.DrawRay(transform.position, (sidewaysForce / NtoKN) * 0.1f, Color.red);

            return sidewaysForce;
        }

        /// <summary>
        /// Off-road drag proportional to wheel velocity, with sand at a quarter of the grass value;
        /// other materials add none.
        /// </summary>
        Vector3 CalculateDragForces()
        {
            if (ShouldPhysicsUpdate == false) return Vector3.zero;
            if (IsGrounded == false) return Vector3.zero;

            Vector3 result = Vector3.zero;

            if (GroundedMaterial == materialLibrary.grass)
            {
                result = -WheelVelocity * offRoadDrag;
            }
            else if (GroundedMaterial == materialLibrary.sand)
            {
                result = -WheelVelocity * (offRoadDrag / 4f);
            }

            return result;
        }

        (float frequency, float height) GetSuspensionBumpValues(PhysicMaterial material)
        {
            // Default bumps for any other material. A higher offRoadBonus lowers the frequency,
            // giving longer, gentler undulations; OnValidate keeps this divisor at 1 or more.
            float calculatedFrequency = kBumpFrequency / offRoadBonus;
            float calculatedHeight = kBumpHeight;

            // Reads GroundedMaterial from the previous step, because this step's material is only
            // known after the raycast these values shape.
            if (materialLibrary.IsHard(GroundedMaterial))
            {
                calculatedHeight = 0.032f;
                calculatedFrequency = 0.040000003f;
            }
            else if (materialLibrary.IsPackedGround(GroundedMaterial))
            {
                calculatedFrequency = 0.1f;
                calculatedHeight = 0.08f;
            }

            return (calculatedFrequency, calculatedHeight);
        }

        /// <summary>
        /// Casts a ray down from above the wheel, picks one hit, and turns compression into a
        /// spring force along the hit normal plus a damping force. It also sets WheelDisplacement,
        /// WheelPosition, IsGrounded and GroundedMaterial for the rest of the step.
        /// </summary>
        Vector3 CalculateSuspensionForces()
        {
            if (ShouldPhysicsUpdate == false) return Vector3.zero;

            Vector3 totalSpringForce = Vector3.zero;

            var (calculatedFrequency, calculatedHeight) = GetSuspensionBumpValues(GroundedMaterial);

            // A Perlin noise sample over world x and z, scaled by calculatedHeight, offsets both
            // the ray length and the hit point height to simulate uneven ground.
            float addedDistance = Utilities.Perlin.Noise(transform.position.x * calculatedFrequency, transform.position.z * calculatedFrequency) * calculatedHeight;

            int numOfHits = Physics.RaycastNonAlloc(new Ray(RaycastOriginPoint, -Up * (RaycastToLowestContactPointDistance + addedDistance)), hits, RaycastToLowestContactPointDistance + addedDistance, hitMask);

            // Reset first so a step that hits nothing reports zero compression and full extension.
            WheelDisplacement = 0f;
            WheelPosition = LowestWheelPoint;

            RaycastHit firstHit = new RaycastHit();

            bool hitSomething = GetRelevantRaycastHit(hits, numOfHits, out firstHit);

            Vector3 normalForceDirection = Up;
            if (hitSomething)
            {
                Vector3 estimatedHitPoint = firstHit.point;
                estimatedHitPoint.y += addedDistance;
                float hitDistance = Vector3.Distance(estimatedHitPoint, RaycastOriginPoint);
                // Compression is ray length minus hit distance: with length 1.7 and a hit at 1.5
                // it is 0.2, and springForce 1600 gives 1600 × 1000 × 0.2 = 320000 along the
                // normal.
                WheelDisplacement = RaycastToLowestContactPointDistance - hitDistance;

                normalForceDirection = firstHit.normal;
                if (ShouldPhysicsUpdate)
                {
                    totalSpringForce += normalForceDirection * springForce * NtoKN * WheelDisplacement;
                }

                WheelPosition = LowestWheelPoint + Up * WheelDisplacement;
            }

            IsGrounded = hitSomething;
            if (IsGrounded)
            {
                GroundedMaterial = firstHit.collider.sharedMaterial;
            }

            if (ShouldPhysicsUpdate)
            {
                // Damping uses the speed from the previous step, since displaceSpeed is recomputed
                // only below; on steps with no hit it acts along Up.
                totalSpringForce -= normalForceDirection * displaceSpeed * dampingForce * NtoKN;
            }

            // Inside FixedUpdate, Time.deltaTime equals the fixed step, so this is the change in
            // compression per second.
            displaceSpeed = (lastDisplace - WheelDisplacement) / Time.deltaTime;
            lastDisplace = WheelDisplacement;

            return totalSpringForce;
        }

        /// <summary>
        /// With one hit it is taken directly. With several, a candidate replaces the current pick
        /// whenever materialLibrary.Compare returns a positive value, starting from the first
        /// entry. Returns false and a default hit when nothing was hit.
        /// </summary>
        bool GetRelevantRaycastHit(RaycastHit[] hits, int numOfHits, out RaycastHit hit)
        {
            bool hitSomething = false;
            if (numOfHits == 1)
            {
                hit = hits[0];
                hitSomething = true;
            }
            else if (numOfHits > 1)
            {
                RaycastHit firstHit = hits[0];
                for (int i = 0; i < numOfHits; i++)
                {
                    if (materialLibrary.Compare(firstHit, hits[i]) > 0)
                    {
                        firstHit = hits[i];
                    }
                }
                hit = firstHit;
                hitSomething = true;
            }
            else
            {
                hit = default;
            }
            return hitSomething;
        }

        /// <summary>
        /// Runs after the world origin moves. Shifting lastPosition by the same offset keeps the
        /// next velocity sample from seeing the jump, and writing the recomputed displacement into
        /// lastDisplace keeps displaceSpeed from spiking.
        /// </summary>
        private void MoveWheelsAfterOriginShift(Vector3 originShift)
        {
            lastPosition += originShift;

            // Only hard ground is told apart here; every other material, including packed ground,
            // uses the default values.
            float calculatedFrequency = materialLibrary.IsHard(GroundedMaterial) ? 0.040000003f : kBumpFrequency / offRoadBonus;
            float calculatedHeight = materialLibrary.IsHard(GroundedMaterial) ? 0.032f : kBumpHeight;

            float addedDistance = Utilities.Perlin.Noise(transform.position.x * calculatedFrequency, transform.position.z * calculatedFrequency) * calculatedHeight;

            int numOfHits = Physics.RaycastNonAlloc(new Ray(RaycastOriginPoint, -Up * (RaycastToLowestContactPointDistance + addedDistance)), hits, RaycastToLowestContactPointDistance + addedDistance, hitMask);

            RaycastHit firstHit = new RaycastHit();

            bool hitSomething = GetRelevantRaycastHit(hits, numOfHits, out firstHit);
            if (hitSomething)
            {
                Vector3 estimatedHitPoint = firstHit.point;
                estimatedHitPoint.y += addedDistance;
                float hitDistance = Vector3.Distance(estimatedHitPoint, RaycastOriginPoint);
                WheelDisplacement = RaycastToLowestContactPointDistance - hitDistance;
            }

            lastDisplace = WheelDisplacement;
        }
        #endregion
        #region Debug
        /// <summary>
        /// Editor clamps: radius is a divisor in RotateWheel and offRoadBonus is the divisor for
        /// bump frequency.
        /// </summary>
        void OnValidate()
        {
            if (radius < 0.01f)
            {
                radius = 0.01f;
            }
            if (offRoadBonus < 1f)
            {
                offRoadBonus = 1f;
            }
        }
        #endregion

        /// <summary>
        /// Multiplier applied to the force settings, so values such as brakingForce and springForce
        /// are scaled by 1000 before they reach the rigidbody.
        /// </summary>
        const float NtoKN = 1000f;
        const float Deg2Rpm = 1f / 360f;
        const float Rpm2DegS = 360f;

        /// <summary>
        /// Default bump pattern for materials that are neither hard nor packed ground.
        /// </summary>
        const float kBumpFrequency = 0.2f;
        const float kBumpHeight = 0.16f;
    }
}
