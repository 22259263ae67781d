/*
 * Central list of file and folder paths. Screenshots and the changelog resolve against the
 * process's current working directory on each access. Profiles and settings live under Unity's
 * persistent data path, and game data lives under the streaming assets path. VerifyDirectory
 * creates a folder when it does not yet exist.
 */
using System.IO;
using UnityEngine;

namespace Falcon.Constants
{
    // Layout of the game's directories for instalation
    public readonly struct Directories
    {
        // Root Directory: Application
        public static string Screenshots => Path.Combine(Path.GetFullPath("./"), "Screenshots");

        // Root Directory: Application
        public static string ChangelogFilePath => Path.Combine(Path.GetFullPath("./"), "changelog.txt");

        public static void VerifyDirectory(string path)
        {
            // Directory.CreateDirectory also creates any missing parent folders, so one call
            // covers a nested path.
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// The static readonly paths are computed once, in declaration order, the first time the
        /// struct's statics are touched.
        /// </summary>
        public static readonly string ProfilesPath = Path.Combine(Application.persistentDataPath, "Profiles");

        public static readonly string SettingsPath = Path.Combine(Application.persistentDataPath, "Settings");
        public static readonly string SettingsAudioFileName = "Audio.cfg";
        public static readonly string SettingsGameplayFileName = "Gameplay.cfg";
        public static readonly string SettingsCameraFileName = "Camera.cfg";
        public static readonly string SettingsSystemFileName = "System.cfg";
        public static readonly string SettingsControlsFileName = "Controls.cfg";
        public static readonly string SettingsOneTimeFileName = "OneTime.cfg";

        /// <summary>
        /// Each combined path depends on SettingsPath and a file name declared above it; moving
        /// these lines above those fields would pass null to Path.Combine, which throws.
        /// </summary>
        public static readonly string SettingsAudioFilePath = Path.Combine(SettingsPath, SettingsAudioFileName);
        public static readonly string SettingsGameplayFilePath = Path.Combine(SettingsPath, SettingsGameplayFileName);
        public static readonly string SettingsCameraFilePath = Path.Combine(SettingsPath, SettingsCameraFileName);
        public static readonly string SettingsSystemFilePath = Path.Combine(SettingsPath, SettingsSystemFileName);
        public static readonly string SettingsControlsFilePath = Path.Combine(SettingsPath, SettingsControlsFileName);
        public static readonly string SettingsOneTimeFilePath = Path.Combine(SettingsPath, SettingsOneTimeFileName);

        // Data folder inside application
        public static readonly string DataPath = Path.Combine(Application.streamingAssetsPath, "Data");

        /// <summary>
        /// All data paths build on DataPath, so the whole data tree moves with
        /// Application.streamingAssetsPath.
        /// </summary>
        public static readonly string MapListPath = Path.Combine(DataPath, "MapList.json");

        public static readonly string Database = Path.Combine(DataPath, "Database");

        /// <summary>
        /// A CSV file beside the Database folder, not inside it.
        /// </summary>
        public static readonly string DatabaseFile = Path.Combine(DataPath, "Database.csv");

        public static readonly string StoresPath = Path.Combine(DataPath, "Stores");

        // Version 1 - Legacy
        public static readonly string AircraftPath = Path.Combine(DataPath, "Aircraft");

        // Version 2 - Current
        public static readonly string Aircraft2Path = Path.Combine(DataPath, "Aircraft2");

        public static readonly string EnginesPath = Path.Combine(DataPath, "Engines");

        public static readonly string PilotsPath = Path.Combine(DataPath, "Pilots");

        public static readonly string VehiclesPath = Path.Combine(DataPath, "Vehicles");

        public static readonly string WeaponsPath = Path.Combine(DataPath, "Weapons");

        /// <summary>
        /// Nested inside the weapons folder rather than directly under DataPath.
        /// </summary>
        public static readonly string GunsPath = Path.Combine(WeaponsPath, "Guns");

        public static readonly string LoadoutsPath = Path.Combine(DataPath, "Loadouts");

        public static readonly string FactionsPath = Path.Combine(DataPath, "Factions");

        public static readonly string CampaignsPath = Path.Combine(DataPath, "Campaigns");

        public static readonly string ArenaMissionsPath = Path.Combine(DataPath, "Arenas");

        public static readonly string FormationsPath = Path.Combine(DataPath, "Formations");
    }
}
