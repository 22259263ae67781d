/*
 * Holds map metadata read from a JSON list and indexes it in static dictionaries. MapLoader reads
 * the file at Directories.MapListPath, deserializes it into a list of MapData, and builds a lookup
 * of airfields and targets by name for each map; the first map that sets DefaultMap becomes the
 * default. The static constructor does the first load, and LoadAllMapsSafe loads only while
 * IsDataLoaded is false.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;

using Falcon.Factions;

using Falcon.Constants;

namespace Falcon.Game2
{
    public class StrategicData
    {
        public string Name = "Airfield";
        public string DisplayName = "Airfield";
    }

    public class StrikeData
    {
        public string Name = "";
        public string DisplayName = "";
    }

    public class MapFactionData
    {
        public List<string> Blue = new List<string>();
        public List<string> Red = new List<string>();
        public List<string> Neutral = new List<string>();
    }

    public class MapInstantActionData
    {
        public List<StrikeData> Strike = new List<StrikeData>();
    }

    public class MapData
    {
        public string Name = "MAP NAME";
        public string DisplayName = "MAP DISPLAY NAME";
        public string Description = "DESCRIPTION";
        public string SceneName = "SCENE NAME";
        public string ThumbnailPath = "";
        public bool IsSelectable = true;

        public int Length = 50000;
        public int Width = 50000;

        public string DefaultAirfield = "";

        public MapFactionData Factions = new MapFactionData();
        public MapInstantActionData InstantAction = new MapInstantActionData();

        public List<StrategicData> Airfields = new List<StrategicData>();
        public List<StrategicData> Targets = new List<StrategicData>();

        /// <summary>
        /// Uses the first name in the Blue list. An empty list throws ArgumentOutOfRangeException
        /// and an unknown faction name throws KeyNotFoundException; GetRedFaction behaves the same
        /// way for Red.
        /// </summary>
        public JFaction GetBlueFaction()
        {
            FactionLoader.LoadFactionsSafe();
            return FactionLoader.FactionsByName[Factions.Blue[0]];
        }

        public JFaction GetRedFaction()
        {
            FactionLoader.LoadFactionsSafe();
            return FactionLoader.FactionsByName[Factions.Red[0]];
        }
    }

    public static class MapLoader
    {
        public static Dictionary<string, MapData> Maps = new Dictionary<string, MapData>();

        public static Dictionary<string, Dictionary<string, StrategicData>> AirfieldsByMapName = new Dictionary<string, Dictionary<string, StrategicData>>();
        public static Dictionary<string, Dictionary<string, StrategicData>> TargetsByMapName = new Dictionary<string, Dictionary<string, StrategicData>>();

        public static string DefaultMap { get; private set; } = "";

        public static bool IsDataLoaded { get; private set; } = false;

        /// <summary>
        /// Exceptions from the first load are logged rather than thrown, so a missing or malformed
        /// file leaves the dictionaries partly filled instead of making the type fail to
        /// initialize.
        /// </summary>
        static MapLoader()
        {
            try
            {
                LoadAllMaps();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// This and GetMapDisplayName throw KeyNotFoundException for an unknown map name.
        /// </summary>
        public static List<StrikeData> GetListOfStrikeMissions(string mapName)
        {
            return Maps[mapName].InstantAction.Strike;
        }

        public static string GetMapDisplayName(string mapName)
        {
            return Maps[mapName].DisplayName;
        }

        public static void LoadAllMapsSafe()
        {
            if (!IsDataLoaded) {
                LoadAllMaps();
            }
        }

        /// <summary>
        /// Clears the three dictionaries first, so a missing file leaves them empty. A duplicate
        /// map name, or a duplicate airfield or target name within one map, throws from
        /// Dictionary.Add and stops the load partway, keeping the maps added before it. DefaultMap
        /// is not cleared here.
        /// </summary>
        public static void LoadAllMaps()
        {
            AirfieldsByMapName.Clear();
            TargetsByMapName.Clear();
            Maps.Clear();

            if (File.Exists(Directories.MapListPath)) {

                string json = File.ReadAllText(Directories.MapListPath);
                List<MapData> decoded = JsonConvert.DeserializeObject<List<MapData>>(json);

                foreach (MapData map in decoded) {

                    Dictionary<string, StrategicData> airfieldMapping = new Dictionary<string, StrategicData>();
                    foreach (StrategicData airfield in map.Airfields) {
                        airfieldMapping.Add(airfield.Name, airfield);
                    }
                    AirfieldsByMapName.Add(map.Name, airfieldMapping);

                    Dictionary<string, StrategicData> targetMapping = new Dictionary<string, StrategicData>();
                    foreach (StrategicData target in map.Targets) {
                        targetMapping.Add(target.Name, target);
                    }
                    TargetsByMapName.Add(map.Name, targetMapping);

                    Maps.Add(map.Name, map);

                    // Set only while it is empty. For example, if the file lists maps A then B,
                    // DefaultMap becomes A, and a later reload keeps A.
                    if (DefaultMap.Length == 0) {
                        DefaultMap = map.Name;
                    }
                }

            }
        }
    }
}
