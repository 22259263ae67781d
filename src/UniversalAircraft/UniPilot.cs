/*
 * Runs the AI pilot for one aircraft by turning its situation each frame into FlightInput and
 * WeaponInput values. Update first checks for ejection. Every few seconds it reevaluates targets,
 * either reacting to recent damage or starting missions for its flight through the rules of
 * engagement. Stall recovery then takes over when energy is too low; otherwise the active behavior
 * in the Behaviors holder runs, and flares are decided last. Combat behaviors such as dogfight and
 * attack-flight fly nothing themselves: they start pursuit, straight, strafe or break
 * sub-behaviors, which steer through the Action* helpers that share one set of PID controllers.
 */
using Cysharp.Threading.Tasks;
using Falcon.Controls;
using Falcon.Factions;
using Falcon.Targeting;
using Falcon.Stores;
using Falcon.Utilities;
using Falcon.World;
using System;
using System.Collections.Generic;
using UnityEngine;
using Falcon.Weapons;

namespace Falcon.UniversalAircraft
{
    public class UniPilot
    {
        /// <summary>
        /// A copy of the tactics passed to the constructor. It supplies the stance used when there
        /// is no flight and the cruise speed for navigation behaviors.
        /// </summary>
        public PilotTactics Tactics;
        /// <summary>
        /// Built from the ROE preset named in Tactics. It is used as a scratch filter:
        /// ClearWorkingList, then AddTargetForConsideration for each candidate, then
        /// GetListOfHighestPriorityTargets.
        /// </summary>
        public ROE RulesOfEngagement;
        /// <summary>
        /// Null means the aircraft flies alone; IsFlightLead is then true, so cruise behaviors fly
        /// their own route instead of holding formation.
        /// </summary>
        public UniFlight Flight = null;

        /// <summary>
        /// Passed to UniFlight.GetFormationOffset to pick this aircraft's slot relative to the
        /// lead.
        /// </summary>
        public int FormationIndex = 0;

        /// <summary>
        /// When set, the stall latch alone no longer keeps recovery active, and wingmen whose lead
        /// has this set orbit at 500 m instead of holding formation.
        /// </summary>
        public bool IsLanding = false;

        #region Properties

        public UniAircraft Ownship { get; private set; }
        public bool IsInFlight => Flight != null;
        /// <summary>
        /// Non-leads hand the IdleOrbit, FlyWaypoints, InvestigatePoint and CombatAirPatrol
        /// behaviors over to RunFormationBehavior; combat behaviors run on every aircraft.
        /// </summary>
        public bool IsFlightLead => Flight == null || Flight.Lead == Ownship;
        public BehaviorType ActiveBehaviorType => behaviors.ActiveType;
        public Behavior ActiveBehavior => behaviors.ActiveBehavior;

        public Transform OwnTransform => Ownship.transform;
        public Vector3 OwnPosition => Ownship.transform.position;
        public Vector3 OwnVelocity => Ownship.Rigidbody.velocity;
        public Vector3 OwnForward => Ownship.transform.forward;
        public Vector3 OwnUp => Ownship.transform.up;
        public Falcon.Targeting.Radar OwnRadar => Ownship.Radar;
        /// <summary>
        /// Range 0 to 1, written only by UpdateGForces from the accumulated positive G.
        /// </summary>
        public float Blackout { get; private set; }
        public float Redout { get; private set; }
        /// <summary>
        /// Multiplies the pitch commands of ActionFlyInStaticDirection and ActionPointNoseWithUp
        /// unless a terrain hit is predicted, so a pilot near blackout pulls less.
        /// </summary>
        public float InverseBlackout { get { return 1 - Blackout; } }

        /// <summary>
        /// Latched in Update when recovery starts and cleared only after IsLowOnEnergy turns false,
        /// so recovery keeps going until the aircraft is well above stall speed.
        /// </summary>
        public bool IsStalling { get; private set; }
        #endregion

        #region Constants

        private const float ThinkDelay = 3; //how often each plane reevaluates their current situation
        /// <summary>
        /// Random 0 to 1000 per pilot. It shifts the Perlin formation jitter and the gun burst
        /// phase so that aircraft in the same group don't move or fire in step.
        /// </summary>
        private float seed;

        /// <summary>
        /// Period in seconds of the sine cycle in IsGunBurstActive; the BurstTime constants are
        /// compared to it as a fraction.
        /// </summary>
        private const float BurstLength = 3;
        /// <summary>
        /// Also scales gun range into the pursuit hold distance dLead, so with a 1000 m gun the
        /// attacker tries to sit about 330 m behind.
        /// </summary>
        private const float BurstTimeRookie = 0.33f;
        private const float BurstTimeVeteran = 1;
        private const float BurstTimeAce = 2;
       
        /// <summary>
        /// The formation target point is placed this far ahead of the slot along the lead's forward
        /// axis, and the formation throttle PID keeps that point this far ahead of the aircraft.
        /// </summary>
        private const float FormationLeadOffset = 300;
        private const float FormationMaxThrottle = 1.5f;
        /// <summary>
        /// The negative lower clamp lets the formation throttle ask for less than idle;
        /// ActionKeepDistance starts its brake ramp from this value.
        /// </summary>
        private const float FormationMinThrottle = -0.5f;

        /// <summary>
        /// Also the upper turn power for a Veteran in dogfights, and the highest threshold when
        /// ActionFlyInStaticDirection picks a horizon offset.
        /// </summary>
        private const float IdleBankPower = 0.8f;

        private const float MinAGLOrbit = 300;
        /// <summary>
        /// Minimum height in meters above terrain for formation slots and for the stall recovery
        /// climb point.
        /// </summary>
        private const float MinAGLFormation = 100;
        /// <summary>
        /// Minimum height above the terrain under the aircraft when navigating; RunPursuitBehavior
        /// also compares relative speed against this value.
        /// </summary>
        private const float MinAGLNavigation = 200;
        /// <summary>
        /// Minimum height above terrain that ActionFlyToStaticPoint and the level-turn detour
        /// enforce on a target point.
        /// </summary>
        private const float MinAGLFlyTo = 300;
        #endregion

        /// <summary>
        /// Selects gun burst length, flare reaction range and the random turn power range in
        /// dogfights.
        /// </summary>
        public PilotSkill Skill = PilotSkill.Veteran;
        /// <summary>
        /// RunFormationBehavior replaces this object with a new instance, while other behaviors
        /// write into the existing one.
        /// </summary>
        public FlightInput FlightInput = new FlightInput(true);
        public WeaponInput WeaponInput = new WeaponInput();

        /// <summary>
        /// Shared hit buffer for terrain raycasts in ActionPointNoseWithUp and
        /// ActionNavigateToPosition.
        /// </summary>
        private RaycastHit raycastHit;

        public Stance PreferredStance
        {
            get
            {
                if (Flight == null)
                    return Tactics.Stance;
                return Flight.Stance;
            }
        }
        /// <summary>
        /// One set of controllers shared by every Action helper, so switching behaviors carries the
        /// PID state over.
        /// </summary>
        private FlightPIDs pids;
        private PIDValues pidValues;


        /// <summary>
        /// Scales the blackout and redout G limits; at or below 0.001 both effects are switched
        /// off.
        /// </summary>
        public float DifficultyGForcesMultiplier = 1;

        /// <summary>
        /// Reused scratch collections so that think passes and radar scans don't allocate new
        /// lists.
        /// </summary>
        private List<Target> workingTargetList = new List<Target>();
        private List<Falcon.Targeting.Radar> workingThreatList = new List<Falcon.Targeting.Radar>();

        /// <summary>
        /// Keyed by distance in ascending order, so index 0 is the nearest candidate.
        /// </summary>
        private SortedList<float, Target> workingTargetsByDistance = new SortedList<float, Target>();

        /// <summary>
        /// Result buffer for SphereCastNonAlloc in pursuit; hits beyond 32 are not reported.
        /// </summary>
        RaycastHit[] raycastHits = new RaycastHit[32];


        /// <summary>
        /// Counts down to the next think pass in Update; the constructor gives it a random start.
        /// </summary>
        private float thinkCooldown = ThinkDelay;
        /// <summary>
        /// Seconds the aircraft must spend in critical damage before Update triggers ejection.
        /// </summary>
        private float ejectReactionTime = 1;
        private const float EjectCheckTimeMaxTime = 2;

        /// <summary>
        /// Holds the active behavior and its type; every Run* method reads it and starts or
        /// finishes behaviors through it.
        /// </summary>
        private Behaviors behaviors;
        /// <summary>
        /// Integrated smoothed pitch G that decays toward zero; UpdateGForces derives Blackout and
        /// Redout from it.
        /// </summary>
        public float AccumulatedG;

        /// <summary>
        /// Static, so it turns logging on or off for every pilot at once.
        /// </summary>
        public static bool ShowDebug = false;

        #region Constructors

        /// <summary>
        /// Loads the PID tuning asset from Resources and builds the controllers from it. It also
        /// randomizes the first think delay and the seed, so aircraft created in the same frame
        /// don't all think together.
        /// </summary>
        public UniPilot(UniAircraft ownship, PilotTactics data, PilotSkill skill)
        {
            Ownship = ownship;
            Tactics = new PilotTactics(data);
            RulesOfEngagement = new ROE(ROEData.GetPreset(Tactics.ROEPreset));

            Skill = skill;

            // Resources.Load returns null when no asset of that type exists at this path.
            pidValues = Resources.Load<PIDValues>("Autopilots/UniPID");
            pids = new FlightPIDs(pidValues);

            // Random start in 0 to 3 s spreads think passes of aircraft spawned together over
            // different frames.
            thinkCooldown = UnityEngine.Random.Range(0, ThinkDelay);

            seed = UnityEngine.Random.Range(0, 1000f);
            ejectReactionTime = UnityEngine.Random.Range(1, ejectReactionTime);

            behaviors = new Behaviors(ownship);
        }
        /// <summary>
        /// Uses default tactics and Veteran skill.
        /// </summary>
        public UniPilot(UniAircraft ownShip) 
            : this(ownShip, new PilotTactics(), PilotSkill.Veteran) { }

        #endregion

        /// <summary>
        /// Pushes the current contents of the loaded PIDValues asset into the controllers.
        /// </summary>
        public void UpdatePIDS()
        {
            pids.SetPIDs(pidValues);
        }

        #region Primary Behaviors
        /// <summary>
        /// Returns false without changes when the target is the aircraft's own Target or is already
        /// locked. Otherwise it drops any current lock before locking, so the radar holds at most
        /// one lock.
        /// </summary>
        private bool LockTarget(Target target)
        {
            if (Ownship.Target == target)
                return false;
            if (OwnRadar.LockedTarget == target)
                return false;

            OwnRadar.UnlockTarget();
            bool lockSucceeded = OwnRadar.LockTarget(target, false);
            if (ShowDebug && lockSucceeded)
                Debug.Log($"{Ownship.name}: Targeting {target.name}.");
            return lockSucceeded;
        }

        private void UnlockTarget()
        {
            OwnRadar.UnlockTarget();
        }

        /// <summary>
        /// Order matters: ejection, the periodic think pass, stall recovery, the behavior, then
        /// flares. Flares must come last because behaviors call ResetAllInput, which also resets
        /// WeaponInput.
        /// </summary>
        public void Update(float deltaTime)
        {
            // Recomputed each call and written to WeaponInput only at the end, after behaviors
            // have reset the weapon input.
            bool dispenseFlares = false;

            #region Ejection
            // EjectPilots returns a UniTask that is started and not awaited; Forget drops it so
            // the frame is not blocked.
            if (Ownship.TimeInCriticalDamage >= ejectReactionTime)
            {
                var vd = Ownship.EjectPilots();
                vd.Forget();

            }
            #endregion

            // The think timer counts down with Time.deltaTime, not with the deltaTime argument.
            thinkCooldown -= Time.deltaTime;
            if (thinkCooldown <= 0)
            {
                var recentDamage = Ownship.Damage.MostRecentDamage;

                // A hit counts only if the attacker is not already locked, the damage came within
                // the last 9 s, is at least 40, and the attacker is a piloted enemy. Within 3750 m
                // the pilot locks and dogfights right away; farther out it investigates where the
                // attacker is now.
                if (recentDamage.SourceTarget != null && recentDamage.SourceTarget != OwnRadar.LockedTarget && recentDamage.GetSecondsSinceLastDamage() < 9 && recentDamage.Damage >= 40 && IsEnemyCoalition(recentDamage.SourceTarget.Coalition) && recentDamage.SourceTarget.HasPilot)
                {
                    if (Vector3.Distance(recentDamage.SourceTarget.Position, OwnPosition) < 3750)
                    {
                        LockTarget(recentDamage.SourceTarget);
                        BehaviorDogfight bd = new BehaviorDogfight(recentDamage.SourceTarget);
                        behaviors.StartNewBehavior(bd);
                    }
                    else
                    {
                        BehaviorInvestigatePoint ip = new BehaviorInvestigatePoint(recentDamage.SourceTarget.Position);
                        behaviors.StartNewBehavior(ip);
                    }
                }
                //Engage radar target(s) if possible
                if (PreferredStance == Stance.Aggressive)
                {
                    // Runs only when the radar has no lock and the aircraft belongs to a flight.
                    if (!OwnRadar.IsLocked && Flight != null)
                    {
                        // Fills workingThreatList with emitters locking this aircraft and returns
                        // whether any are locking it.
                        bool isLocked = Ownship.ThreatWarning.GetLockedThreats(ref workingThreatList);

                        // Flight is dereferenced here; the enclosing check skips pilots with no
                        // flight.
                        if (Flight.IsActiveMissionCombat == false && isLocked)
                        {
                            // Used only outside combat missions: enemy emitters count once their
                            // TimeSinceLastLock is over 5 s, and the flight reacts to the nearest
                            // of the top-priority ones.
                            RulesOfEngagement.ClearWorkingList();
                            foreach (var threat in workingThreatList)
                            {
                                if (IsEnemyCoalition(threat.OwnTarget.Coalition))
                                {
                                    if (threat.TimeSinceLastLock > 5)
                                    {
                                        RulesOfEngagement.AddTargetForConsideration(threat.OwnTarget);
                                    }
                                }
                            }

                            // If the nearest top-priority threat is closer than 1250 m, the whole
                            // flight attacks that aircraft's flight; otherwise the flight
                            // investigates its position.
                            if (RulesOfEngagement.GetListOfHighestPriorityTargets(ref workingTargetList))
                            {
                                workingTargetsByDistance.Clear();
                                foreach (var x in workingTargetList)
                                    workingTargetsByDistance.Add(Vector3.Distance(OwnPosition, x.Position), x);


                                // Keys sort ascending, so index 0 holds the smallest distance and
                                // its target.
                                Target nearestTarget = workingTargetsByDistance.Values[0];
                                float distanceToTarget = workingTargetsByDistance.Keys[0];
                                if (distanceToTarget < 1250f)
                                {
                                    if (nearestTarget.HasPilot)
                                    {  
                                        var uni = nearestTarget.GetComponent<UniAircraft>();
                                        Flight.StartNewMission(new MissionAttackFlight(uni.UniPilot.Flight));
                                    }
                                    else { Debug.LogError($"{Ownship.name}: Cannot attack this target type!"); }
                                }
                                else
                                {
                                    // MissionInvestigatePoint stores this converted form;
                                    // RunInvestigatePointBehavior turns it back with ToUnitySpace.
                                    var target = nearestTarget.Position.ToWorldSpace();
                                    Flight.StartNewMission(new MissionInvestigatePoint(target));
                                }
                            }
                        }
                        else if (IsFlightLead && OwnRadar.DetectedTargets.Count > 0 && ActiveBehaviorType != BehaviorType.InvestigatePoint)
                        {
                            // The flight lead searches its own radar contacts while not already
                            // investigating. It picks one piloted enemy at random from the top
                            // priority set, locks it and starts an attack on its flight.
                            workingTargetList.Clear();
                            RulesOfEngagement.ClearWorkingList();
                            foreach (var target in OwnRadar.DetectedTargets)
                            {
                                if (target.HasPilot && IsEnemyCoalition(target.Coalition))
                                {
                                    RulesOfEngagement.AddTargetForConsideration(target);
                                }
                            }

                            if (RulesOfEngagement.GetListOfHighestPriorityTargets(ref workingTargetList))
                            {
                                // The int overload of Random.Range excludes the upper bound, so
                                // the index stays within the list.
                                int targetIndex = UnityEngine.Random.Range(0, workingTargetList.Count);
                                Target nextTarget = workingTargetList[targetIndex];
                                LockTarget(nextTarget);
                                if (nextTarget.HasPilot)
                                {
                                    
                                    var uni = nextTarget.GetComponent<UniAircraft>();
                                    Flight.StartNewMission(new MissionAttackFlight(uni.UniPilot.Flight));
                                }
                                else { Debug.LogError($"{Ownship.name}: Cannot attack this target type!"); }
                            }
                        }
                    }
                }
                else if (PreferredStance == Stance.Defensive)
                {
                    Debug.LogError($"{Ownship.name}: No thinking behavior for defensive stance!");
                }
                else
                {
                    Debug.LogError($"{Ownship.name}: No thinking behavior for Passive stance!");
                }

                // Any overshoot below zero is discarded, so consecutive passes are at least
                // ThinkDelay apart.
                thinkCooldown = ThinkDelay;
            }

            #region New Logic

            //Stall recovery - preempts all other logic
            if (IsDangerouslyLowOnEnergy() || (IsStalling && !IsLanding))
            {
                // Entry happens below stall speed, or while latched and not landing. Below stall
                // IsLowOnEnergy is always true because InverseLerp clamps to 0, so entry always
                // latches; the latch releases once energy reaches 30% of the stall-to-corner span.
                if (!IsLowOnEnergy())
                {
                    IsStalling = false;
                }
                else
                {
                    IsStalling = true;
                    ResetAllInput();
                    FlightInput.Throttle = 1;
                    FlightInput.Afterburner = 1;

                    // The aim point is where the current velocity leads in 10 s, 100 m above the
                    // terrain there. At 150 speed units it sits 1500 units ahead. Full throttle
                    // and afterburner are set with no terrain-avoidance or level-turn handling.
                    Vector3 forwardPoint = OwnPosition + (OwnVelocity * 10);
                    float terrainHeight = TerrainTools.GetTerrainHeightAtPosition(forwardPoint);
                    Vector3 climbTarget = new Vector3(forwardPoint.x, terrainHeight + MinAGLFormation, forwardPoint.z);

                    (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyToStaticPoint(climbTarget, false, false, false, 1, deltaTime);
                    Debug.DrawLine(OwnPosition, climbTarget, Color.blue);
                }
            }


            // Skipped during recovery so the behavior does not overwrite the recovery inputs.
            if (!IsStalling)
            {
                RunStandardBehaviors(deltaTime);
            }

            #region Countermeasures
            // Rookies never dispense flares. For others, a missile is ignored when distance times
            // skill factor exceeds 3704, so an Ace reacts within 3704 m, a Veteran within 7408 m
            // and an Average pilot within 14816 m. Only infrared missiles judged a threat trigger
            // flares.
            if (Ownship.ThreatWarning.Missiles.Count > 0)
            {
                if (Skill != PilotSkill.Rookie)
                {
                    foreach (var missile in Ownship.ThreatWarning.Missiles)
                    {
                        // Destroyed missiles can remain in the list as null entries.
                        if (missile == null)
                            continue;
                        float distance = Vector3.Distance(missile.transform.position, OwnPosition);
                        float skillFactor = 0;
                        switch (Skill)
                        {
                            case PilotSkill.Ace:
                                skillFactor = 1;
                                break;
                            case PilotSkill.Veteran:
                                skillFactor = 0.5f;
                                break;
                            case PilotSkill.Average:
                                skillFactor = 0.25f;
                                break;
                            default:
                                skillFactor = 0;
                                break;
                        }

                        if (distance * skillFactor > 3704)
                            continue;

                        if (missile.SeekerSignature == GuidanceType.Infrared)
                        {
                            if (ThreatWarning.IsMissileAThreat(missile, Ownship.Target))
                                dispenseFlares |= true;
                        }
                    }
                }
            }
            #endregion

            // Set after the behavior ran; an earlier write would be cleared by that behavior's
            // ResetAllInput.
            WeaponInput.IsFlareFiring = dispenseFlares;
            #endregion
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Integrates smoothed pitch G into AccumulatedG and lets it decay by the square root of
        /// its size per second, 1.5 times faster when positive. With multiplier 1, blackout rises
        /// from 0 at 17.5 to 1 at 35 and redout from 0 at -1 to 1 at -5. An AccumulatedG of 16
        /// decays about 6 per second, and 26.25 gives blackout 0.5.
        /// </summary>
        public void UpdateGForces(float deltaTime)
        {
            // Difficulty near zero turns both effects off and leaves AccumulatedG untouched.
            if (DifficultyGForcesMultiplier <= 0.001f)
            {
                Blackout = 0;
                Redout = 0;
                return;
            }

            float g_break_max_graylimit = 35 * DifficultyGForcesMultiplier;
            float g_break_max_redlimit = -5 * DifficultyGForcesMultiplier;

            AccumulatedG += Ownship.FlightStats.PitchGSmooth * deltaTime;
            float accDecay;
            if (AccumulatedG > 0)
            {
                accDecay = 1.5f * Mathf.Pow(Mathf.Abs(AccumulatedG), 0.5f);
            }
            else accDecay = Mathf.Pow(Mathf.Abs(AccumulatedG), 0.5f);

            AccumulatedG = Mathf.MoveTowards(AccumulatedG, 0, accDecay * deltaTime);

            if (AccumulatedG > 0)
            {
                Blackout = Mathf.InverseLerp(g_break_max_graylimit * 0.5f, g_break_max_graylimit, AccumulatedG);
                Redout = 0;
            }
            else
            {
                Blackout = 0;
                Redout = Mathf.InverseLerp(-1, g_break_max_redlimit, AccumulatedG);
            }
        }

        /// <summary>
        /// Clears all behaviors, then maps the mission type onto one starting behavior. When the
        /// pilot is in a flight, that behavior's completion ends the flight's active mission.
        /// MissionType.None leaves the pilot with no behavior started here.
        /// </summary>
        public void StartNewIndividualMission(IMission mission)
        {
            behaviors.Reset();

            switch (mission.Type)
            {
                case MissionType.Idle:
                    var missionIdle = mission as MissionIdle;
                    BehaviorIdleOrbit behaviorIdle = new BehaviorIdleOrbit(missionIdle.AltitudeM);
                    FlagAsMissionSuccess(behaviorIdle);
                    behaviors.StartNewBehavior(behaviorIdle);
                    break;

                case MissionType.FlyPath:
                    var MissionFlyPath = mission as MissionFlyPath;
                    var locations = MissionFlyPath.Waypoints;
                    // Waypoints are flown with lazy turns, which RunFlyWaypointsBehavior routes
                    // through ActionNavigateToPosition.
                    var behaviorflyPath = new BehaviorFlyWaypoints(locations, true, TurnStrength.Lazy);
                    FlagAsMissionSuccess(behaviorflyPath);
                    behaviors.StartNewBehavior(behaviorflyPath);
                    break;

                case MissionType.AttackAircraft:
                    var MissionAttackAircraft = mission as MissionAttackAircraft;
                    var missionTarget = MissionAttackAircraft.Target;
                    var behaviorTarget = new BehaviorDogfight(missionTarget);
                    FlagAsMissionSuccess(behaviorTarget);
                    behaviors.StartNewBehavior(behaviorTarget);
                    break;

                case MissionType.AttackFlight:
                    var missionAttackFlight = mission as MissionAttackFlight;
                    var flightTarget = missionAttackFlight.Target;
                    var behaviorFlightTarget = new BehaviorAttackFlight(flightTarget);
                    FlagAsMissionSuccess(behaviorFlightTarget);
                    behaviors.StartNewBehavior(behaviorFlightTarget);
                    break;

                case MissionType.InvestigatePoint:
                    var MissionInvestigatePoint = mission as MissionInvestigatePoint;
                    var point = MissionInvestigatePoint.FloatingWorldPosition;
                    var behaviorPoint = new BehaviorInvestigatePoint(point);
                    FlagAsMissionSuccess(behaviorPoint);
                    behaviors.StartNewBehavior(behaviorPoint);
                    break;
                case MissionType.CombatAirPatrol:
                    MissionCombatAirPatrol MissionAirPatrol = mission as MissionCombatAirPatrol;
                    float height = MissionAirPatrol.Altitude;
                    // The patrol uses the aircraft's own coalition, read from its Target
                    // component.
                    Coalition alliance = Ownship.Target.Coalition;
                    BehaviorCombatAirPatrol behaviorAirPatrol = new BehaviorCombatAirPatrol(height, alliance);
                    FlagAsMissionSuccess(behaviorAirPatrol);
                    behaviors.StartNewBehavior(behaviorAirPatrol);
                    break;

                case MissionType.None:
                    break;
                default:
                    Debug.LogError($"{Ownship.name}: No implementation for mission of type {mission.Type}!");
                    break;
            }

            if (ShowDebug)
                Debug.Log($"{Ownship.name}: Starting mission {mission.Type}.");
        }

        /// <summary>
        /// Energy is indicated airspeed placed between stall and corner speed. With stall 120 kt
        /// and corner 420 kt, the aircraft is low below 210 kt; IsEnergyOkay needs more than 270
        /// kt. Between the two neither check holds.
        /// </summary>
        public bool IsLowOnEnergy()
        {
            float indAspd = Ownship.FlightStats.IndicatedAirspeedKnots;
            float cornerAirspeed = Ownship.Data.GetCornerAirspeedKt();

            float energy = Mathf.InverseLerp(Ownship.GetStallSpeedKt(), cornerAirspeed, indAspd);
            return energy < 0.3f;
        }

        /// <summary>
        /// True only below stall speed; recovery in Update starts from this check.
        /// </summary>
        public bool IsDangerouslyLowOnEnergy()
        {
            return Ownship.FlightStats.IndicatedAirspeedKnots < Ownship.GetStallSpeedKt();
        }

        public bool IsEnergyOkay()
        {
            var indAspd = Ownship.FlightStats.IndicatedAirspeedKnots;
            var cornerAirspeed = Ownship.Data.GetCornerAirspeedKt();

            var energy = Mathf.InverseLerp(Ownship.GetStallSpeedKt(), cornerAirspeed, indAspd);
            return energy > 0.5f;
        }

        /// <summary>
        /// Sweeps a sphere of the given radius along the velocity direction for the distance
        /// covered in predictSeconds, and returns the terrain hit with a flag.
        /// </summary>
        private (bool, RaycastHit) IsInDangerOfCollision(float radius, float predictSeconds)
        {
            RaycastHit raycast = new RaycastHit();
            Vector3 origin = OwnPosition;
            Vector3 direction = OwnVelocity.normalized;
            float castDistance = OwnVelocity.magnitude * predictSeconds;

            bool hit = TerrainTools.PerformTerrainSpherecast(origin, direction, castDistance, radius, ref raycast);

            return (hit, raycast);
        }
        #endregion

        #region Behavior Implementation
        /// <summary>
        /// TimeElapsed is advanced before dispatch, so every duration check in the behaviors sees
        /// this frame's time. Cruise-type behaviors make non-leads fly formation; combat types run
        /// on every aircraft.
        /// </summary>
        private void RunStandardBehaviors(float deltaTime)
        {
            behaviors.ActiveBehavior.TimeElapsed += deltaTime;
            switch (ActiveBehaviorType)
            {
                #region Secondary Behaviors

                case BehaviorType.IdleOrbit:
                    if (!IsFlightLead)
                    {
                        RunFormationBehavior(deltaTime);
                    }
                    else
                    {
                        RunIdleOrbitBehavior(deltaTime);
                    }
                    break;

                case BehaviorType.FlyWaypoints:
                    if (!IsFlightLead)
                    {
                        RunFormationBehavior(deltaTime);
                    }
                    else
                    {
                        RunFlyWaypointsBehavior(deltaTime);
                    }
                    break;

                case BehaviorType.Pursuit:
                    RunPursuitBehavior(deltaTime);
                    break;

                case BehaviorType.Break:
                    RunBreakBehavior(deltaTime);
                    break;

                case BehaviorType.Straight:
                    RunStraightBehavior(deltaTime);
                    break;

                case BehaviorType.StrafeAirborne:
                    RunStrafeAirborneBehavior(deltaTime);
                    break;

                case BehaviorType.Dogfight:
                    RunDogfightBehavior();
                    break;

                case BehaviorType.AttackFlight:
                    RunAttackFlightBehavior();
                    break;

                case BehaviorType.InvestigatePoint:
                    if (!IsFlightLead)
                    {
                        RunFormationBehavior(deltaTime);
                    }
                    else
                    {
                        RunInvestigatePointBehavior(deltaTime);
                    }
                    break;
                case BehaviorType.CombatAirPatrol:
                    if (!IsFlightLead)
                    {
                        RunFormationBehavior(deltaTime);
                    }
                    else
                    {
                        RunCombatAirPatrolBehavior(deltaTime);
                    }
                    break;
                #endregion

                default:
                    Debug.LogError($"{Ownship.name}: No implementation for {ActiveBehaviorType}!");
                    break;
            }
        }


        /// <summary>
        /// Pilots outside a flight get no completion handler, so their behaviors finish without
        /// reporting a mission result.
        /// </summary>
        private void FlagAsMissionSuccess(Behavior behavior)
        {
            if (IsInFlight)
            {
                behavior.OnCompleted += Flight.CompleteActiveMission;
            }
        }

        /// <summary>
        /// Behaviors call this before writing inputs so that axes set by a previous behavior don't
        /// carry over.
        /// </summary>
        private void ResetAllInput()
        {
            FlightInput.Reset();
            WeaponInput.Reset();
        }

        /// <summary>
        /// Orbits at the behavior's altitude unless a 500 m sphere cast 10 s ahead meets terrain,
        /// in which case the orbit moves 500 m above the hit. ActionFlyOrbit also keeps it at least
        /// 300 m above the terrain ahead. Speed comes from the aircraft's default cruise, not from
        /// this pilot's tactics.
        /// </summary>
        private void RunIdleOrbitBehavior(float deltaTime)
        {
            var behaviorIdle = behaviors.ActiveBehavior as BehaviorIdleOrbit;

            // Raise orbit if there would be terrain clipping on the current altitude setting
            var (willCollide, hit) = IsInDangerOfCollision(500, 10);
            float targetOrbitAltitude = willCollide ? hit.point.y + 500 : behaviorIdle.TargetAltitudeMeters;

            var (targetPitch, targetRoll) = ActionFlyOrbit(targetOrbitAltitude, deltaTime);
            var targetThrottle = ActionFlySpeedKtWithoutAB(Ownship.Data.DefaultTactics.CruiseSpeedKt, false, deltaTime);

            ResetAllInput();
            FlightInput.Pitch = targetPitch;
            FlightInput.Roll = targetRoll;
            FlightInput.Throttle = targetThrottle;
        }

        private void RunFlyWaypointsBehavior(float deltaTime)
        {
            BehaviorFlyWaypoints behaviorFlyWaypoints = behaviors.ActiveBehavior as BehaviorFlyWaypoints;
            // A waypoint counts as reached within 750 m; reaching the last one ends the behavior.
            if (behaviorFlyWaypoints.IsWaypointReached(OwnPosition, 750))
            {
                if (behaviorFlyWaypoints.IsActiveWaypointTheLast())
                {
                    behaviors.FinishActiveBehavior();
                    return;
                }
                behaviorFlyWaypoints.SelectNextWaypoint();
            }

            Debug.DrawLine(OwnPosition, behaviorFlyWaypoints.GetActiveWaypointPosition(), Color.white);

            //compute desired inputs
            float targetPitch, targetYaw, targetRoll = targetPitch = targetYaw = 0;
            // An unknown turn strength leaves all three axes at zero.
            switch (behaviorFlyWaypoints.TurnStrength)
            {
                case TurnStrength.Lazy:
                    (targetPitch, targetYaw, targetRoll) = ActionNavigateToPosition(behaviorFlyWaypoints.GetActiveWaypointPosition(), deltaTime);
                    break;
                case TurnStrength.Hard:
                    (targetPitch, targetYaw, targetRoll) = ActionFlyToStaticPoint(behaviorFlyWaypoints.GetActiveWaypointPosition(), true, false, true, 0.8f, deltaTime);

                    break;
                default:
                    break;
            }
            ResetAllInput();
            FlightInput.Pitch = targetPitch;
            FlightInput.Yaw = targetYaw;
            FlightInput.Roll = targetRoll;
            FlightInput.Throttle = ActionFlySpeedKtWithoutAB(Tactics.CruiseSpeedKt, true, deltaTime);
        }

        /// <summary>
        /// Each frame it scans radar for enemies. A piloted enemy, or arrival within 2500 m of the
        /// point, ends the investigation, and an enemy also starts an attack mission for the
        /// flight. Until then it flies toward the point, held at least 1000 m above the terrain
        /// beneath it.
        /// </summary>
        private void RunInvestigatePointBehavior(float deltaTime)
        {
            BehaviorInvestigatePoint behaviorIP = ActiveBehavior as BehaviorInvestigatePoint;

            #region Logic for Immediate Dogfighting
            IMission missionIP = null;
            RulesOfEngagement.ClearWorkingList();
            foreach (var target in OwnRadar.DetectedTargets)
            {
                if (IsEnemyCoalition(target.Coalition))
                {
                    RulesOfEngagement.AddTargetForConsideration(target);
                }
            }

            if (RulesOfEngagement.GetListOfHighestPriorityTargets(ref workingTargetList))
            {
                int targetIndex = UnityEngine.Random.Range(0, workingTargetList.Count);
                Target nextTarget = workingTargetList[targetIndex];
                LockTarget(nextTarget);
                if (nextTarget.HasPilot)
                {

                    var uni = nextTarget.GetComponent<UniAircraft>();
                    missionIP = new MissionAttackFlight(uni.UniPilot.Flight);
                }
                else { Debug.LogError($"{Ownship.name}: Cannot attack this target type!"); }
            }
            #endregion

            // The behavior stores a world-space position; it is converted to Unity space before
            // any distance or terrain math.
            var worldPosition = behaviorIP.FloatingWorldPosition.ToUnitySpace();
            if (Vector3.Distance(worldPosition, OwnPosition) < 2500 || missionIP != null)
            {
                behaviors.FinishActiveBehavior();
                if (missionIP != null)
                {
                    Flight.StartNewMission(missionIP);
                }
            }
            else
            {
                var terrainHeight = TerrainTools.GetTerrainHeightAtPosition(worldPosition);
                worldPosition.y = Mathf.Max(worldPosition.y, terrainHeight + 1000);

                ResetAllInput();
                (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyToStaticPoint(worldPosition, true, false, true, 1, deltaTime);
                FlightInput.Throttle = ActionFlySpeedKtWithoutAB(Tactics.CruiseSpeedKt, true, deltaTime);
            }
        }

        private void RunFormationBehavior(float deltaTime)
        {
            ResetAllInput();

            // Jitter scales with indicated airspeed: none at or below 50 kt, full at 100 kt and
            // above; MinAGLFormation serves here as the upper speed bound.
            float jitterPower = Mathf.InverseLerp(50, MinAGLFormation, Ownship.FlightStats.IndicatedAirspeedKnots);
            // When the lead is landing, wingmen orbit at 500 m and 300 kt instead of following it
            // down.
            if (Flight.Lead.UniPilot.IsLanding)
            {
                FlightInput.Reset();
                (FlightInput.Pitch, FlightInput.Roll) = ActionFlyOrbit(500, deltaTime);
                FlightInput.Throttle = ActionFlySpeedKtWithoutAB(300, true, deltaTime);
            }
            else
            {
                FlightInput = ActionFlyFormation(deltaTime, jitterPower, true);
            }
        }

        /// <summary>
        /// Flies nothing itself and decides again each frame. It ends when the target is gone or
        /// the duration ran out. Low energy starts a 10 s speed-building straight run. A target
        /// slower than 50 triggers a strafe; otherwise it starts a 6 s pursuit with random turn
        /// power.
        /// </summary>
        private void RunDogfightBehavior()
        {
            BehaviorDogfight behaviorDogfight = ActiveBehavior as BehaviorDogfight;

            if (IsTargetDestroyed(behaviorDogfight.Target) || behaviorDogfight.IsDurationFinished())
            {
                UnlockTarget();
                behaviors.FinishActiveBehavior();
            }
            else if (IsLowOnEnergy())
            {
                var direction = OwnForward;
                var flatDirection = direction.normalized;
                flatDirection.y = 0;
                // The y value is replaced after normalizing, so a level forward (0,0,1) becomes
                // (0,-0.2,1) and then a dive of about 11 degrees.
                flatDirection.y = -0.2f;
                flatDirection.Normalize();

                behaviors.StartNewBehavior(new BehaviorStraight(flatDirection, 10, true));
            }
            else
            {
                var targetVelocity = behaviorDogfight.Target.Velocity;


                if (targetVelocity.magnitude < 50)
                {
                    // Strafe setup later compares distance against the behavior's
                    // TargetMinDistance, and the behavior ends once the target passes its minimum
                    // speed.
                    behaviors.StartNewBehavior(new BehaviorStrafeAirborne(behaviorDogfight.Target, Ownship.FireControl.Gun.MaxRange * 1.5f, 100));
                }
                else
                {
                    // Turn power ranges by skill are Rookie 0.5 to 0.6, Average 0.5 to 0.7,
                    // Veteran 0.6 to 0.8 and Ace 0.7 to 0.9. The pursuit uses the value as a clamp
                    // on its pitch command.
                    Func<PilotSkill, float> selectorLower = (skill) =>
                    {
                        switch (skill)
                        {
                            case PilotSkill.Rookie:
                                return 0.5f;
                            case PilotSkill.Average:
                                return 0.5f;
                            case PilotSkill.Veteran:
                                return 0.6f;
                            case PilotSkill.Ace:
                                return 0.7f;
                            default:
                                return 1;
                        }
                    };
                    Func<PilotSkill, float> selectorHigher = (skill) =>
                    {
                        switch (skill)
                        {
                            case PilotSkill.Rookie:
                                return 0.6f;
                            case PilotSkill.Average:
                                return 0.7f;
                            case PilotSkill.Veteran:
                                return IdleBankPower;
                            case PilotSkill.Ace:
                                return 0.9f;
                            default:
                                return 1;
                        }
                    };
                    float lower, higher;
                    lower = selectorLower(Skill);
                    higher = selectorHigher(Skill);

                    var tpow = UnityEngine.Random.Range(lower, higher);
                    behaviors.StartNewBehavior(new BehaviorPursuit(behaviorDogfight.Target, tpow, 6));
                }
            }
        }

        /// <summary>
        /// Picks a fresh random member every time it runs; when the dogfight on that member ends,
        /// this behavior runs again and may pick another.
        /// </summary>
        private void RunAttackFlightBehavior()
        {
            BehaviorAttackFlight behaviorAttackFlight = ActiveBehavior as BehaviorAttackFlight;

            if (IsFlightDestroyed(behaviorAttackFlight.Target))
            {
                behaviors.FinishActiveBehavior();
            }
            else
            {
                var nextTarget = behaviorAttackFlight.Target.GetRandomMember();
                LockTarget(nextTarget.Target);
                behaviors.StartNewBehavior(new BehaviorDogfight(nextTarget.Target));
            }
        }

        private void RunStraightBehavior(float deltaTime)
        {
            BehaviorStraight behaviorStraight = ActiveBehavior as BehaviorStraight;
            // The straight run ends when its time is up and always holds the given direction with
            // terrain avoidance and level turns.
            if (behaviorStraight.TimeElapsed > behaviorStraight.Duration)
            {
                behaviors.FinishActiveBehavior();
                return;
            }
            ResetAllInput();

            (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyInStaticDirection(behaviorStraight.Direction, true, false, true, 1, deltaTime);
            // Speed-building runs use full throttle and afterburner; other runs hold corner speed.
            if (behaviorStraight.IsForBuildingSpeed)
            {
                FlightInput.Throttle = 1;
                FlightInput.Afterburner = 1;
            }
            else
            {
                (FlightInput.Throttle, FlightInput.Afterburner) = ActionFlySpeedKtWithAB(Ownship.Data.GetCornerAirspeedKt(), true, deltaTime);
            }
        }

        /// <summary>
        /// Ends on duration or a destroyed target. A mid-air collision check comes first, then
        /// head-on and overtake checks that start breaks. Otherwise the pilot guns inside gun range
        /// or chases from outside it, and pitch is finally clamped to the behavior's turn power.
        /// </summary>
        private void RunPursuitBehavior(float deltaTime)
        {
            BehaviorPursuit behavior = ActiveBehavior as BehaviorPursuit;
            if (behavior.TimeElapsed > behavior.Duration || IsTargetDestroyed(behavior.Target))
            {
                behaviors.FinishActiveBehavior();
                return;
            }

            var detectionPos = OwnPosition;
            var detectionDir = OwnVelocity.normalized;
            float backDistance = Ownship.FlightStats.Speed;
            // The sphere starts one Speed length behind the aircraft and sweeps the same length
            // forward on the aircraft layer. The cast origin lies behind the nose, so contacts
            // right beside or ahead of the aircraft are still found.
            int collisions = Physics.SphereCastNonAlloc(detectionPos - (detectionDir * backDistance), Ownship.Data.MinCamDistance, detectionDir, raycastHits, Ownship.FlightStats.Speed, Constants.LayerIDs.Aircraft.Mask);
            if (collisions > 0)
            {
                for (int i = 0; i < collisions; i++)
                {
                    // The first hit on another rigidbody starts a 2 s break away from that body's
                    // center toward the contact point.
                    if (raycastHits[i].rigidbody != Ownship.Rigidbody && raycastHits[i].rigidbody != null)
                    {
                        behaviors.StartNewBehavior(new BehaviorBreak(raycastHits[i].point - raycastHits[i].rigidbody.position, 2f, false));
                        return;
                    }
                }
            }


            // With a 1000 m gun, dLead is 330 m (the hold distance) and dRip is 100 m (the merge
            // zone). angleTargetForward near 0 means the two noses point at each other; above 145
            // it means both point the same way.
            float dMax, dLead, dRip, angleTargetForward, targetDistance, angleBehind;
            targetDistance = Vector3.Distance(OwnPosition, behavior.Target.Position);
            dMax = Ownship.FireControl.Gun != null ? Ownship.FireControl.Gun.MaxRange : 1000f;
            dLead = dMax * BurstTimeRookie;
            dRip = dMax * 0.1f;
            angleTargetForward = Vector3.Angle(-OwnForward, behavior.Target.transform.forward);
            var deltaV = behavior.Target.Velocity - OwnVelocity;
            var rel_Velocity_Diff = deltaV.magnitude;

            // Head-on inside gun range with a relative speed above 200 starts a 2 s break away
            // from the target, with 75 m of random offset so the direction is not purely opposite.
            if (angleTargetForward < 5 && targetDistance < dMax)
            {
                if (rel_Velocity_Diff > MinAGLNavigation) // Anti Ram and crossing defender 
                {
                    Vector3 breakDir = OwnPosition - behavior.Target.Position + (UnityEngine.Random.onUnitSphere * 75);//If colliding, do a snap roll

                    behaviors.StartNewBehavior(new BehaviorBreak(breakDir, 2, true));
                    return;
                }
            }
            else if (angleTargetForward > 145 && targetDistance < dRip && rel_Velocity_Diff > 50)
            {
                // Vertical Turn
                Vector3 breakDir = Vector3.RotateTowards(OwnForward, Vector3.up, 2578.31f, 2); //Pull up like there's no tomorrow!

                // RotateTowards with so large an angle turns the whole way, so breakDir is
                // straight up.
                behaviors.StartNewBehavior(new BehaviorBreak(breakDir, 2, true));
                return;
            }

            // Inside the merge zone the break goes sideways, perpendicular to the line of sight in
            // the horizontal plane.
            if (targetDistance < dRip)
            {
                //avoid merge collision
                Vector3 breakDir = Vector3.Cross(behavior.Target.Position - OwnPosition, Vector3.up); //If colliding, do a snap roll

                behaviors.StartNewBehavior(new BehaviorBreak(breakDir, 3, false));
            }
            else if (targetDistance < dMax && Ownship.FireControl.Gun != null)
            {
                // fireDirection is the lead point in world space; it becomes the gun's aim-assist
                // target and is compared with the muzzle's forward. Fire needs the lead within 5
                // degrees and the target within (dMax + dLead) / 2, which is 665 m for a 1000 m
                // gun. It also needs the burst cycle to be on.
                ResetAllInput();
                // The gun is dereferenced here; this branch is taken only when there is a gun.
                var firePoint = Ownship.FireControl.Gun.GetFirePoint(0);
                Vector3 fireDirection = GunCalculator.ComputeGunLead(behavior.Target.Position, behavior.Target.Velocity, firePoint.position, OwnVelocity, Ownship.FireControl.Gun.MuzzleVelocity);
                Ownship.FireControl.Gun.UseAimAssist = true;
                Ownship.FireControl.Gun.TargetPosition = fireDirection;

                angleBehind = Vector3.Angle(behavior.Target.transform.forward, OwnForward); //target angle against my forward
                float angleAt = Vector3.Angle(fireDirection - firePoint.position, firePoint.forward);
                WeaponInput.IsFiring = angleAt < 5 && targetDistance <= (dMax + dLead) / 2 && IsGunBurstActive();
                // When both aircraft point the same way and the lead is near the nose, the pilot
                // also matches the target's roll; otherwise it turns hard, choosing randomly each
                // frame whether to prefer level turns.
                if (angleBehind < 30 && angleAt < 30)
                {
                    (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionPointNoseWithUp(fireDirection, behavior.Target.transform.up, true, deltaTime);
                    if (Mathf.Sin(Time.time * 30) > 0.5f)
                        Debug.DrawLine(fireDirection, firePoint.position, Color.red);
                }
                else
                {
                    (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyToStaticPoint(fireDirection, true, true, UnityEngine.Random.Range(0f, 1f) > 0.5f, 1, deltaTime);
                    Debug.DrawLine(fireDirection, firePoint.position, Color.red);
                }


                // Near the firing solution throttle holds the dLead distance; otherwise the pilot
                // keeps corner speed to turn.
                if (angleAt < 30)
                {
                    (FlightInput.Throttle, FlightInput.Afterburner, FlightInput.Brakes) = ActionKeepDistance(dLead, targetDistance, deltaTime);
                }
                else
                {
                    (FlightInput.Throttle, FlightInput.Afterburner) = ActionFlySpeedKtWithAB(Ownship.Data.GetCornerAirspeedKt(), true, deltaTime);
                }


            }
            else
            {
                //vulture along their path
                ResetAllInput();

                (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyToStaticPoint(behavior.Target.Position, true, false, true, 1, deltaTime);
                // Outside gun range or with no gun, the pilot flies straight at the target and
                // holds distance only once it is within 30 degrees ahead.
                if (Vector3.Angle(behavior.Target.Position - OwnPosition, OwnForward) < 30f)
                {
                    (FlightInput.Throttle, FlightInput.Afterburner, FlightInput.Brakes) = ActionKeepDistance(dLead, targetDistance, deltaTime);
                }
                else
                {
                    (FlightInput.Throttle, FlightInput.Afterburner) = ActionFlySpeedKtWithAB(Ownship.Data.GetCornerAirspeedKt(), true, deltaTime);
                }
            }
            // The clamp also runs on the gun and chase branches, limiting pitch to the skill-based
            // turn power chosen by the dogfight.
            FlightInput.Pitch = Mathf.Clamp(FlightInput.Pitch, -behavior.TurnPower, behavior.TurnPower);
            return;
        }

        /// <summary>
        /// Ends once the velocity is within 5 degrees of the break direction or MaxDuration has
        /// passed. Until then it steers along that direction at corner speed, using brakes when the
        /// speed PID asks for less than idle.
        /// </summary>
        private void RunBreakBehavior(float deltaTime)
        {
            BehaviorBreak behaviorBreak = ActiveBehavior as BehaviorBreak;
            var angleMatched = Vector3.Angle(OwnVelocity, behaviorBreak.BreakDirection) < 5;
            if (angleMatched || behaviorBreak.TimeElapsed > behaviorBreak.MaxDuration)
            {
                behaviors.FinishActiveBehavior();
                return;
            }

            ResetAllInput();
            (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyInStaticDirection(behaviorBreak.BreakDirection, true, false, true, 1, deltaTime);
            (FlightInput.Throttle, FlightInput.Afterburner, FlightInput.Brakes) = ActionFlySpeedKtWithABAndBrake(Ownship.Data.GetCornerAirspeedKt(), true, deltaTime);
        }

        /// <summary>
        /// Runs Setup, then Ingress, then Egress. The run ends if the target is destroyed, exceeds
        /// the behavior's minimum speed, or egress has lasted more than 5 s.
        /// </summary>
        private void RunStrafeAirborneBehavior(float deltaTime)
        {
            BehaviorStrafeAirborne behaviorStrafe = ActiveBehavior as BehaviorStrafeAirborne;

            if (IsTargetDestroyed(behaviorStrafe.Target) || behaviorStrafe.IsTargetOverMinSpeed() || behaviorStrafe.EgressElapsedTime > 5)
            {
                behaviors.FinishActiveBehavior();
            }
            else
            {
                var distanceToTarget = Vector3.Distance(behaviorStrafe.Target.Position, OwnPosition);
                if (behaviorStrafe.State == StrafeState.Setup)
                {
                    ResetAllInput();
                    //go get max distance

                    var directionOnStrafeStart = OwnPosition - behaviorStrafe.Target.Position;
                    var directionOnStrafeStartFlat = directionOnStrafeStart.normalized;
                    // Setup flies directly away from the target with a slight climb until distance
                    // exceeds TargetMinDistance.
                    directionOnStrafeStartFlat.y = 0.1f;
                    directionOnStrafeStartFlat.Normalize();
                    (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyInStaticDirection(directionOnStrafeStartFlat, true, false, true, 1, deltaTime);
                    (FlightInput.Throttle, FlightInput.Afterburner) = ActionFlySpeedKtWithAB(Ownship.Data.GetCornerAirspeedKt(), true, deltaTime);

                    if (distanceToTarget > behaviorStrafe.TargetMinDistance)
                    {
                        behaviorStrafe.State = StrafeState.Ingress;
                    }
                }
                else if (behaviorStrafe.State == StrafeState.Ingress)
                {
                    ResetAllInput();

                    var gunRange = Ownship.FireControl.Gun.MaxRange;
                    var firePoint = Ownship.FireControl.Gun.GetFirePoint(0);
                    Vector3 fireDirection = GunCalculator.ComputeGunLead(behaviorStrafe.Target.Position, behaviorStrafe.Target.Velocity, firePoint.position, OwnVelocity, Ownship.FireControl.Gun.MuzzleVelocity);
                    Ownship.FireControl.Gun.UseAimAssist = true;
                    Ownship.FireControl.Gun.TargetPosition = fireDirection;

                    var angleAt = Vector3.Angle(fireDirection - firePoint.position, firePoint.forward);
                    // Fires only with the lead within 5 degrees and inside 75% of gun range.
                    WeaponInput.IsFiring = angleAt < 5 && distanceToTarget < (gunRange * 0.75f);

                    (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyToStaticPoint(fireDirection, true, false, true, 1, deltaTime);
                    (FlightInput.Throttle, FlightInput.Afterburner) = ActionFlySpeedKtWithAB(Ownship.Data.GetCornerAirspeedKt(), true, deltaTime);

                    // At a quarter of gun range the pilot pulls off. The heading toward the target
                    // is flattened and turned by a random whole number of degrees from -45 to 44
                    // (the int overload excludes 45), then given a climb component.
                    if (distanceToTarget < gunRange * 0.25f)
                    {
                        var directionOnStrafeEnd = behaviorStrafe.Target.Position - OwnPosition;
                        directionOnStrafeEnd.y = 0;
                        directionOnStrafeEnd.Normalize();

                        directionOnStrafeEnd = Quaternion.AngleAxis(UnityEngine.Random.Range(-45, 45), Vector3.up) * directionOnStrafeEnd;
                        directionOnStrafeEnd.y = 0.2f;
                        directionOnStrafeEnd.Normalize();
                        behaviorStrafe.EgressDirection = directionOnStrafeEnd;
                        behaviorStrafe.State = StrafeState.Egress;
                    }
                }
                else if (behaviorStrafe.State == StrafeState.Egress)
                {
                    // The egress timer is advanced only here, so the 5 s exit condition counts
                    // from the pull-off.
                    behaviorStrafe.EgressElapsedTime += deltaTime;
                    ResetAllInput();

                    (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionFlyInStaticDirection(behaviorStrafe.EgressDirection, true, false, true, 1, deltaTime);
                    (FlightInput.Throttle, FlightInput.Afterburner) = ActionFlySpeedKtWithAB(Ownship.Data.GetCornerAirspeedKt(), true, deltaTime);
                }
            }
        }

        /// <summary>
        /// Flies toward the behavior's current patrol point and picks a new one within 1500 m.
        /// Steering uses the lazy navigation helper at the pilot's cruise speed.
        /// </summary>
        private void RunCombatAirPatrolBehavior(float deltaTime)
        {
            ResetAllInput();
            BehaviorCombatAirPatrol behaviorAirPatrol = ActiveBehavior as BehaviorCombatAirPatrol;

            var pos = behaviorAirPatrol.GetTargetPosition();
            if (Vector3.Distance(pos, OwnPosition) < 1500) // 1.5Km or less form the wp, pick a new one
            {
                behaviorAirPatrol.PickNewCAPTarget();
                pos = behaviorAirPatrol.GetTargetPosition();
            }

            (FlightInput.Pitch, FlightInput.Yaw, FlightInput.Roll) = ActionNavigateToPosition(pos, deltaTime);
            FlightInput.Throttle = ActionFlySpeedKtWithoutAB(Tactics.CruiseSpeedKt, true, deltaTime);
        }
        #endregion

        #region Lower Level Behaviors

        /// <summary>
        /// The speed fed to the PID is floored at 1.2 times clean stall speed, so with a 130 kt
        /// stall the PID never sees less than 156 kt. The throttle output is clamped to 0 to 1.
        /// </summary>
        private float ActionFlySpeedKtWithoutAB(float targetSpeedKt, bool useIndicatedSpeed, float deltaTime)
        {
            float speed = useIndicatedSpeed ? Ownship.FlightStats.IndicatedAirspeedKnots : Ownship.FlightStats.TrueAirspeedKnots;
            speed = Mathf.Max(speed, Ownship.Data.Physics.StallSpeedCleanKt * 1.2f);

            float throttle = pids.UpdateThrottle(targetSpeedKt, speed, deltaTime);

            return Mathf.Clamp01(throttle);
        }

        private (float, float) ActionFlySpeedKtWithAB(float targetSpeedKt, bool useIndicatedSpeed, float deltaTime)
        {
            float speed = useIndicatedSpeed ? Ownship.FlightStats.IndicatedAirspeedKnots : Ownship.FlightStats.TrueAirspeedKnots;
            speed = Mathf.Max(speed, Ownship.Data.Physics.StallSpeedCleanKt * 1.2f);

            float throttle = pids.UpdateThrottle(targetSpeedKt, speed, deltaTime);
            // Raw PID output above 1 becomes afterburner: 1 gives 0, 3 gives 0.5, 5 gives 1.
            float afterburner = Falcon.Utilities.Maths.Remap(1, 5, 0, 1, throttle);

            return (Mathf.Clamp01(throttle), afterburner);
        }

        private (float, float, float) ActionFlySpeedKtWithABAndBrake(float targetSpeedKt, bool useIndicatedSpeed, float deltaTime)
        {
            float speed = useIndicatedSpeed ? Ownship.FlightStats.IndicatedAirspeedKnots : Ownship.FlightStats.TrueAirspeedKnots;
            speed = Mathf.Max(speed, Ownship.Data.Physics.StallSpeedCleanKt * 1.2f);

            float throttle = pids.UpdateThrottle(targetSpeedKt, speed, deltaTime);
            float afterburner = Falcon.Utilities.Maths.Remap(1, 5, 0, 1, throttle);
            // A negative raw output becomes brake, so -0.4 gives 0.4 brake while throttle clamps
            // to 0.
            float brake = throttle < 0 ? Mathf.Abs(throttle) : 0;

            return (Mathf.Clamp01(throttle), afterburner, brake);
        }

        private (float, float, float) ActionKeepDistance(float targetDistance, float currentDistance, float deltaTime)
        {
            //We need to keep our distance
            float throttle = pids.UpdateFormationThrottle(targetDistance, currentDistance, deltaTime);
            // Negated so that being farther than the target distance pushes the output up. Brake
            // ramps from 0 at -0.5 to 1 at -2, so a value of -1.25 gives 0.5 brake.
            throttle *= -1;
            var brake = Falcon.Utilities.Maths.Remap(FormationMinThrottle, -2f, 0, 1, throttle);
            var reheat = Falcon.Utilities.Maths.Remap(1, 5, 0, 1, throttle);

            return (Mathf.Clamp01(throttle), reheat, brake);
        }

        /// <summary>
        /// Raises the requested altitude to 300 m above the terrain under the point 10 s ahead of
        /// horizontal velocity. An altitude error of ±50 m maps to a climb target of ±0.1, minus
        /// the current climb component; 25 m low while level gives 0.05. Roll holds the right
        /// wing's height at 0.8 for a steady bank.
        /// </summary>
        private (float, float) ActionFlyOrbit(float targetAltitude, float deltaTime)
        {
            var velocityFlat = new Vector3(OwnVelocity.x, 0, OwnVelocity.z);
            var forwardMinCheckPoint = OwnPosition + (velocityFlat * 10);

            var terrainHeight = TerrainTools.GetTerrainHeightAtPosition(forwardMinCheckPoint) + 300;
            targetAltitude = Mathf.Max(targetAltitude, terrainHeight);

            float altitudeDifference = targetAltitude - OwnPosition.y;
            float targetPitch = Falcon.Utilities.Maths.Remap(-50, 50, -0.1f, 0.1f, altitudeDifference) - OwnVelocity.normalized.y;
            float pitch = pids.UpdatePitch(0, targetPitch, deltaTime);
            float roll = pids.UpdateRoll(OwnTransform.right.y, 0.8f, deltaTime);

            return (pitch, roll);
        }

        /// <summary>
        /// Adds up to 10 m of Perlin jitter to the slot offset and places the point 300 m ahead of
        /// the slot. The point is held at least 100 m above terrain, and the lead's afterburner
        /// setting is copied.
        /// </summary>
        private FlightInput ActionFlyFormation(float deltaTime, float jitterPower, bool horizonStabilized)
        {
            Vector3 formationOffset = UniFlight.GetFormationOffset(FormationIndex);
            formationOffset += Perlin.NoiseVec3(seed, Time.time / 20) * 10 * jitterPower;

            UniAircraft lead = Flight.Lead;

            Vector3 targetPoint = Vector3.zero;
            if (horizonStabilized)
            {
                var forwardFlat = lead.transform.forward.normalized;
                // LookRotation with world up keeps the slot frame from rolling with the lead,
                // though it still pitches with the lead's forward.
                Matrix4x4 matrix = Matrix4x4.TRS(lead.transform.position, Quaternion.LookRotation(forwardFlat, Vector3.up), Vector3.one);
                targetPoint = matrix.MultiplyPoint(formationOffset + (Vector3.forward * FormationLeadOffset));
            }
            else
            {
                targetPoint = lead.transform.TransformPoint(formationOffset + (Vector3.forward * FormationLeadOffset));
            }

            var terrainHeight = TerrainTools.GetTerrainHeightAtPosition(targetPoint);
            targetPoint.y = Mathf.Max(targetPoint.y, terrainHeight + MinAGLFormation);

            FlightInput input = ActionFlyFormationPoint(targetPoint, lead.transform.up, deltaTime);
            input.Afterburner = lead.FlightControls.Afterburner;
            return input;
        }

        /// <summary>
        /// Far from the point (more than 450 m ahead or 300 m off sideways or vertically), the
        /// pilot flies to it with the full steering helper; closer, small PIDs center it and match
        /// the lead's up. The throttle PID keeps the point 300 m ahead, which puts the aircraft on
        /// its slot. Brakes ramp from raw output -1 to -2.
        /// </summary>
        private FlightInput ActionFlyFormationPoint(Vector3 worldPosition, Vector3 upDirection, float deltaTime)
        {
            Vector3 input = OwnTransform.InverseTransformPoint(worldPosition);
            Vector3 direction = input.normalized;
            bool directionMatters = input.z > 450 || Mathf.Abs(input.x) > 300 || Mathf.Abs(input.y) > 300;

            FlightInput flightInput = new FlightInput(true);
            if (directionMatters)
            {
                (flightInput.Pitch, flightInput.Yaw, flightInput.Roll) = ActionFlyToStaticPoint(worldPosition, true, false, true, 1, deltaTime);
            }
            else
            {
                var upVectorInput = OwnTransform.InverseTransformDirection(upDirection);
                flightInput.Pitch = pids.UpdatePitch(0, direction.y, deltaTime);
                flightInput.Yaw = pids.UpdateYaw(0, direction.x, deltaTime);

                flightInput.Roll = pids.UpdateRoll(0, -upVectorInput.x, deltaTime);
            }

            float throttle = pids.UpdateFormationThrottle(-FormationLeadOffset, -input.z, deltaTime);
            flightInput.Throttle = Mathf.Clamp(throttle, FormationMinThrottle, FormationMaxThrottle);
            flightInput.Brakes = Falcon.Utilities.Maths.Remap(-1f, -2f, 0, 1, throttle);

            return flightInput;
        }

        /// <summary>
        /// Raycasts toward the target up to ten times ground speed, capped at 1000 m. A hit sends
        /// the aircraft toward 300 m above the hit point. Otherwise it centers the target and rolls
        /// to match the given up vector; r and y hold the yaw and roll outputs, returned in that
        /// order.
        /// </summary>
        private (float, float, float) ActionPointNoseWithUp(Vector3 worldPosition, Vector3 up, bool avoidTerrain, float deltaTime)
        {
            //Predict +ve collide and adjust course
            var diff = worldPosition - OwnPosition;
            bool willCollide = false;
            if (avoidTerrain)
            {
                var maxDistance = Mathf.Min(Ownship.FlightStats.GroundSpeed * 10, 1000);
                willCollide = TerrainTools.PerformTerrainRaycast(OwnPosition, diff, maxDistance, ref raycastHit);
            }
            if (willCollide)
            {
                var point = raycastHit.point;
                point.y += 300;
                diff = point - OwnPosition;
                Debug.DrawLine(OwnPosition, point, Color.blue);
                return ActionFlyInStaticDirection(diff, false, false, false, 1, deltaTime);
            }
            var input = OwnTransform.InverseTransformPoint(worldPosition);
            var direction = input.normalized;
            var upVectorInput = OwnTransform.InverseTransformDirection(up);

            var p = pids.UpdatePitch(0, direction.y, deltaTime);
            var r = pids.UpdateYaw(0, direction.x, deltaTime);
            var y = pids.UpdateRoll(0, -upVectorInput.x, deltaTime);

            float blackoutGFactor = willCollide ? 1 : InverseBlackout;
            float pitchMultiplier = willCollide ? 2 : 1;
            return (p * blackoutGFactor * pitchMultiplier, r, y);
        }

        /// <summary>
        /// With terrain avoidance, the point is first raised to 300 m above the terrain beneath it.
        /// </summary>
        private (float pitch, float yaw, float roll) ActionFlyToStaticPoint(Vector3 targetPoint, bool avoidTerrain, bool useAggressiveTurns, bool preferLevelTurn, float maxPitchPower, float deltaTime)
        {
            if (avoidTerrain)
            {
                var terrainHeight = TerrainTools.GetTerrainHeightAtPosition(targetPoint);

                targetPoint.y = Mathf.Max(targetPoint.y, terrainHeight + MinAGLFlyTo);
                if (terrainHeight + MinAGLFlyTo > targetPoint.y)
                {
                    Debug.DrawLine(OwnPosition, targetPoint, Color.blue);
                }
            }
            var relative = targetPoint - OwnPosition;
            return ActionFlyInStaticDirection(relative, avoidTerrain, useAggressiveTurns, preferLevelTurn, maxPitchPower, deltaTime);
        }

        /// <summary>
        /// Steering is measured in a frame built from the velocity, not the nose. With
        /// preferLevelTurn and the target behind, a detour replaces a straight pull back. Terrain
        /// raycasts along the desired path (ten times Speed) and the velocity (five times Speed)
        /// retarget 300 m above any hit; a hit doubles pitch and ignores blackout.
        /// </summary>
        private (float pitch, float yaw, float roll) ActionFlyInStaticDirection(Vector3 targetDirection, bool avoidTerrain, bool useAggressiveTurns, bool preferLevelTurn, float maxPitchPower, float deltaTime)
        {
            Matrix4x4 worldToAircraftSpace = Matrix4x4.TRS(OwnPosition, Quaternion.LookRotation(OwnVelocity, OwnUp), Vector3.one);

            if (preferLevelTurn)
            {
                var input = OwnTransform.InverseTransformDirection(targetDirection);
                input.Normalize();
                // The detour point is 1000 m along the forward axis turned 70 degrees toward the
                // target's side. Its height comes from a third of the target's elevation plus an
                // offset: 0.15 above pitch power 0.8, 0.25 above 0.7, 0.45 above 0.6 and 0.65
                // otherwise.
                if (input.z < 0)
                {
                    var altitudeNormal = targetDirection.normalized;
                    var forwardMod = OwnForward;
                    float horizon_offset;
                    if (maxPitchPower > IdleBankPower)
                    {
                        horizon_offset = 0.15f;
                    }
                    else if (maxPitchPower > 0.7f)
                    {
                        horizon_offset = 0.25f;
                    }
                    else if (maxPitchPower > 0.6f)
                    {
                        horizon_offset = 0.45f;
                    }
                    else
                    {
                        horizon_offset = 0.65f;
                    }
                    forwardMod.y = altitudeNormal.y / 3 + horizon_offset;



                    var angleDiff = Vector3.SignedAngle(forwardMod, targetDirection, Vector3.up);
                    var turnTolerance = 70; // We want to turn this many degrees away from the enemy to avoid overshoot

                    Vector3 turnDustination = Quaternion.AngleAxis(turnTolerance * Mathf.Sign(angleDiff), Vector3.up) * forwardMod;
                    turnDustination *= 1000;

                    Vector3 alternateTarget = OwnPosition + turnDustination;
                    var terrainHeight = TerrainTools.GetTerrainHeightAtPosition(alternateTarget);
                    alternateTarget.y = Mathf.Max(alternateTarget.y, terrainHeight + MinAGLFlyTo);

                    targetDirection = alternateTarget - OwnPosition;
                    Debug.DrawLine(OwnPosition, alternateTarget, Color.green);
                }
            }
            //Predict collide and adjust course
            var relative = targetDirection;
            RaycastHit raycast = new RaycastHit();
            bool willCollide = false;
            if (avoidTerrain)
            {
                var maxDistance = Ownship.FlightStats.Speed * 10;
                willCollide = TerrainTools.PerformTerrainRaycast(OwnPosition, relative, maxDistance, ref raycast);

                Vector3 point = Vector3.zero;
                if (willCollide)
                {
                    point = raycast.point;
                    point.y += 300;
                    relative = point - OwnPosition;
                }
                else
                {
                    var direction = OwnVelocity.normalized;
                    var maxDistanceVel = Ownship.FlightStats.Speed * 5;
                    willCollide = TerrainTools.PerformTerrainRaycast(OwnPosition, direction, maxDistanceVel, ref raycast);

                    if (willCollide)
                    {
                        point = raycast.point;
                        point.y += 300;
                        relative = point - OwnPosition;
                    }
                }

                if (willCollide)
                    Debug.DrawLine(OwnPosition, point, Color.blue);
            }


            var fixedRelative = worldToAircraftSpace.inverse.MultiplyVector(relative);
            var direction2 = fixedRelative;
            direction2.Normalize();

            float roll = pids.UpdateRoll(0, -direction2.x, deltaTime);
            // Despite its name this value is a wings-level roll command; final roll blends between
            // it and rolling toward the target.
            float yaw = pids.UpdateWingsLevel(0, -OwnTransform.right.y, deltaTime);

            //Pull gs on hard breaks, gentler on small
            float dot = Vector3.Angle(direction2, Vector3.forward);
            float dotIdeal = Mathf.Pow(dot, 2);
            float turnCertainty = useAggressiveTurns ? 2 : 10;
            // dot is an angle in degrees, so squaring it saturates quickly. A 2 degree error gives
            // 4/10 = 0.4 of target roll normally, and full target roll from about 3.2 degrees, or
            // 1.4 degrees with aggressive turns.
            float interp = Mathf.InverseLerp(0, turnCertainty, dotIdeal);

            float pitch = pids.UpdatePitch(0, direction2.y, deltaTime);
            float rudder = pids.UpdateYaw(0, direction2.x, deltaTime);

            float roll_final = Mathf.Lerp(yaw, roll, interp);

            float blackoutGFactor = willCollide ? 1 : InverseBlackout;
            float pitchMultiplier = willCollide ? 2 : 1;

            return (Mathf.Clamp(pitch, -maxPitchPower, maxPitchPower) * blackoutGFactor * pitchMultiplier, rudder, roll_final);
        }

        /// <summary>
        /// Raycasts toward the target up to ten times ground speed, capped at 1000 m. If clear and
        /// the target is more than 15 degrees off the nose, it checks again with the uncapped
        /// ten-times-Speed distance. A hit sends the aircraft toward 300 m above the hit. Otherwise
        /// it banks toward the target's bearing and climbs or descends, with no yaw.
        /// </summary>
        private (float pitch, float yaw, float roll) ActionNavigateToPosition(Vector3 targetPoint, float deltaTime)
        {
            var maxDistance = Mathf.Min(Ownship.FlightStats.GroundSpeed * 10, 1000);
            var difference = targetPoint - OwnPosition;
            bool willCollide = TerrainTools.PerformTerrainRaycast(OwnPosition, difference, maxDistance, ref raycastHit);
            float angleToTarget = Vector3.Angle(OwnForward, difference);
            if (!willCollide && angleToTarget > 15)
            {
                var maxDistance2 = Ownship.FlightStats.Speed * 10;

                willCollide = TerrainTools.PerformTerrainRaycast(OwnPosition, difference, maxDistance2, ref raycastHit);
            }

            if (willCollide)
            {
                var point = raycastHit.point;
                point.y += 300;
                difference = point - OwnPosition;
                Debug.DrawLine(OwnPosition, point, Color.blue);
                return ActionFlyInStaticDirection(difference, false, false, false, 1, deltaTime);
            }


            Vector3 targetPointYFixed = targetPoint;
            targetPointYFixed.y = 0;

            Vector3 ownPointYFixed = OwnPosition;
            ownPointYFixed.y = 0;

            Vector3 ownDirection = OwnVelocity;
            ownDirection.y = 0;
            float angleTarget = Vector3.SignedAngle(targetPointYFixed - ownPointYFixed, ownDirection, Vector3.up);
            // A bearing error of ±10 degrees maps to ±0.97 roll, so 5 degrees asks for about
            // 0.485.
            float targetRoll = Falcon.Utilities.Maths.Remap(-10, 10, -0.97f, 0.97f, angleTarget);

            // Try to stale altitude
            float targetMinAltitude = TerrainTools.GetTerrainHeightAtPosition(OwnPosition) + MinAGLNavigation;
            // The altitude target is kept at least 200 m above the terrain under the aircraft
            // itself, not under the target point.
            targetPoint.y = Mathf.Max(targetMinAltitude, targetPoint.y);

            // Pitch towards target altitude
            float altitudeDifference = targetPoint.y - OwnPosition.y;
            float targetPitch = Falcon.Utilities.Maths.Remap(-50, 50, -0.1f, 0.1f, altitudeDifference) - OwnVelocity.normalized.y;

            float pitch = pids.UpdatePitch(0, targetPitch, deltaTime);
            float roll = pids.UpdateRoll(OwnTransform.right.y, targetRoll, deltaTime);
            return (pitch, 0, roll);
        }
        #endregion

        #region Safety

        /// <summary>
        /// Neutral is never an enemy; any other coalition that differs from the aircraft's own
        /// counts as one.
        /// </summary>
        private bool IsEnemyCoalition(Coalition coalition)
        {
            if (coalition == Coalition.Neutral)
                return false;
            return coalition != Ownship.Target.Coalition;
        }

        private bool IsTargetDestroyed(Target target)
        {
            // Critical HP counts as destroyed, so behaviors drop such targets before they die.
            return target == null || target.IsDestroyed || target.IsCriticalHP;
        }

        private bool IsFlightDestroyed(UniFlight flight)
        {
            // A flight with no members counts as destroyed.
            return flight == null || flight.IsDestroyed || flight.FlightSize == 0;
        }
        /// <summary>
        /// Fires while a 3 s sine, offset by seed, stays at or below a cutoff of Lerp(-1, 1,
        /// burstTime / 3). A Veteran gets a cutoff of -0.33, firing about 1.2 s per cycle. An Ace
        /// gets 0.33, about 1.8 s, and a Rookie gets about -0.78, about 0.64 s. Average uses the
        /// Veteran time.
        /// </summary>
        private bool IsGunBurstActive()
        {
            float burstTime;
            switch (Skill)
            {
                case PilotSkill.Rookie:
                    burstTime = BurstTimeRookie;
                    break;
                case PilotSkill.Average:
                    burstTime = BurstTimeVeteran;
                    break;
                case PilotSkill.Veteran:
                    burstTime = BurstTimeVeteran;
                    break;
                case PilotSkill.Ace:
                    burstTime = BurstTimeAce;
                    break;
                default:
                    burstTime = BurstTimeVeteran;
                    break;
            }

            float burstInterval = 2 * Mathf.PI / BurstLength;
            float burstCutoff = Mathf.Lerp(-1, 1, burstTime / (BurstLength));
            return Mathf.Sin(Time.time * burstInterval + seed) <= burstCutoff;
        }
        #endregion
    }
}
