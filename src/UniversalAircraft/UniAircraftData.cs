using Falcon.Targeting;
using Falcon.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using Falcon.Constants;

namespace Falcon.UniversalAircraft
{ 
    // Represents the configuration file for a new aircraft
    // Required for every aircraft
    public class UniAircraftData
    {
        // Name of the aircraft used by the game directly, i.e "Su-75"
        public string Name = "";

        // Name to be shown on the tooltip, if it does not match this aircraft will be renamed in some UI elements
        public string DisplayName = "";

        // RGB color for the 3D dots when represented as a contact
        public int[] DotColors = { 255, 255, 255 };

        // Path to the fbx .prefab of the aircraft, relative to the root of the path directory
        public string ModelPath = "";

        // Path to the .controller file for the aircraft relative to the root of the path directory
        public string AnimatorPath = "";

        // Spawn offset on the z axis when aircraft spawn on a base/parking spot with an object positioned at the center of the body. Use the contrails to help align with the object.
        public float SpawnOffset = -2f;

        /// <summary>
        /// Read in degrees by the spawning code alongside SpawnOffset when placing on a base spot.
        /// </summary>
        public float SpawnRotation;

        public TargetType TargetType;

        // Event path on FMOD cockpit audio that should play on flyby
        // Flyby exists with the naming convention "flyby_<speed>", where speed has specific values. See WorldAudioPlayOnce() in UniAircraft.cs for possibilities.
        // If FlybyEventName exists, the game will select the closest speed available in the aircraft's \events\ directory, playing the event as a fallback
        public string FlybyEventName = "";

        // Additional parameters around the cockpit and pilot's location
        public UniCockpitProperties Cockpit = new UniCockpitProperties();
        
        
        // Pilot's tactics (ergo, taunts, evasion level, etc)
        public PilotTactics DefaultTactics = new PilotTactics();

        // Collider paths for physics collisions
        public List<string> Colliders = new List<string>();
        
        // List of LODGroups to set according to the name convention "***_LOD0", "***_LOD01", etc
        public List<LODGroupProperties> LODGroups = new List<LODGroupProperties>();
        
        // Game object paths for wing trail objects (e.g wingtip vortices, vapor cones)
        public List<string> WingTrails = new List<string>();
        
        // Swing wing parameters
        public SwingWingProperties SwingWings = new SwingWingProperties();
        
        // Default local transform path for targeting signature & RCS center
        // Used if TargetCenter does not exist as a child - useful for loading older .uniac mod configs
        public string TargetCenter = "FlybyFocus";

        // LTSM signature parameters
        public SignatureData Signature = new SignatureData();

        // LTSM Radar detection parameters
        public RadarData Radar = new RadarData();

        // LTSM Countermeasures launcher parameters
        public CountermeasureLauncherData Countermeasures = new CountermeasureLauncherData();

        // Minimum distance for time-based trigger
        // Displayed as a fraction of the aircraft's wingspan
        public float MinCamDistance = 15f;

        // Allows changing the local transform path for the cockpit's aim location (gun location usually)
        // Used if AimLocation does not exist as a child - useful for loading older .uniac mod configs
        public string FlybyFocus = "";

        // Local transform for the aircraft's pilot seats, used to align the pilot
        // Use multiple for multi-crew aircraft
        public List<string> PilotSeats = new List<string>();

        public List<string> CanopyMeshes = new List<string>();
        // Aircraft physics definition
        public UniPhysicsProperties Physics = new UniPhysicsProperties();

        // Speed the aircraft's flaps move, but not the flaps themselves - should be approximately correct to mesh scale
        public float FlapSpeed = 30f;

        // Flap states, in order from retracted -> extended
        public List<FlapState> FlapStates = new List<FlapState>();

        // Engine instance/FX definitions
        public List<UniAircraftEngineProperties> Engines = new List<UniAircraftEngineProperties>();

        // Landing gear root path and wheel positions
        public UniLandingGearProperties LandingGear = new UniLandingGearProperties();

        // Animated part definitions (elevators, elevons, thrust deflectors, wings, etc.)
        public List<AnimatedPartProperties> AnimatedParts = new List<AnimatedPartProperties>();

        // Fuselage hitpoints -- when this value reaches 0 or below, the aircraft is sent into "fatal" state if not at the CriticalHP
        public int FuselageHP = 300;

        // When the aircraft is destroyed, fuselage hitpoints set to this value
        public int CriticalHP = 150;

        // Meshes that become hidden after the aircraft becomes destroyed
        // Further used for effects spawning + forcing shader dissolve effect from the front of the aircraft to both sides
        public List<string> HideMeshesOnDestroy = new List<string>();

        // Gib meshes that are spawned when critical HP is reached, left side then right side
        public List<string> GibMeshes = new List<string>();

        // Damage effects that begin playing when HP thresholds are reached
        public List<DamageEffectProperties> DamageEffects = new List<DamageEffectProperties>();

        // Effect paths for damaged aircraft smoke & explosions in various environments
        public string FireFX = "Effects/Damage/ShortFireTrail";
        public string AirExplosionFX = "Effects/Explosion/ExplosionGroundMedium";
        public string GroundExplosionFX = "Effects/Explosion/ExplosionGroundMedium";
        public string WaterExplosionFX = "Effects/Explosion/ExplosionGroundMedium";

        // Damageable part definitions
        public List<UniDamageablePartProperties> DamageableParts = new List<UniDamageablePartProperties>();

        // Gun configuration
        public AircraftGunProperties Gun = new AircraftGunProperties();

        // Weapon stations and fire order definitions
        public List<StationProperties> Stations = new List<StationProperties>();

        // UI methods to retrieve data

        // Speed of the aircraft in the corner configuration (max turn rate at its G limit)
        float CornerAirSpeedKt = -1;
        /// <summary>
        /// The result is computed once and cached. The -1 initial value marks it as not yet
        /// computed, so later changes to Physics are ignored. GLimits must have at least one entry,
        /// since its last entry sets the upper bound of the search.
        /// </summary>
        public float GetCornerAirspeedKt()
        {
            if (CornerAirSpeedKt < 0)
            {
                float maxTurn = 0;
                float foundAirspeed = 0;

                // The search runs in 10 kt steps from the clean stall speed up to, but not
                // including, the last G-limit speed. For example, 140 to 500 samples 140, 150, ...
                // 490. If the stall speed is not below that last speed, no sample is taken and the
                // result is 0.
                float startKt = Physics.StallSpeedCleanKt;
                // Assumes GLimits is ordered by ascending Knots, since the last entry is taken as
                // the top speed.
                float endKt = Physics.GLimits[Physics.GLimits.Count - 1].Knots;

                // Create interpolation
                var knotToG = new InterpolatedCurve();
                foreach (var gLimit in Physics.GLimits)
                    knotToG.AddPoint(gLimit.Knots, gLimit.G);

                for (float airspeed = startKt; airspeed < endKt; airspeed += 10)
                {
                    float g = knotToG.Sample(airspeed);
                    // 0.514444 converts knots to metres per second for the turn-rate calculation.
                    // The G value is interpolated between the configured G-limit points.
                    float turnRate = FlightCalculator.CalculateGLimitedTurnRateDeg(airspeed * Units.KnotsToMetersSecond, g);

                    // Using >= means that when turn rates tie, the higher airspeed wins.
                    if (turnRate >= maxTurn)
                    {
                        maxTurn = turnRate;
                        foundAirspeed = airspeed;
                    }
                }

                CornerAirSpeedKt = foundAirspeed;
            }

            return CornerAirSpeedKt;
        }

        /// <summary>
        /// Each component is scaled from 0-255 to 0-1, and alpha is always opaque. DotColors must
        /// hold at least three entries.
        /// </summary>
        public Color GetDotColor()
        {
            return new Color(DotColors[0] / 255f, DotColors[1] / 255f, DotColors[2] / 255f, 1);
        }
    }

    /// <summary>
    /// Helpers for turning the loose float lists from the Json files into Unity types.
    /// </summary>
    public static class ParsingExtensions
    {
        // Converts a list of floats to a vector3
#nullable enable
        public static Vector3 ToVector3(this List<float> list)
        {
            // An empty list gives the zero vector. Shorter lists wrap around with the modulo: [5]
            // gives (5,5,5) and [1,2] gives (1,2,1). Entries past the third are ignored.
            if (list.Count == 0)
                return Vector3.zero;

            // The modulo also keeps a two-element list from reading past its end.
            return new Vector3(list[0], list[1 % list.Count], list[2 % list.Count]);
        }
#nullable disable
    }

    [System.Diagnostics.DebuggerDisplay("{PrefabPath}")]
    public class UniCockpitProperties
    {
        // Offset for where the camera should sit when down/up
        public float PitchDownOffset = 0;

        // Path to the aircraft's cockpit position, where the camera is rooted
        public string CameraLocation = "CockpitCam";

        // Path to the aircraft's cockpit .prefab (optional) - loaded from the Cockpits directory by game
        // Leave empty if not required
        public string PrefabPath = "";

        // Represents how far the joystick can be tilted back to delineate a "max" input
        // With Pitch greater than this+0.25, view goes to max
        public float MaxPitchUp = 100f;

        // Represents how far the joystick can be tilted forward to delineate a "max" input
        public float MaxPitchDown = 15;

        // How far left or right can the player's head rotate?
        public float MaxYaw = 160f;

        // Width of the shoulder peek
        public float ShoulderPeek = 0.25f;
    }

    // Represents the aircraft's physics
    public class UniPhysicsProperties
    {
        // Empty weight of the aircraft
        public float EmptyWeightKg = 5000f;

        // Fuel weight of the aircraft with full internal fuel
        public float InternalFuelWeightKg = 2000f;

        // Pitch, yaw, and roll force from RCS
        public float RCSTorquePitch = 0f;
        public float RCSTorqueYaw = 0f;
        public float RCSTorqueRoll = 0f;
   
        // How much the aircraft resists angular movement (drag)
        public float AngularDrag = 150000;

        // At what AOA does the aircraft stop the lift rapid decline?
        public float CriticalAOA = 15;

        // How much additional control authority should the aircraft have on the ground w/ weight on wheels?
        public float GroundedElevatorBoost = 3;

        // Aircraft control speed in degrees/second possible relative to the speed, i.e "Max Pitch up of 15 degrees/sec, max g, at 500kts
        public float MaxPitchRateDeg = 25;
        public float MaxYawRateDeg = 5;
        public float MaxRollRateDeg = 140;

        // Wing area/span affect lift calculation, and damage to wing area.
        public float WingArea = 20;
        public float Wingspan = 9;

        // Performance definitions
        public float StallSpeedCleanKt = 140;

        // In seconds, how long to deploy air brakes?
        public float BrakeDeployTime = 2;

        // How much drag to apply from brakes (e.g 1g 500kts -> 1.5g 200kts w/ 1 brake drag)
        public float BrakeDrag = 1;

        // Removes the "g limit" that becomes invalid very quickly when speed is zero
        public float MaxSpeedDry = 580f;
        public float MaxSpeedWet = 940f;

        // What throttle value for which to consider an engine producing "RCS" using gas, i.e below 0.5 and you're already spending fuel to maintain high altitude
        public float RCSThrottleNeededMin = 0.5f;
        public float RCSThrottleNeededMax = 0.7f;

        // List of speeds at which RCS authority should gradually increase, i.e 0.4 at 10kts and 1.0 at 500kts
        public List<RCSSpeedLimitProperty> RCSLimits = new List<RCSSpeedLimitProperty>();

        // List of max Gs for phases of flight
        public List<GLimitEntryProperty> GLimits = new List<GLimitEntryProperty>();
    }

    // Represents a G limit at a given speed
    [System.Diagnostics.DebuggerDisplay("Knots:{Knots} G:{G}")]
    public class GLimitEntryProperty
    {
        // Speed in knots for this limit
        public float Knots = 0;

        // Max allowed Gs at this airspeed
        public float G = 0;
    }

    // Represents an RCS authority scaler at a given speed
    [System.Diagnostics.DebuggerDisplay("Knots: {Knots} RCS:{RCSEffectiveness}")]
    public class RCSSpeedLimitProperty
    {
        // Speed in knots for this limit
        public float Knots = 0;

        // Flat authority scaler at this speed
        public float RCSEffectiveness = 0;
    }


    // Defines the aircraft's flap states and their affect on its physics
    // List should be from most forward state to the most deployed
    [System.Diagnostics.DebuggerDisplay("{Name} Angle: {Angle}")]
    public class FlapState
    {
        /// <summary>
        /// This builds the fully retracted state used when no flap state applies. MaxValue speed
        /// and MinValue nozzle angle mean neither limit ever restricts the aircraft. Only the stall
        /// speed comes from the caller.
        /// </summary>
        public static FlapState GetNeutralState(float stallSpeedCleanKt)
        { 
            // State 0 and Angle 0 mark this as the no-deployment entry, matching the
            // retracted-first order of FlapStates.
            return new FlapState()
            {
                Angle = 0,
                AOABoost = 0,
                Drag = 0,
                MaxSpeedKt = float.MaxValue,
                MinNozzleAngle = float.MinValue,
                Name = "Retracted",
                StallSpeedKt = stallSpeedCleanKt,
                State = 0
            };
        }

        // Name of the state such as "Retracted", "TakeOff", "Landing", "InFlight"
        public string Name = "";

        // How does the flap affect the stall speed?
        public float StallSpeedKt = 120;

        // Level of flap deployment, also as a scaler for the stall speed
        public float State = 1;

        // How does the flap affect critical AOA?
        public float AOABoost = 3;

        // How much does the flap give for drag?
        public float Drag = 0.5f;

        // Local rotation of the flap in degrees (on the x axis) when deployed
        public float Angle = 30;

        // Advisory limitation to keep aircraft in a "maneuvering" configuration
        public float MaxSpeedKt = 300;

        // Minimum angle each nozzle should be at during this flap state
        public float MinNozzleAngle;
    }

    // Represents a single engine type on an aircraft
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplay("{Name} {(MilThrust/1000f)}/{(ABThrust/1000f)} kN")]
    public class UniAircraftEngineProperties
    {
        // Properties for the engine/configuration
        // Name and Display name, used for FMOD parameters and UI respectively
        public string Name = "";
        public string DisplayName = "";

        // Path to event on FMOD cockpit bank for the engine, i.e "event:/Engines/Cockpit/F414"
        // Cockpit audio must subscribe to GearDown (0/1), Flaps (0-n steps), Engine (0-1), Config (0-1) parameter names
        public string CockpitAudioEvent = "";

        // Path to event on FMOD external bank for the engine, i.e "event:/Engines/Close/F414"
        // External audio must subscribe to GearDown (0/1), Flaps (0-n steps), Engine (0-1), Config (0-1) parameter names
        public string ExternalAudioEvent = "";

        // Path to event on FMOD master bank for the distant engine
        public string DistantAudioEvent = "event:/Engines/Distant/Fighter";

        public float FuelEfficiency = 8;
        public float FuelEfficiencyAB = 3;
        public float MilThrust = 16000f;
        public float ABThrust = 22000f;
        public bool HasAfterburner = true;

        // Time to go from 0-100% thrust
        public float TimeToFullThrottle = 5;

        // Time to start engine from off (static time required to bring engine to idle)
        public float StartupTime = 6;

        // List of engine instances - usually 1 or 2
        public List<UniEngineInstanceProperties> Instances = new List<UniEngineInstanceProperties>();

        public float VTOLNozzleMax;
    }

    // Represents a single instance of an aircraft engine - usually only one or two per entire aircraft
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplay("{ID}, Offset:{XOffset}")]
    public class UniEngineInstanceProperties
    {
        // Local path to engine scaler - back of the rear-most nozzle/engine object to zero out curvature
        public string Name = "";

        // Local path to FX attachment, local engine placement relative to local space of parent
        public float XOffset;

        // Effects that should be spawned on this engine when online
        public List<EngineEffectProperties> Effects = new List<EngineEffectProperties>();
    }

    [System.Serializable]
    [System.Diagnostics.DebuggerDisplay("{AttachTo} - {EffectPath}")]
    public class EngineEffectProperties
    {
        // Local path to FX attachment point, i.e on the nozzle transform, object gets parented to this with zero'd out positions
        public string AttachTo = "";
        public string NozzleInterior = "";

        // Effect path for FX, i.e Effects/ABEngine for engine FX
        public string EffectPath = "Effects/Engines/AfterburningEngine";

        // Minimum and maximum scale of the effect based on the throttle input
        public float BurnerMinScale = 1;
        public float BurnerMaxScale = 1.2f;
    }

    // Damage, offset jolt, and area loss values for a given wing/control surface to be applied when this part is broken off
    [System.Diagnostics.DebuggerDisplay("{Wing}:{WingAreaDamage}, {Control}:{ControlDamage}")]
    public class UniPhysicsPartDamageProperties
    {
        // Wing that should experience this area loss
        public WingDamageLocations Wing = WingDamageLocations.None;
        public float WingAreaDamage = 0;

        // Control surface/axis that should experience this loss
        public ControlDamageLocations Control = ControlDamageLocations.None;
        public float ControlDamage = 0;
    }

    // Table for engines that should be restricted from starting given the destroyed part, such as an engine inlet or entire engine
    [System.Diagnostics.DebuggerDisplay("{Engine}, {Instance}")]
    public class UniEngineDestroyProperties
    {
        // Name of the engine on the aircraft that should be disabled if this part is destroyed
        public string Engine = "";

        // If defined, only the instance with this path should be disabled of the engine (i.e left or right), empty string rejects this case
        public string Instance = "";
    }

    // A specific part on an aircraft that can show damage separate from the overall aircraft damage
    // Has advanced configuration on engines & physics areas
    // Requires meshes at the main prefab at root: ParentPart/VisualMesh, ColliderMesh, ParentPart/ChildPart/VisualMesh, ColliderMesh
    [System.Diagnostics.DebuggerDisplay("{Name} Mesh:{VisualMesh} Collider:{ColliderMesh}")]
    public class UniDamageablePartProperties
    {
        // Unique ID of this part, used for things like weapon loadout config
        public string Name = "";

        // Total hitpoints of the part - when 0 or less, the part visually "breaks", the child is broken off, and engines can consider it in their configuration
        public int Hp = 50;

        // Mass that should be --added to the parent's aircraft's total mass-- when this part breaks off
        public float Mass = 500;

        // How much impulse force applied by the collision has to apply to be forced off instead of entirely destroyed?
        public float BreakImpulse = 45;

        // Wether or not this part adds its maxHP to the total damage of the aircraft
        public bool ContributesDamage = true;

        // Child part that becomes active when this part is destroyed
        public string ChildPart = "";

        // Path to model components
        public string VisualMesh = "";
        public string ColliderMesh = "";

        /// <summary>
        /// These flags are derived from the path strings and are never read from or written to the
        /// Json files. An empty string means the part has no child, visual or collider. The string
        /// fields must not be null, or Length throws.
        /// </summary>
        [JsonIgnore]
        public bool HasChild => ChildPart.Length > 0;

        [JsonIgnore]
        public bool HasVisual => VisualMesh.Length > 0;

        [JsonIgnore]
        public bool HasPhysics => ColliderMesh.Length > 0;

        // Parts to force off should this part be destroyed, for collateral / keeping things from fighting inside eachother after break
        public List<string> Collateral = new List<string>();

        // Multiple instances of damage to apply should this part be destroyed
        public List<UniPhysicsPartDamageProperties> PhysicsDamage = new List<UniPhysicsPartDamageProperties>();

        // Engines that should have some instance(s) destroyed when this part is broken off
        public List<UniEngineDestroyProperties> DestroyEngines = new List<UniEngineDestroyProperties>();

        // Trails that should be disabled when this part is destroyed
        public List<string> DestroyTrails = new List<string>();

        // Wheels that should be disabled with this part is destroyed (during attachment to total damage pipeline)
        public List<string> DestroyWheels = new List<string>();
    }

    // Data for the landing gear
    public class UniLandingGearProperties
    {
        public string GearUpAnimationName = "GearUp";

        // Event for the gear being deployed
        public string ExtendAudioEvent = "event:/Aircraft/GearDeploy";

        // Event for the gear being retracted
        public string RetractAudioEvent = "event:/Aircraft/GearRetract";

        // Time in seconds that the gear takes to retract
        // Extend time is instant
        public float RetractTime = 3;

        // List of meshes to disable when the gear is retracted - i.e the flaps on the MiG-29
        public List<string> HideGeometry = new List<string>();

        // Increased aero drag of ground/sea travel when this gear is non-retracted
        // 0.5 for a tanky aircraft like the F-14 (gear does not deploy often)
        // 6+ for something like the C-130 (gear is often deployed)
        public float AeroDrag = 0.5f;

        // Max speed the aircraft can travel offroad/seaborne, in knots
        public float OffRoadDrag = 600;

        // Reward multiplier for low-altitude flight (carrier launch or runway release - helps particle counter work on legacy maps)
        public float OffRoadBonus = 1;

        // Tire grip multiplier for driving offroad
        public float OffRoadGripMultiplier = 0.1f;

        // Tire braking force multiplier for driving offroad
        public float OffRoadBrakeMultiplier = 0.1f;

        // List of wheels that should be created for this aircraft
        public List<UniWheelProperties> Wheels = new List<UniWheelProperties>();
    }

    // State of a single wheel, usually one per wheel on the aircraft
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class UniWheelProperties
    {
        // Name of the wheel for future UI, and also for spawning wheel skids
        public string Name = "";

        // Where is the wheel "located" as far as odd aircraft are concerned? (i.e for the F-14 main wheels are both front)
        public UniWheelPosition Position;

        public bool UseAnimation;

        // Which part of the gear shaft should this wheel dangle off of? i.e Shaft on the F-18 gear is behind the actual wheel
        public string AttachPoint = "";

        // Path to the Transform which controls the wheel's local X/Y/Z Euler angles (0 on X is wheel upright, -90 is flat)
        public string WheelDummy = "";

        // The main gear "propellor shaft" transform that rotates in animations - required for gear animation
        public string GearDummy = "";

        // Additional, non-propellor shaft gear links that should animate with the propellor shaft - for example the actuator on the MiG-29's gear
        public List<string> Collateral = new List<string>();

        // Max amount of translation/rotation the gear shaft Transform can take
        // Default is 0.2f for a full retraction (from changes on 7/25/2022)
        public float MaxGearTravel = 0.2f;

        // Where the gear shaft connects to the aircraft
        public float SuspensionRootOffset = 0.4f;

        // How much absorption the gear assembly has (i.e from the hydraulics)
        // Used for debugging
        public float SuspensionTravel = 0.5f;

        // Tire Radius of the wheel, used for the wheel skid's interactions
        public float Radius = 0.25f;

        // Spring and damping force applied to the wheel
        public float SpringForce = 400;
        public float DampingForce = 20;

        // Speed at which the gear should steer to meet its target angle
        public float SteerSpeed = 30;

        // Left/right steering angle max for the wheel
        public float SteerMaxAngle = 30;

        // List of steering power scalers for which the game interpolates to get the nosewheel's "power" - gentle for 100kt, loose for 10kt, etc.
        public List<SteeringCurveEntryProperties> SteeringCurve = new List<SteeringCurveEntryProperties>();

        // Max sideways traction force before gear skidding is simulated
        public float MaxSidewaysForce = 30;

        // Force that should be applied to the parent rigidbody, where the wheel local 0,0,1 is torque
        public float TractionForce = 35;

        // braking torque
        public float BrakingForce = 5;
    }

    // Represents a steering curve interpolation entry for the wheel's "power" at a given speed
    // i.e Full steering control at 20 kts, little control at 100 kts
    [System.Diagnostics.DebuggerDisplay("{Knots}: {SteeringPower}")]
    public class SteeringCurveEntryProperties
    {
        // Knots at which this control property is valid
        public float Knots = 0;

        // How powerful should the wheel be at X knot speed?
        public float SteeringPower = 1;
    }

    // Represents an animated part of the aircraft hooked up to an axis
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class AnimatedPartProperties
    {
        public string Name = "";
        public string Part = "";

        // Degree/sec speed of the part
        public float Speed = 5;

        // How much does the flaps affect the part's neutral point?
        public float FlapInfluence = 0;

        // Rotation axis that the part should move
        public List<float> RotationAxis = new List<float>(); // (follows unity rules, DEGREES)

        // List of conditions by which the part should be affected
        // We use a curve to interpolate between these options
        public List<PartAngleProperties> AngleByPitch = new List<PartAngleProperties>();
        public List<PartAngleProperties> AngleByYaw = new List<PartAngleProperties>();
        public List<PartAngleProperties> AngleByRoll = new List<PartAngleProperties>();
        public List<PartAngleProperties> AngleByNozzle = new List<PartAngleProperties>();
        public List<PartAngleProperties> AngleByBrake = new List<PartAngleProperties>();

        // List of "conditions" by which this part should be affected by speed moreso than inputw (i.e Rolling Spoilers)
        public List<PartSpeedProperties> PitchBySpeed = new List<PartSpeedProperties>();
        public List<PartSpeedProperties> YawBySpeed = new List<PartSpeedProperties>();
        public List<PartSpeedProperties> RollBySpeed = new List<PartSpeedProperties>();
    }

    // Represents an entry in a controller-based aircraft part rotation interpolation curve
    [System.Diagnostics.DebuggerDisplay("Control: {Control} Angle: {Angle}")]
    public class PartAngleProperties
    {
        // Control value for which this angle should be used in interpolation, i.e -1 for full down, 0 for zero, 1 for full up
        public float Control = 0;

        // Degrees local offset for this given control input
        public float Degrees = 0;
    }

    // Represents an entry in a speed-based aircraft part rotation interpolation curve
    [System.Diagnostics.DebuggerDisplay("Knots: {Knots} Control: {Control}")]
    public class PartSpeedProperties
    {
        // Speed at which this entry should be used instead of the default
        public float Knots = 0;

        // Control value to use at this speed (0-1)
        public float Control = 0;
    }

    // Represents gun configuration & audio for the aircraft
    [System.Diagnostics.DebuggerDisplay("{Weapon}")]
    public class AircraftGunProperties
    {
        // Kilojoule recoil force to be applied to the aircraft when the gun fires - 0 for nothing
        public float RecoilForce = 0;

        // Name of the weapon when firing to look up weapon information in Json
        public string Weapon = "";

        // Paths to each barrel, i.e ../GunBarrel00
        public List<string> Barrels = new List<string>();
    }

    // Represents attachment point and visual pylon for weapons stations
    [System.Diagnostics.DebuggerDisplay("{Number}: {AttachPoint}")]
    public class StationProperties
    {
        // Station is for loading second/third copies of a weapon, i.e AIM-120s or dual load on MER-200s
        // Clicking once in the UI toggles between one or two AIM-120s
        //
        // Two flags:
        // *Each 'station' must have either a visible pylon/hardpoint or be 'isHardpoint'
        // *At most, one station can be "middle", others count as wings
        public bool IsHardpoint = false;

        // Station position number, i.e for MERs 1 middle 2 left 3 right as each can have dual launchers
        public int Number = 1;

        // Mesh path to the pylon that should be shown when this station has a weapon loaded
        public string PylonMesh = "";

        // Duplicate sides to match when clicking level
        public bool MirrorLaunchers = false;

        // Attachment point for weapon specific bay rotation (i.e Bomb bay doors) or whatever else
        public string AttachPoint = "";

        // Weapon fire order of this station
        // Bomb Bay = -9, Middle =  -3, Wings = -1, AMRAAM = 1 and 3, Sidewinder = 2
        public int FireOrder = 1;

        // Wether or not the pylon should be hidden at this station if there is no/invalid ordnance loaded
        public bool HidePylonWhenUnloaded = false;
    }

    // When an aircraft gets hit, what should spawn on it?
    [System.Diagnostics.DebuggerDisplay("{EffectPath}")]
    public class DamageEffectProperties
    {
        // Path to the VFX prefab, i.e .../Assets/Resources/FX/Damage/AircraftDamageLight.prefab
        public string EffectPath = "";

        // Path to the local spawn transform on the aircraft (from prefab root)
        public string SpawnLocation = "";

        // 0-1 chance that this effect should spawn when the HP threshold is reached
        // Use LOW numbers (~0.2f) for explosions
        public float SpawnChance = 1;

        // When this effect should be created? i.e 50 HP , trigger at HP <= 50, basically when the effect reaches maybe 20%
        public int TriggerHP = 50;

        // Set by game, wether the above HP or a percentage scale is used to determine spawn params
        public bool TriggerWithPercent = true;
        public float TriggerPercent = 0.5f;

        // Form a direct bond with the aircraft? i.e smoking properly rotates w/ fuselage object
        public bool AttachToParent = true;

        // Wether or not this effect is a rocket, missile or otherwise "traveling" unit
        // When we set SpawnEffectAtImpact, a transform is spawned at the location of impact and moved at the _impact location_ until the effect matures and explodes
        // Used to make crucial effects seem more reasonable - and meaningful - in scale (i.e halfway erupting engines vs some dinky smoke as a pilot hits the ground, idiot)
        // Also used to create more variety in MANPAD-style hits and not just mean missiles
        public bool SpawnEffectAtImpact = false;
    }

    // Sweep angle for swing wings / dynamic geometry and wing loads
    [System.Diagnostics.DebuggerDisplay("Max Angle: {MaxAngle} {MinKIAS}/{MaxKIAS} KIAS")]
    public class SwingWingProperties
    {
        /// <summary>
        /// Swing wings count as present only when at least one sweep part is listed, whatever the
        /// angle and speed settings say.
        /// </summary>
        [JsonIgnore]
        public bool HasSwingWings => Parts.Count > 0;

        public float MaxAngle = 50;
        public float SwingSpeed = 10;

        // Swing wings should auto-sweep back with airspeed
        public float MaxKIAS = 750;
        public float MinKIAS = 425;

        public List<WingSweepPartProperties> Parts = new List<WingSweepPartProperties>();
    }

    // Represents a single object that rotates during the sweep
    [System.Diagnostics.DebuggerDisplay("{Mesh} {GetAxisVector()}")]
    public class WingSweepPartProperties
    {
#nullable enable
        /// <summary>
        /// A config without exactly three axis values falls back to rotating about Vector3.up.
        /// Otherwise the axis is normalized, so only its direction matters; an all-zero axis
        /// normalizes to zero.
        /// </summary>
        public Vector3 GetAxisVector()
        {
            // Older Json configs have no Axis entry, so the list arrives empty and takes the
            // fallback.
            if (Axis.Count != 3) // Axis was added after game usage, we need to return a valid vector for old Json configs
                return Vector3.up;

            return new Vector3(Axis[0], Axis[1], Axis[2]).normalized;
        }
#nullable disable

        public string Mesh = "";
        public List<float> Axis = new List<float>();
    }

    // LOD Group to calculate screen percent and display based on meshes
    [System.Diagnostics.DebuggerDisplay("{Level} ScreenSize: {MinScreenSizePercent}, Meshes: {Meshes.Count}")]
    public class LODGroupProperties
    {
        // Level of LOD0, LOD1, etc.
        public int Level = 0;

        // Min cull screen size for when this level should be displayed
        public float MinScreenSizePercent = 0;

        // List of visual meshes that should be shown at this LOD level
        public List<string> Meshes = new List<string>();
    }
}
