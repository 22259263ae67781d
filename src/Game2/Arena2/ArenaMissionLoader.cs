using Falcon.Constants;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;



namespace Falcon.Game2.Arena2
{
    /// <summary>
    /// The static constructor loads every mission on first access. A missing folder or bad file is
    /// logged there, and LoadAllMissionsSafe tries again.
    /// </summary>
    public static class ArenaMissionLoader
    {
        public static Dictionary<string, ArenaMission> Missions = new();

        public static bool IsDataLoaded { get; private set; } = false;

        static ArenaMissionLoader()
        {
            try
            {
                LoadAllMissions();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        public static void LoadAllMissionsSafe()
        {
            if (!IsDataLoaded)
            {
                LoadAllMissions();
            }
        }

        /// <summary>
        /// A duplicate mission name makes Add throw and stops loading the remaining files.
        /// IsDataLoaded is never set here, so LoadAllMissionsSafe always reloads.
        /// </summary>
        public static void LoadAllMissions()
        {
            Missions.Clear();

            foreach (var filePath in Directory.GetFiles(Directories.ArenaMissionsPath))
            {
                if (!File.Exists(filePath)) continue;
                if (Path.GetExtension(filePath) != ".json") continue; // Make sure json extension.

                var data = JsonConvert.DeserializeObject<ArenaMission>(File.ReadAllText(filePath));

                Missions.Add(data.Name, data);
            }
        }
    }
}
