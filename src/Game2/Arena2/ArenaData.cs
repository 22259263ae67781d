/*
 * Plain data classes for an arena mission, filled from JSON through Newtonsoft: a mission lists
 * objectives and strategic targets, and each target carries airfield flights and formation spawn
 * entries. StrategicTarget2.InitializeForArena copies an ArenaStrategicTarget onto a scene target,
 * spawns its defensive flights at once, and keeps its formation entries for periodic spawning.
 * Field initializers serve as defaults for values the JSON leaves out. StrategicFormationSpawn
 * also holds runtime state, the live formations it has spawned, which is excluded from both Unity
 * and JSON serialization.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Falcon.Vehicles;

namespace Falcon.Game2.Arena2
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class ArenaMission
    {
        public string Name = "";
        public string Map = "";
        public string Description = "";
        public string Thumbnail = "";
        public float StartTimeHours = 9;
        public bool TimePasses;
        public string PlayerFaction = "";
        public List<string> CoalitionsBlue = new List<string>();
        public List<string> CoalitionsRed = new List<string>();
        public List<string> PlayerAircraft = new List<string>();
        public string PlayerLoadout = "Light Attack";
        public int PilotsAvailable = 10;
        public List<ArenaObjective> PrimaryObjectives = new List<ArenaObjective>();
        public List<ArenaObjective> SecondaryObjectives = new List<ArenaObjective>();
        public int TicketsBlue = 200;
        public int TicketsRed = 200;
        public string HomeBase = "";
        public List<ArenaStrategicTarget> StrategicTargets = new List<ArenaStrategicTarget>();
    }

    [System.Diagnostics.DebuggerDisplay("{DisplayName} {MapName} | {Faction} | {Strength}/{MaxStrength}")]
    public class ArenaStrategicTarget
    {
        public string MapName = "";
        public string DisplayName = "";
        public string Faction = "";
        /// <summary>
        /// Seconds between formation spawn waves once the target is running; copied to
        /// StrategicTarget2.FormationSpawnTime.
        /// </summary>
        public float RespawnTimer = 300;
        /// <summary>
        /// Countdown before the first wave; 0 lets the first wave spawn on the first frame the
        /// arena runs.
        /// </summary>
        public float RespawnDelay = 0;
        /// <summary>
        /// Strength over MaxStrength sets how far the capture arc fills, so 50 of 100 draws half a
        /// circle.
        /// </summary>
        public int Strength = 100;
        public int MaxStrength = 100;
        /// <summary>
        /// Its DefensiveFlights are spawned once, when the target is initialized, and not on the
        /// respawn timer.
        /// </summary>
        public ArenaAirfield Airfield = new ArenaAirfield();
        public List<StrategicFormationSpawn> Formations = new List<StrategicFormationSpawn>();
    }

    [System.Diagnostics.DebuggerDisplay("Flights: {DefensiveFlights.Count}")]
    public class ArenaAirfield
    {
        public List<ArenaAirfieldFlight> DefensiveFlights = new List<ArenaAirfieldFlight>();
    }

    [System.Diagnostics.DebuggerDisplay("{Faction} {Aircraft}x{Count} | {Loadout} | {Skill}")]
    public class ArenaAirfieldFlight
    {
        public string Faction = "";
        /// <summary>
        /// An empty name falls back to a generic name for the owning target's coalition.
        /// </summary>
        public string WingName = "";
        public int Count = 0;
        public List<string> Callsigns = new List<string>();
        public string Aircraft = "";
        public string Loadout = "";
        public Falcon.UniversalAircraft.PilotSkill Skill = UniversalAircraft.PilotSkill.Average;
        public UniversalAircraft.Stance Stance;
        public UniversalAircraft.MissionType Mission = UniversalAircraft.MissionType.CombatAirPatrol;
    }

    [System.Diagnostics.DebuggerDisplay("{Goal} {Target}")]
    public class ArenaObjective
    {
        public enum GoalTypes { Capture, Disable }

        public GoalTypes Goal = GoalTypes.Capture;
        public string Target = "";
    }

    [System.Diagnostics.DebuggerDisplay("{Name} | {Type}x{Max} | {Role}")]
    [System.Serializable()]
    public class StrategicFormationSpawn
    {
        public string Name = "";
        public string Faction = "";
        /// <summary>
        /// Looked up by name among the owning faction's formations when spawning.
        /// </summary>
        public string Type = "Mechanized";
        [JsonIgnore]
        public bool IsFactionSpecific => Faction.Length > 0;
        /// <summary>
        /// Live formations spawned from this entry; each one is removed when its formation is
        /// destroyed.
        /// </summary>
        [System.NonSerialized]
        [JsonIgnore]
        public System.Collections.Generic.List<VehicleFormation> SpawnedGroups = new System.Collections.Generic.List<VehicleFormation>();
        [JsonIgnore]
        public int ActiveFormationCount => SpawnedGroups.Count;
        /// <summary>
        /// Cap on live formations from this entry: with Max 1 a new one spawns only after the
        /// previous one is destroyed.
        /// </summary>
        public int Max = 1;
        [JsonIgnore]
        public bool IsSpawnAllowed => ActiveFormationCount < Max;
        public FormationRole Role = FormationRole.Capture;
    }
}
