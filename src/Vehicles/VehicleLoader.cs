/*
 * Reads every .json file directly in the vehicles folder into a static dictionary of VehicleData
 * keyed by Name. The static constructor loads on first use of the class. LoadAllVehiclesSafe loads
 * again only if no complete load has finished.
 */
using Falcon.Utilities;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Falcon.Targeting;
using FMOD.Studio;
using FMODUnity;
using Newtonsoft.Json;

namespace Falcon.Vehicles
{
    public static class VehicleLoader
    {
        public static Dictionary<string, VehicleData> Vehicles = new Dictionary<string, VehicleData>();
        public static bool IsDataLoaded { get; private set; } = false;

        static VehicleLoader()
        {
            // Loading in the static constructor means the first access to the class reads from
            // disk. A failed load is logged and leaves IsDataLoaded false, so
            // LoadAllVehiclesSafe retries it.
            try
            {
                LoadAllVehicles();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void LoadAllVehiclesSafe()
        {
            if (!IsDataLoaded)
            {
                LoadAllVehicles();
            }
        }

        public static void LoadAllVehicles()
        {
            // Cleared first so a reload replaces the entries rather than merging with them.
            Vehicles.Clear();

            // GetFiles is not recursive, so files in subfolders are ignored.
            string[] files = Directory.GetFiles(Constants.Directories.VehiclesPath);

            foreach (string filePath in files)
            {
                if (!File.Exists(filePath))
                {
                    continue;
                }

                string extension = Path.GetExtension(filePath);

                // The comparison is case-sensitive, so a file ending in .JSON is skipped.
                if (extension != ".json")
                {
                    continue;
                }

                string json = File.ReadAllText(filePath);
                VehicleData loadedObject = JsonConvert.DeserializeObject<VehicleData>(json);

                // Add throws on a repeated Name, which ends the load before IsDataLoaded is set.
                Vehicles.Add(loadedObject.Name, loadedObject);
            }

            IsDataLoaded = true;
        }
    }
}
