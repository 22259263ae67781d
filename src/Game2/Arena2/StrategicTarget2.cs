/*
 * A capturable map target that owns a set of critical buildings, periodically spawns vehicle
 * formations for its faction, and can launch defensive flights. Each enabled target registers
 * itself in static lists used for coalition queries, and a static flag set by StartArenaLogic and
 * StopArenaLogic gates all spawning. InitializeForArena applies mission data; after that, Update
 * counts down a spawn timer and spawns each permitted formation entry while the target is not
 * destroyed. While the target is enabled it listens for critical building destruction; once all
 * are destroyed it is marked disabled and raises OnAllCriticalBuildingsDestroyed, until
 * RestoreOwnedBuildings repairs them.
 */
using Falcon.Buildings;
using Falcon.Factions;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Falcon.UniversalAircraft.FlightSpawn;

namespace Falcon.Game2.Arena2
{
    public class StrategicTarget2 : MonoBehaviour
    {
        // STATIC

        public static List<StrategicTarget2> AllLoadedTarget = new();
        /// <summary>
        /// Keyed by GameObject name, so names must be unique among enabled targets: Dictionary.Add
        /// in OnEnable throws on a duplicate key.
        /// </summary>
        public static Dictionary<string, StrategicTarget2> AllLoadedTargetsByMapName = new();
        /// <summary>
        /// Shared scratch list cleared at the start of each query that fills it; its contents only
        /// hold until the next such query.
        /// </summary>
        private static List<StrategicTarget2> workingList = new();
        /// <summary>
        /// Gates Update on every target; it stays false until StartArenaLogic is called.
        /// </summary>
        public static bool IsArenaRunning { get; private set; } = false;

        // HEADERS

        [Header("References")]
        public StrategicTarget2Visual VisualsPrefab;

        [Header("Target")]
        public string DisplayName = "";
        /// <summary>
        /// World units: sets the visual disc size, and formations and airfield-less flights spawn
        /// up to half of it from the centre.
        /// </summary>
        public float Radius = 500;
        /// <summary>
        /// Neighbouring targets that the visual draws connecting lines toward.
        /// </summary>
        public List<StrategicTarget2> Links = new();
        public List<Building> CriticalBuildings = new();

        [Header("Gameplay")]
        public float FormationSpawnTime = 90;
        public int Strength = 100;
        public int StrengthMax = 100;
        public ArenaAirfield AirfieldData = new();
        /// <summary>
        /// Holds the mission data's own entry objects rather than copies, so their live-formation
        /// counts are tracked on the data itself.
        /// </summary>
        public List<StrategicFormationSpawn> OwnedFormations = new();
        /// <summary>
        /// Read by the visual to show capture text; nothing in this class changes it.
        /// </summary>
        public bool IsBeingCaptured = false;

        [Header("Attached Airfield")]
        public Airfield2 Airfield;

        public bool HasAirfield => Airfield != null;

        /// <summary>
        /// Raised once per change into the destroyed state, with this target as the argument.
        /// </summary>
        public Action<StrategicTarget2> OnAllCriticalBuildingsDestroyed;

        void OnDisable()
        {
            // Undoes OnEnable's registration and event subscriptions, so a disabled target is
            // neither found by queries nor notified of building destruction.
            AllLoadedTarget.Remove(this);
            AllLoadedTargetsByMapName.Remove(name);
            foreach (var critTarg in CriticalBuildings)
            {
                critTarg.OnDestroyed -= OnCriticalBuildingDestroyed;
            }
        }

        [Header("DEBUG")]
        public string DebugFaction = "USA";


        /// <summary>
        /// Counts down in Update; a wave spawns when it reaches zero or below.
        /// </summary>
        private float spawnCooldown = 0f;


        private void Awake()
        {
            // Starts at full strength; mission data can override this later in InitializeForArena.
            Strength = StrengthMax;
            // A non-empty debug faction gives the target an owner before any mission data is
            // applied.
            if (DebugFaction.Length > 0)
            {
                SetFaction(DebugFaction);
            }

            IsTargetArenaActive = false;
            // The visual is created as a child and bound to this target, which sizes its discs
            // from Radius.
            var visShape = Instantiate(VisualsPrefab, transform);
            visShape.SetNewTarget(this);
        }

        void OnEnable()
        {
            AllLoadedTarget.Add(this);
            AllLoadedTargetsByMapName.Add(name, this);
            // Handlers are added here and removed in OnDisable, so each enable and disable cycle
            // adds and removes one handler per building.
            foreach (var critTarg in CriticalBuildings)
            {
                critTarg.OnDestroyed += OnCriticalBuildingDestroyed;
            }
        }

        void Update()
        {
            if (!IsArenaRunning)
                return;

            // Without an owner there is no faction to look up formations in.
            if (Faction == null)
                return;

            spawnCooldown -= Time.deltaTime;

            // A destroyed target skips spawning, but the timer keeps counting down.
            if (spawnCooldown <= 0 && !IsTargetDestroyed)
            {
                foreach (var formation in OwnedFormations)
                {
                    // Faction-specific entries only spawn while the current owner's name matches.
                    if (formation.IsFactionSpecific && formation.Faction != Faction.Name)
                        continue;

                    if (formation.IsSpawnAllowed)
                    {
                        SpawnFormation(formation);
                    }
                }

                // The reset happens after the loop even if nothing spawned, so with
                // FormationSpawnTime 90 a wave is attempted every 90 seconds.
                spawnCooldown = FormationSpawnTime;
            }
        }

        public static void StartArenaLogic()
        {
            IsArenaRunning = true;
        }

        public static void StopArenaLogic()
        {
            IsArenaRunning = false;
        }

        public static void DisableAllTargets()
        {
            // Only clears the active flag, which hides the targets; spawning is controlled
            // separately by IsArenaRunning.
            foreach (var t in AllLoadedTarget)
            {
                t.IsTargetArenaActive = false;
            }
        }

        /// <summary>
        /// Linear scan over active targets of the coalition; returns null when none qualifies.
        /// </summary>
        public static StrategicTarget2 FindClosestStrategicTargetOfCoalition(Vector3 fromPosition, Coalition coalition)
        {
            float closestDistance = float.MaxValue;
            StrategicTarget2 closestTarg = null;
            foreach (var t in AllLoadedTarget)
            {
                if (t.IsTargetArenaActive && t.Coalition == coalition)
                {
                    var dist = Vector3.Distance(fromPosition, t.transform.position);
                    if (dist < closestDistance)
                    {
                        closestTarg = t;
                        closestDistance = dist;
                    }
                }
            }
            return closestTarg;
        }

        public static int GetCountOfTargetsWithCoalition(Coalition coalition)
        {
            workingList.Clear();
            foreach (var t in AllLoadedTarget)
            {
                // Unlike the closest-target query, this count includes targets whether or not they
                // are arena-active.
                if (t.Faction.Coalition == coalition)
                {
                    workingList.Add(t);
                }
            }
            return workingList.Count;
        }

        public static StrategicTarget2 GetRandomTargetWithCoalition(Coalition coalition, StrategicTarget2 exclude)
        {
            workingList.Clear();
            foreach (var t in AllLoadedTarget)
            {
                // Inactive targets can be picked too; the excluded target never is.
                if (t != exclude && t.Coalition == coalition)
                {
                    workingList.Add(t);
                }
            }
            if (workingList.Count <= 0)
                return null;

            // Random.Range with integer arguments excludes the upper bound, so any index from 0 to
            // Count - 1 can be picked.
            return workingList[UnityEngine.Random.Range(0, workingList.Count)];
        }

        public JFaction Faction { get; private set; }
        public Coalition Coalition => Faction.Coalition;

        public bool IsTargetDestroyed { get; private set; }
        public bool IsTargetArenaActive = false;

        public void InitializeForArena(ArenaStrategicTarget data)
        {
            // An empty display name falls back to the GameObject name.
            DisplayName = data.DisplayName.Length > 0 ? data.DisplayName : name;
            // Must come before SpawnFlight below, which reads Faction and Coalition.
            SetFaction(data.Faction);
            FormationSpawnTime = data.RespawnTimer;
            // Sets the wait before the first wave; later waves use FormationSpawnTime.
            spawnCooldown = data.RespawnDelay;
            Strength = data.Strength;
            StrengthMax = data.MaxStrength;
            OwnedFormations.Clear();
            foreach(var f in data.Formations)
            {
                OwnedFormations.Add(f);
            }
            foreach(var fl in data.Airfield.DefensiveFlights)
            {
                // Defensive flights spawn immediately, once per call.
                SpawnFlight(fl);
            }
            if(Airfield != null)
            {
                Airfield.DisplayName = data.DisplayName;
            }
        }


        void SpawnFlight(ArenaAirfieldFlight flightParams)
        {
            Vector3 spawnPos;
            Quaternion spawnRot;
            if (Airfield != null)
            {
                // With an airfield, flights start 100 units above the centre point of its first
                // runway, aligned with that runway.
                spawnPos = Airfield.Runways[0].GetCenterlinePoint();
                spawnPos.y += 100;
                spawnRot = Airfield.Runways[0].transform.rotation;
            }
            else
            {
                // Up to Radius / 2 off the target's centre, 1000 units above it.
                spawnPos = UnityEngine.Random.onUnitSphere;
                spawnPos *= Radius * .5f;
                spawnPos.y = 1000;
                spawnPos += transform.position;
                spawnRot = transform.rotation;
            }
            var spawnGroupName = flightParams.WingName.Length > 0 ? flightParams.WingName :  UniversalAircraft.FlightSpawn.GetGenericNameByCoalition(Coalition);

            MissionCombatAirPatrol missionObject;
            if (flightParams.Mission == MissionType.CombatAirPatrol)
            {
                // The patrol altitude is 1500 units above the target.
                missionObject = new MissionCombatAirPatrol(transform.position.y + 1500);
            }
            else
            {
                missionObject = new MissionCombatAirPatrol(transform.position.y + 1500);
            }

            var spawn = new FlightSpawn(spawnGroupName, flightParams.Aircraft, flightParams.Loadout, flightParams.Count, spawnPos, spawnRot, flightParams.Stance, ROEData.Fighter, flightParams.Skill, missionObject);
            UniAircraftLoader.SpawnFormation(spawn, Faction);
        }

        void SpawnFormation(StrategicFormationSpawn formation)
        {
            // onUnitSphere with y zeroed has a horizontal length of at most 1, so after scaling
            // the spawn lies within Radius/2 of the centre; for Radius 500 that is within 250
            // units.
            var spawnPos = UnityEngine.Random.onUnitSphere;
            spawnPos.y = 0;
            spawnPos *= Radius * .5f;
            spawnPos += transform.position;
            // The entry's Type is looked up by name in the current faction's formation list.
            var formationFaction = Faction.GetFormationByName(formation.Type);
            var spawnedFormation = Falcon.Vehicles.JVehicle.SpawnVehicleFormation(formationFaction.ShortName, formationFaction, Faction, spawnPos, transform.rotation);
            // Removing the formation on destruction keeps ActiveFormationCount current, so
            // IsSpawnAllowed lets a replacement spawn on a later wave.
            spawnedFormation.OnFormationDestroyed += (OnFormationDestroyedEvent _) =>
            {
                formation.SpawnedGroups.Remove(spawnedFormation);
            };
            formation.SpawnedGroups.Add(spawnedFormation);
            switch (formation.Role)
            {
                // Roles not listed leave the formation without orders.
                default:
                    break;
                case FormationRole.Capture:
                    spawnedFormation.CaptureAnyTarget();
                    break;
                case FormationRole.Defend:
                    spawnedFormation.DefendTarget(this);
                    break;
                case FormationRole.Hunt:
                    spawnedFormation.HuntForEnemies();
                    break;
                case FormationRole.None:
                    // Normalizing puts the move point on the ring at exactly Radius from the
                    // centre.
                    var movePos = UnityEngine.Random.onUnitSphere;
                    movePos.y = 0;
                    movePos = movePos.normalized * Radius;
                    movePos += transform.position;
                    spawnedFormation.MoveToPosition(movePos);
                    break;
            }
        }


        public void SetFaction(string factionName)
        {
            // Makes sure faction data is loaded before the lookup by name.
            FactionLoader.LoadFactionsSafe();
            Faction = FactionLoader.GetFactionByName(factionName);
            // Each critical building's Target component gets the new owner, so it is targeted as
            // that faction.
            foreach (var critTarg in CriticalBuildings)
            {
                var target = critTarg.GetComponent<Falcon.Targeting.Target>();
                target.SetFaction(Faction);
            }
        }

        void OnCriticalBuildingDestroyed(Building building)
        {
            // check if this is the last one
            int targetCount = GetCriticalTargetCount();
            // Recounting all buildings, instead of relying on this one event, keeps the check
            // correct whatever order the buildings fall in.
            int destroyedCount = GetCriticalTargetDestroyedCount();
            if(targetCount == destroyedCount)
            {
                // The flag guard lets the event and the message fire only once, until
                // RestoreOwnedBuildings clears it.
                if(!IsTargetDestroyed)
                {
                    // Zeroed so that once the target is restored, the next frame spawns a wave
                    // instead of waiting out the rest of the interval.
                    spawnCooldown = 0;
                    IsTargetDestroyed = true;
                    OnAllCriticalBuildingsDestroyed?.Invoke(this);
                    // The message appears only for targets that are shown in the current arena.
                    if (IsTargetArenaActive)
                    {
                        // Hex RGB of the faction colour, used in a rich-text tag around the name.
                        var facColorRGB = ColorUtility.ToHtmlStringRGB(Faction.Color);
                        Game2.UI.FlightMessages2.AddMessage($"<color=#{facColorRGB}>{DisplayName}</color> has been disabled.", Game2.UI.FlightMessageType.Mission, 5f);
                    }
                }     
            }
        }

        public int GetCriticalTargetCount()
        {
            return CriticalBuildings.Count;
        }

        public int GetCriticalTargetDestroyedCount()
        {
            int destroyedCount = 0;
            foreach (var b in CriticalBuildings)
            {
                if (b.IsDestroyed)
                    destroyedCount++;
            }
            return destroyedCount;
        }

        /// <summary>
        /// Average of each building's normalized HP, so two buildings at 1 and 0.5 give 0.75.
        /// </summary>
        public float GetCriticalTargetHPNormalized()
        {
            float hpSum = 0;
            int buildingCount = CriticalBuildings.Count;
            foreach(var building in CriticalBuildings)
            {
                hpSum += building.GetNormalizedHP();
            }
            return hpSum / buildingCount;
        }

        /// <summary>
        /// For example, 25 of 100 gives 0.25.
        /// </summary>
        public float StrengthNormalized => (float)Strength / (float)StrengthMax;

        /// <summary>
        /// Repairs every critical building and clears the destroyed flag, so spawning and the
        /// all-destroyed event can happen again.
        /// </summary>
        public void RestoreOwnedBuildings()
        {
            foreach (var building in CriticalBuildings)
            {
                building.GetComponent<Building>().RepairBuilding();
            }
            IsTargetDestroyed = false;
        }

        /// <summary>
        /// Also reapplies the current faction and marks each target important, whether it is being
        /// enabled or disabled.
        /// </summary>
        public void SetCriticalBuildingsTargetable(bool areTargetable)
        {
            foreach (var building in CriticalBuildings)
            {
                var target = building.GetComponent<Target>();
                target.enabled = areTargetable;
                target.SetFaction(Faction);
                target.IsImportant = true;
            }    
        }

        public void DestroyAllCriticalTargets()
        {
            foreach (var building in CriticalBuildings)
            {
                // Buildings that are already destroyed are skipped.
                if (!building.IsDestroyed)
                    building.DestroyBuilding();
            }
        }
    }
}
