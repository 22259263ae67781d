/*
 * Loads per-gun settings from JSON into a static lookup keyed by gun name. GunLoader's static
 * constructor runs LoadAllGuns on first use and logs any exception instead of rethrowing it. A
 * failed load therefore leaves IsDataLoaded false, and LoadAllGunsSafe reloads only in that case.
 * Values missing from the JSON keep the defaults set on these classes.
 */
using Falcon.Constants;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Falcon.Weapons
{
    public class GunData
    {
        public bool UseAmmo = false;

        public string   Name             = "";
        public string   DisplayName      = "";
        public string   Projectile       = "";
        public string   MuzzleFlash      = "";
        public int      AmmoCount        = 100;

        public GunFireData  Gun     = new GunFireData();
        public GunAudioData Audio   = new GunAudioData();
        public GunShakeData Shake   = new GunShakeData();
    }

    public class GunFireData
    {
        public float FireDelay                  = 5f;
        public float FireDelayRandomization     = 0.1f;
        public float MuzzleVelocity             = 400f;
        public float Deviation                  = 0.5f;
        public bool UseSequentialFiring         = true;
    }

    public class GunAudioData
    {
        public bool IsLoopingAudio              = false;
        public string Sound                     = "event:/Weapons/CannonMedium";
    }

    public class GunShakeData
    {
        public bool IsContinuous = false;
        public float Power                      = 0.5f;   // Shake power
        public float MinRadius                  = 0.5f;   // Min shake distance
        public float MaxRadius                  = 25f;    // Max shake distance
    }

    public static class GunLoader
    {
        /// <summary>
        /// Keyed by each gun's Name and filled only by LoadAllGuns.
        /// </summary>
        public static Dictionary<string, GunData> GunData = new Dictionary<string, GunData>();
        /// <summary>
        /// Becomes true only after every file has been read without an exception.
        /// </summary>
        public static bool IsDataLoaded { get; private set; } = false;

        static GunLoader()
        {
            try
            {
                LoadAllGuns();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void LoadAllGunsSafe()
        {
            if (IsDataLoaded)
            {
                return;
            }

            LoadAllGuns();
        }

        public static void LoadAllGuns()
        {
            // Clearing first means a reload drops guns whose files were removed, and an exception
            // partway through leaves only the guns added before it.
            GunData.Clear();

            // GetFiles lists the top level only, not subfolders.
            string[] gunDirs = Directory.GetFiles(Directories.GunsPath);
            for (int i = 0; i < gunDirs.Length; i++)
            {
                var path = gunDirs[i];
                // The extension test is case-sensitive, so a file ending in ".JSON" is skipped.
                if (!File.Exists(path)
                    || Path.GetExtension(path) != ".json")
                {
                    continue;
                }

                string fileData        = File.ReadAllText(path);
                // Each file holds a JSON array, so one file can define several guns.
                List<GunData> guns     = JsonConvert.DeserializeObject<List<GunData>>(fileData);
                foreach (GunData data in guns)
                {
                    if (data.DisplayName.Length == 0)
                    {
                        data.DisplayName = data.Name;
                    }
                    // Add throws if the Name is already present, from this file or an earlier one,
                    // which aborts the rest of the load.
                    GunData.Add(data.Name, data);
                }
            }

            IsDataLoaded = true;
        }
    }
}
