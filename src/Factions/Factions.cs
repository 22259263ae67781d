/*
 * Loads faction definitions from JSON files in one folder into a static registry keyed by faction
 * name, and gives each faction its formations indexed by name. The FactionLoader static
 * constructor runs LoadFactions on first use and logs any exception instead of throwing it.
 * LoadFactions empties both the Factions list and the FactionsByName dictionary, parses each .json
 * file into a JFaction and adds it to both. The JFaction JSON constructor reads the colour,
 * coalition, names, hidden flag and formation list, then builds FormationsByName from that list.
 * Some lookups check for the name first and fall back to a default value, while others index the
 * dictionary directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Falcon.Constants;
using Falcon.Utilities;
using Falcon.Vehicles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Falcon.Factions
{
    [DebuggerDisplay("{DisplayName} ({Name})")]
    public class Formation
    {
        public string Name = "";
        public string ShortName = "";
        public string DisplayName = "";
        public FormationType Type = FormationType.Mechanized;

        public List<FormationElement> Groups =
            new List<FormationElement>();
    }

    [DebuggerDisplay("{DisplayName} ({Name})")]
    public class JFaction
    {
        #region Public Fields
        public List<Formation> Formations = new List<Formation>();
        public string Name { get; private set; }

        public Coalition Coalition { get; private set; }

        public string DisplayName { get; private set; }

        public Color Color { get; private set; }

        public bool IsHidden { get; private set; }

        [JsonIgnore]
        public bool IsVisible => !IsHidden;

        #endregion
        [JsonIgnore]
        public Dictionary<string, Formation> FormationsByName { get; private set; }

        /// <summary>
        /// Leaves both Formations and FormationsByName empty. The name lookups are filled only by
        /// the JSON constructor, so formations added to Formations later are not found through
        /// HasFormation or GetFormationByName.
        /// </summary>
        public JFaction()
        {
            Name = "";
            Coalition = Coalition.Blue;
            DisplayName = "";
            Color = Color.white;
            FormationsByName = new Dictionary<string, Formation>();
        }

        public JFaction(JObject json)
        {
            var col = json.GetKeySafe<float[]>("DisplayColor", new float[] {1, 1, 1});
            // DisplayColor is read as components in the 0–255 range and scaled to Unity's 0–1
            // range. For example, [255, 128, 0] becomes (1, 0.502, 0).
            Color = new Color(col[0] / 255f, col[1] / 255f, col[2] / 255f);
            Coalition = json.GetKeySafe<Coalition>("Coalition", Coalition.Blue);
            DisplayName = json.GetKeySafe("DisplayName", "DisplayName");
            Name = json.GetKeySafe("Name", "Name");
            IsHidden = json.GetKeySafe("Hidden", false);

            Formations = json.GetKeySafe("Formations", new List<Formation>());

            FormationsByName = new Dictionary<string, Formation>();
            foreach (var formation in Formations)
            {
                // Dictionary.Add throws on a repeated key, so two formations with the same Name
                // stop construction of the faction.
                FormationsByName.Add(formation.Name, formation);
            }
        }

        public bool HasFormation(string name) => FormationsByName.ContainsKey(name);

        /// <summary>
        /// Returns null for an unknown name rather than throwing.
        /// </summary>
        public Formation GetFormationByName(string name)
        {
            if (!HasFormation(name))
                return null;

            return FormationsByName[name];
        }

        /// <summary>
        /// Names are returned in the order of the Formations list.
        /// </summary>
        public List<string> GetFormationNames()
        {
            var list = new List<string>();
            foreach (var formation in Formations)
            {
                list.Add(formation.Name);
            }

            return list;
        }

        public List<string> GetFormationDisplayNames()
        {
            var list = new List<string>();
            foreach (var formation in Formations)
            {
                list.Add(formation.DisplayName);
            }

            return list;
        }

        /// <summary>
        /// Returns an empty string for an unknown formation name.
        /// </summary>
        public string GetFormationDisplayName(string formationName)
        {
            if (!HasFormation(formationName))
                return "";

            return FormationsByName[formationName].DisplayName;
        }
    }

    /// <summary>
    /// Holds every loaded faction in a list and in a name-keyed dictionary. IsDataLoaded turns true
    /// only after a complete pass over the folder.
    /// </summary>
    public static class FactionLoader
    {
        public static List<JFaction> Factions { get; private set; } = new List<JFaction>();
        public static Dictionary<string, JFaction> FactionsByName { get; private set; } = new Dictionary<string, JFaction>();
        public static bool IsDataLoaded { get; private set; } = false;

        /// <summary>
        /// Loads all faction files from the factions folder.
        /// </summary>
        static FactionLoader()
        {
            try
            {
                LoadFactions();
            }
            catch (Exception e)
            {
                // A failed load is logged and not rethrown. The factions added before the
                // exception stay registered, and IsDataLoaded stays false.
                UnityEngine.Debug.LogException(e);
            }
        }

        public static bool HasFaction(string factionName) => FactionsByName.ContainsKey(factionName);

        public static Color GetFactionColor(string factionName)
        {
            // An unknown name gives white. GetFactionDisplayName, GetFactionByName and
            // GetCoalitionByName index the dictionary directly and throw KeyNotFoundException
            // instead.
            if (!HasFaction(factionName))
                return Color.white;

            return FactionsByName[factionName].Color;
        }

        public static string GetFactionDisplayName(string factionName) => FactionsByName[factionName].DisplayName;

        /// <summary>
        /// Returns the colour as six hex digits without a leading '#'; white gives "FFFFFF".
        /// </summary>
        public static string GetFactionColorString(string factionName) =>
        ColorUtility.ToHtmlStringRGB(GetFactionColor(factionName));

        public static JFaction GetFactionByName(string factionName) => FactionsByName[factionName];
        public static Coalition GetCoalitionByName(string factionName) => FactionsByName[factionName].Coalition;

        /// <summary>
        /// The static constructor has already attempted a load, so this only reruns LoadFactions
        /// when no earlier load reached the end.
        /// </summary>
        public static void LoadFactionsSafe()
        {
            if (!IsDataLoaded)
                LoadFactions();
        }

        public static void LoadFactions()
        {
            // Clearing both collections first lets a reload replace the previous data instead of
            // adding to it.
            Factions.Clear();
            FactionsByName.Clear();

            foreach (var file in Directory.GetFiles(Directories.FactionsPath))
            {
                // The extension test is case-sensitive, so a file ending in ".JSON" is skipped.
                if (File.Exists(file) && Path.GetExtension(file) == ".json")
                {
                    var data = JObject.Parse(File.ReadAllText(file));
                    var fac = new JFaction(data);
                    Factions.Add(fac);
                    // A second file with an existing faction Name throws here and ends the loop.
                    // The factions read before it stay registered and IsDataLoaded is not set.
                    FactionsByName.Add(fac.Name, fac);
                }
            }

            IsDataLoaded = true;
        }

        /// <summary>
        /// The factions are loaded before the formatting call, so a parse error throws before the
        /// folder is formatted.
        /// </summary>
        public static void ValidateFactions()
        {
            LoadFactions();
            JsonFormatting.FormatFilesInFolder(Directories.FactionsPath);
            UnityEngine.Debug.Log("Factions validated.");
        }
    }
}
