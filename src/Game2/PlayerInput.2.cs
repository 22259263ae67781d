/*
 * Keeps named player profiles in a static dictionary and tracks which one is selected. Profiles
 * are saved as one JSON file each, in the profiles directory. Deleting a profile only drops it
 * from memory and records its name. SaveAllProfiles later removes the matching files and then
 * rewrites every profile still in the dictionary. LoadAllProfiles rebuilds the dictionary from the
 * files on disk.
 */
using System.Collections.Generic;

using UnityEngine;

using Falcon.Controls;
using Falcon.Game2.Settings;
using Falcon.Utilities;
using Falcon.Game2.UI;

namespace Falcon.Game2
{
    public static class PlayerProfileLoader
    {
        public static Dictionary<string, PlayerProfile> Profiles { get; private set; } = new Dictionary<string, PlayerProfile>();

        /// <summary>
        /// Starts as a standalone profile that is not in Profiles, so SaveAllProfiles does not
        /// write it unless a profile of that name is created.
        /// </summary>
        public static PlayerProfile Selected { get; private set; } = new PlayerProfile("DefaultPlayer");

        private const string ProfileExtension = ".prf";

        /// <summary>
        /// Holds names removed since the last save. SaveAllProfiles deletes their files and then
        /// clears the list.
        /// </summary>
        private static List<string> deletedProfilesSinceLastSave = new List<string>();

        public static bool IsNewProfileAllowed(string profileName)
        {
            return !Profiles.ContainsKey(profileName);
        }

        /// <summary>
        /// A duplicate name logs an error and returns false, and the dictionary is left unchanged.
        /// A new profile is not selected automatically.
        /// </summary>
        public static bool CreateNewProfile(string profileName)
        {
            if(!IsNewProfileAllowed(profileName))
            {
                Debug.LogError($"Could not create new profile with name {profileName}. Profile already exists.");
                return false;
            }

            PlayerProfile newProfile = new PlayerProfile(profileName);
            Profiles.Add(profileName, newProfile);

            return true;
        }

        /// <summary>
        /// An unknown name does nothing. Selected is not changed, even when it is the removed
        /// profile.
        /// </summary>
        public static void DeletePlayerProfile(string profileName)
        {
            if(Profiles.ContainsKey(profileName))
            {
                Profiles.Remove(profileName);
                deletedProfilesSinceLastSave.Add(profileName);
            }
        }

        public static bool SelectPlayerProfile(string profileName)
        {
            if(!Profiles.ContainsKey(profileName))
            {
                return false;
            }

            Selected = Profiles[profileName];
            return true;
        }

        public static void SaveAllProfiles()
        {
            Constants.Directories.VerifyDirectory(Constants.Directories.ProfilesPath);
            

            // Remove any deleted ones
            var profileFiles = System.IO.Directory.GetFiles(Constants.Directories.ProfilesPath);
            // Files are matched by their name without the extension. If "Ace" is deleted and then
            // re-created before saving, "Ace.prf" is deleted here and rewritten by the loop below,
            // because deletion runs first.
            foreach(string file in profileFiles)
            {
                if (!System.IO.File.Exists(file) || System.IO.Path.GetExtension(file) != ProfileExtension) continue;

                string extension = System.IO.Path.GetFileNameWithoutExtension(file);
                if(deletedProfilesSinceLastSave.Contains(extension))
                {
                    System.IO.File.Delete(file);
                }
            }

            deletedProfilesSinceLastSave.Clear();

            // Now save all profiles
            foreach(var kvp in Profiles)
            {
                var jsonText = Newtonsoft.Json.JsonConvert.SerializeObject(kvp.Value);

                // The file name comes from the profile's Name, not the dictionary key. The two
                // match because CreateNewProfile and LoadAllProfiles both key by the name.
                var fileName = System.IO.Path.Combine(Constants.Directories.ProfilesPath, $"{kvp.Value.Name}{ProfileExtension}");

                System.IO.File.WriteAllText(fileName, jsonText);
            }
        }

        /// <summary>
        /// The dictionary is cleared before reading, so profiles that were never saved are lost.
        /// Dictionary.Add throws if two files deserialize to the same Name. Selected is not
        /// updated.
        /// </summary>
        public static void LoadAllProfiles()
        {
            Profiles.Clear();
            
            Constants.Directories.VerifyDirectory(Constants.Directories.ProfilesPath);
            var profileFiles = System.IO.Directory.GetFiles(Constants.Directories.ProfilesPath);
            foreach(string file in profileFiles)
            {
                if (!System.IO.File.Exists(file) || System.IO.Path.GetExtension(file) != ProfileExtension) continue;

                var jsonText = System.IO.File.ReadAllText(file);
                var profile = Newtonsoft.Json.JsonConvert.DeserializeObject<PlayerProfile>(jsonText);
                Profiles.Add(profile.Name, profile);
            }
        }
    }

    public class PlayerProfile
    {
        public int FlightTimeSeconds = 0;

        public KillLog KillLog = new KillLog();
        public string Name = "Player";
        public string LastSelectedAircraft = "AV8B";

        public PlayerProfile(string name)
        {
            this.Name = name;
        }
    }
}
