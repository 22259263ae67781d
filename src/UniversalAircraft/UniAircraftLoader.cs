using Falcon.Factions;
using Falcon.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    // Holds information about a flight to be spawned
    public class FlightSpawn
    {
        /// <summary>
        /// Any coalition other than Red, including neutral ones, gets a blue-style name.
        /// </summary>
        public static string GetGenericNameByCoalition(Coalition coalition)
        {
            if (coalition == Coalition.Red)
                return GetGenericRedName();
            return GetGenericBlueName();
        }

        // For developer use, gets a generic blue name
        static int NATOLastIndex = 0;
        static string[] NATONames = { "Alpha", "Bravo", "Charlie",  "Delta", "Echo", "Foxtrot", "Golf", "Hotel", "India", "Juliet", "Kilo",
            "Lima", "Mike", "November", "Oscar", "Papa", "Quebec", "Romeo", "Sierra", "Tango", "Uniform", "Victor", "Whiskey", "Xray", "Yankee", "Zulu" };

       /// <summary>
       /// Names rotate through the list and wrap back to the start after the last one, so names
       /// repeat once the list is used up. The index is static and shared by every caller.
       /// </summary>
       public static string GetGenericBlueName()
        {
            var cachedIndex = NATOLastIndex;
            NATOLastIndex = (NATOLastIndex + 1) % NATONames.Length;
            return NATONames[cachedIndex];
        }

        // For developer use, gets a generic red name
        static int RussiaLastIndex = 0;
        static string[] RussiaNames = { "Anna",  "Boris", "Vasily","Gregory","Dmitri",
            "Yelena","Zhenya","Zinaida","Ivan","Konstantin","Leonid","Mikhail","Nikolai",
            "Olga","Pavel","Roman","Semyon","Tatyana","Ulyana","Fyodor", "Khariton",
            "Tsaplya", "Chelovek", "Shura", "Yeru", "Echo", "Yuri", "Yakov"};

        /// <summary>
        /// Uses the same wrap-around scheme with its own index, independent of the blue names.
        /// </summary>
        public static string GetGenericRedName()
        {
            var cachedIndex = RussiaLastIndex;
            RussiaLastIndex = (RussiaLastIndex + 1) % RussiaNames.Length;
            return RussiaNames[cachedIndex];
        }

        public string FlightName = "";
        public string[] Callsigns = System.Array.Empty<string>();
        public string AircraftTypeName = "AV8B";
        public string Loadout = "Clean";
        public int Count = 1;
        public Vector3 Position = Vector3.up * 2000;
        public Quaternion Rotation = Quaternion.identity;
        public Stance Stance = Stance.Defensive;
        public ROEData RulesOfEngagement;
        public PilotSkill Skill = PilotSkill.Veteran;
        public IMission Mission = new MissionIdle(2000);

        /// <summary>
        /// Passes a single empty callsign, so formation members are named only by flight name and
        /// number.
        /// </summary>
        public FlightSpawn(string flightName, string aircraftTypeName, string loadout, int count, Vector3 position, Quaternion rotation, Stance stance, ROEData rulesOfEngagement, PilotSkill skill, IMission mission) : this(flightName, new string[] { "" }, aircraftTypeName, loadout, count, position, rotation, stance, rulesOfEngagement, skill, mission)
        {
        }
        public FlightSpawn(string flightName, string[] callsigns, string aircraftTypeName, string loadout, int count, Vector3 position, Quaternion rotation, Stance stance, ROEData rulesOfEngagement, PilotSkill skill, IMission mission)
        {
            FlightName = flightName;
            Callsigns = callsigns; // Does not exist by default unless further set
            AircraftTypeName = aircraftTypeName;
            Loadout = loadout;
            Count = count;
            Position = position;
            Rotation = rotation;
            Stance = stance;
            RulesOfEngagement = rulesOfEngagement;
            Skill = skill;
            Mission = mission;
        }
    }

    // Class to load, create, and spawn Universal Aircraft into the world
    public static class UniAircraftLoader
    {
        // Has the Json directory been read and valid data been constructed?
        public static bool IsDataLoaded { get; private set; } = false;
        public static Dictionary<string, UniAircraftData> Aircraft = new Dictionary<string, UniAircraftData>();
        
        // Returns the display name for the aircraft given its unique name OR the unique name in place of the display name if it doesn't exist
        public static string GetDisplayName(string aircraftTypeName)
        {
            // Reading the data here means callers never have to load it first. An unknown type is
            // logged and gives an empty string rather than throwing.
            LoadAllAircraftSafe();

            if (!Aircraft.ContainsKey(aircraftTypeName))
            {
                Debug.LogError("GetAircraftData: Could not find \"" + aircraftTypeName + "\"");
                return "";
            }

            // Falls back to the type name when no display name is set.
            return Aircraft[aircraftTypeName].DisplayName.Length > 0 ? Aircraft[aircraftTypeName].DisplayName : aircraftTypeName;
        }

        // Returns the configuration file for an aircraft
        public static UniAircraftData GetAircraftData(string aircraftTypeName)
        {
            LoadAllAircraftSafe();

            if (!Aircraft.ContainsKey(aircraftTypeName))
            {
                Debug.LogError("GetAircraftData: Could not find \"" + aircraftTypeName + "\"");
                return null;
            }

            return Aircraft[aircraftTypeName];
        }

        // Loads all Json definitions from the mod directory
        public static void LoadAllAircraftSafe()
        {
            if (!IsDataLoaded)
                LoadAllAircraft();
        }

        // Load ALL Aircraft Json Definitions - no safety checks!
        public static void LoadAllAircraft()
        {
            // The table is cleared before reading, so calling this again fully reloads it.
            // IsDataLoaded stays false until every file has been read. If any file throws, the
            // next LoadAllAircraftSafe call therefore retries from scratch.
            Aircraft.Clear();

            IsDataLoaded = false;
            foreach (var jsonDefFilePath in Directory.GetFiles(Constants.Directories.Aircraft2Path, "*.json", SearchOption.AllDirectories))
            {
                // Files are keyed by the Name inside the Json, not by their file name.
                // Dictionary.Add throws if two files share a Name.
                if (File.Exists(jsonDefFilePath))
                {
                    // Read from file and create UniAircraftData
                    var jsonData = JsonConvert.DeserializeObject<UniAircraftData>(File.ReadAllText(jsonDefFilePath));

                    // Add to lookup table
                    Aircraft.Add(jsonData.Name, jsonData);
                }
            }

            // Set the flag - file reads complete
            IsDataLoaded = true;
        }

        // Spawns a given aircraft in in the world at an optional location and rotation
        public static UniAircraft SpawnAircraft(string name, string aircraftTypeName, JFaction faction, PilotSkill skill, Vector3 position, Quaternion rotation, bool isAirstart)
        {
            LoadAllAircraftSafe();

            // An unknown type returns null without creating any object, so callers must check the
            // result.
            if (!Aircraft.ContainsKey(aircraftTypeName))
            {
                Debug.LogError("SpawnAircraft: Could not find aircraft " + aircraftTypeName);
                return null;
            }

            // Load _UnifiedAircraft Prefab from Resources
            var uniAircraftObject = Object.Instantiate(Resources.Load<UniAircraft>("Aircraft/_UnifiedAircraft"), position, rotation);

            // Call Initialize Aircraft - construct aircraft components, link physics, load FMOD banks, set materials
            uniAircraftObject.InitializeAircraft(Aircraft[aircraftTypeName], faction, skill, isAirstart);
            uniAircraftObject.name = name;

            return uniAircraftObject;
        }

        // Spawn an aircraft into the world without a name (sets Aircraft Type Name directly)
        public static UniAircraft SpawnAircraft(string aircraftTypeName, JFaction faction, PilotSkill skill, Vector3 position, Quaternion rotation, bool isAirstart)
        {
            // The type name is used as the object name.
            return SpawnAircraft(aircraftTypeName, aircraftTypeName, faction, skill, position, rotation, isAirstart);
        }

        // Spawns a group of aircraft into the world in standard fighting wing formation, returns the spawned Flight
        public static UniFlight SpawnFormation(FlightSpawn spawn, JFaction faction)
        {
            LoadAllAircraftSafe();

            var flight = new UniFlight(spawn.FlightName, spawn.Stance, spawn.RulesOfEngagement);
            // Callsigns must contain at least one entry. The lead is created first (an unknown
            // type returns null), is named "<flight> 1", and adds the callsign in brackets only
            // when one is given. Its loadout is loaded before it joins the flight.
            var uniAircraftObject = SpawnAircraft(spawn.Callsigns[0].Length > 0 ? $"{spawn.FlightName} 1 ({spawn.Callsigns[0]})" : $"{spawn.FlightName} 1", spawn.AircraftTypeName, faction, spawn.Skill, spawn.Position, spawn.Rotation, true);
            if (uniAircraftObject == null)
                return null;
            uniAircraftObject.Stores.LoadLoadout(spawn.Loadout);
            flight.AddAircraft(uniAircraftObject);

            // Flights are limited to 1-4 aircraft. A count of 6 gives 4, and 0 or less still gives
            // the lead alone.
            var constrainedCount = Mathf.Clamp(spawn.Count, 1, 4);
            for (var i = 1; i < constrainedCount; i++)
            {
                // Formation offsets are turned into world space by the lead's transform, so
                // wingmen follow the lead's heading. Every wingman gets the same rotation as the
                // lead.
                var localPosition = uniAircraftObject.transform.TransformPoint(UniFlight.GetFormationOffset(i));
                // Callsigns wrap with the modulo, so a single callsign is reused for every member.
                var callsign = spawn.Callsigns[i % spawn.Callsigns.Length];
                var spawnedAircraftObject = SpawnAircraft(callsign.Length > 0 ? $"{spawn.FlightName} {i + 1} ({callsign})" : $"{spawn.FlightName} {i + 1}", spawn.AircraftTypeName, faction, spawn.Skill, localPosition, spawn.Rotation, true);
                spawnedAircraftObject.Stores.LoadLoadout(spawn.Loadout);
                flight.AddAircraft(spawnedAircraftObject);
            }

            // The mission starts only after every aircraft has joined the flight. A null mission
            // leaves the flight without one.
            if (spawn.Mission != null)
                flight.StartNewMission(spawn.Mission);

            return flight;
        }
    }
}
