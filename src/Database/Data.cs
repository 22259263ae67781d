/*
 * Reads every JSON file under the database directory as a list of entries and keeps them in two
 * static indexes, one keyed by unit name and one grouped by category. The static constructor
 * performs the first load; later callers go through LoadAllDatabaseEntriesSafe, which reloads only
 * when no load has finished, and the lookup helpers index by name.
 */
using Falcon.Constants;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Falcon.Database
{
    /// <summary>
    /// One unit's record as deserialized from JSON; string fields start as empty, so a key absent
    /// from the file leaves "" rather than null.
    /// </summary>
    public class DatabaseEntry
    {
        public string Name = "";
        public string DisplayName = "";
        public string Filter = "";
        public string Description = "";
        public string Tactics = "";
        public DatabaseCategory Category;
        /// <summary>
        /// Distance along the cart attach point's forward axis at which DatabaseMode places a
        /// munition.
        /// </summary>
        public float CartOffset = 0f;
        public bool IsFancy = false;

        public DatabaseEntry() { }
    }

    public static class DatabaseLoader
    {
        public static bool IsDataLoaded { get; private set; } = false;
        public static Dictionary<string, DatabaseEntry> Entries = new();
        /// <summary>
        /// A list exists for each category up front, so loading can index by entry.Category
        /// directly; an entry whose category is not listed here makes the load throw.
        /// </summary>
        public static Dictionary<DatabaseCategory, List<DatabaseEntry>> EntriesByCategory = new()
        {
            { DatabaseCategory.FixedWing, new() },
            { DatabaseCategory.AirDefense, new() },
            { DatabaseCategory.Munition, new() },
            { DatabaseCategory.RotaryWing, new() },
            { DatabaseCategory.Vehicle, new() },
            { DatabaseCategory.Sea, new() }
        };

        /// <summary>
        /// Loading happens the first time the class is touched, so IsDataLoaded is already true
        /// before any caller checks it, unless that load failed; LoadAllDatabaseEntriesSafe then
        /// tries again.
        /// </summary>
        static DatabaseLoader()
        {
            try
            {
                LoadAllDatabaseEntries();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void LoadAllDatabaseEntriesSafe()
        {
            // Once a load has finished this does no file work; if the static constructor's load
            // threw, this runs it again and lets any exception propagate.
            if (!IsDataLoaded)
                LoadAllDatabaseEntries();
        }
        /// <summary>
        /// Indexer lookup, so an unknown name throws KeyNotFoundException rather than returning
        /// null.
        /// </summary>
        public static string GetDisplayName(string unitName) => Entries[unitName].DisplayName;
        public static string GetDescription(string unitName) => Entries[unitName].Description;

        public static void LoadAllDatabaseEntries()
        {
            // Clearing first makes a reload replace the data instead of appending to it.
            Entries.Clear();
            foreach (List<DatabaseEntry> list in EntriesByCategory.Values)
                list.Clear();

            string[] filePaths = Directory.GetFiles(Directories.Database, "*.json", SearchOption.AllDirectories);
            foreach (string filePath in filePaths)
            {
                if (File.Exists(filePath))
                {
                    List<DatabaseEntry> deserializedList = JsonConvert.DeserializeObject<List<DatabaseEntry>>(File.ReadAllText(filePath));

                    foreach(DatabaseEntry entry in deserializedList)
                    {
                        // Dictionary.Add throws on a repeated Name, ending the load with earlier
                        // files already indexed and IsDataLoaded still false.
                        Entries.Add(entry.Name, entry);
                        EntriesByCategory[entry.Category].Add(entry);
                    }
                }
            }

            // Set only after every file was read without throwing, which is what
            // LoadAllDatabaseEntriesSafe checks.
            IsDataLoaded = true;
        }
    }
}
