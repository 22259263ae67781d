/*
 * Static cache of loadouts and allowed stores read from every JSON file in the loadouts folder,
 * keyed by each file's Aircraft field rather than the file name. The static constructor loads once
 * and logs any exception instead of throwing. Each lookup reloads first if no load has completed.
 * Lookups return false for unknown aircraft.
 */
using System.Collections.Generic;
using System.IO;
using Falcon.Constants;
using Newtonsoft.Json;

namespace Falcon.Stores
{
   public static class LoadoutLoader
   {
      /// <summary>
      /// The outer key is the aircraft; the inner key is the loadout name.
      /// </summary>
      private static Dictionary<string, Dictionary<string, Loadout>> AircraftToLoadouts = new Dictionary<string, Dictionary<string, Loadout>>();
      private static Dictionary<string, List<AllowedStore>> AircraftToAllowedStores = new Dictionary<string, List<AllowedStore>>();

      public static bool AreLoadoutsLoaded { get; private set; } = false;

      static LoadoutLoader()
      {
         try
         {
            LoadAllLoadouts();
         }
         catch (System.Exception e)
         {
            UnityEngine.Debug.LogException(e);
         }
      }

      public static bool HasAircraft(string aircraft)
      {
         // The static constructor already loads, so this only runs again if that load was cleared
         // or the loadouts folder was missing.
         if (!AreLoadoutsLoaded) LoadAllLoadouts();
         return AircraftToLoadouts.ContainsKey(aircraft);
      }

      public static bool TryGetAllowedStoresForAircraft(string aircraft, ref List<AllowedStore> allowedStores)
      {
         if (!AreLoadoutsLoaded) LoadAllLoadouts();
         if (!HasAircraft(aircraft)) return false;
         // The caller's list is cleared unless it already is the cached one. The ref is then
         // replaced by the cached list itself, so later changes by the caller alter the cache.
         if (allowedStores != AircraftToAllowedStores[aircraft]) allowedStores.Clear();
         return AircraftToAllowedStores.TryGetValue(aircraft, out allowedStores);
      }

      public static bool TryGetAllLoadoutsForAircraft(string aircraft, ref List<Loadout> loadouts)
      {
         if (!AreLoadoutsLoaded) LoadAllLoadouts();
         if (!HasAircraft(aircraft)) return false;
         // This copies into the caller's list, which must not be null. The Loadout objects added
         // are the cached instances.
         loadouts.Clear();
         foreach (KeyValuePair<string, Loadout> pair in AircraftToLoadouts[aircraft])
         {
            loadouts.Add(pair.Value);
         }
         return true;
      }

      public static bool TryGetLoadout(string aircraft, string loadoutName, out Loadout loadout)
      {
         if (!AreLoadoutsLoaded) LoadAllLoadouts();
         if (!HasAircraft(aircraft))
         {
            // An unknown aircraft yields a fresh clean loadout. An unknown loadout name on a known
            // aircraft yields null from TryGetValue.
            loadout = Loadout.GetCleanLoadout();
            return false;
         }
         return AircraftToLoadouts[aircraft].TryGetValue(loadoutName, out loadout);
      }

      public static void LoadAllLoadouts()
      {
         // A missing folder leaves AreLoadoutsLoaded false, so every later lookup tries again.
         if (!Directory.Exists(Directories.LoadoutsPath)) return;

         if (AreLoadoutsLoaded)
         {
            AircraftToLoadouts.Clear();
            AircraftToAllowedStores.Clear();
         }

         foreach (string file in Directory.GetFiles(Directories.LoadoutsPath))
         {
            // The extension comparison is case-sensitive.
            if (!File.Exists(file) || Path.GetExtension(file) != ".json") continue;

            LoadoutCollection collection = JsonConvert.DeserializeObject<LoadoutCollection>(File.ReadAllText(file));
            Dictionary<string, Loadout> loadoutsByName = new Dictionary<string, Loadout>();
            foreach (Loadout loadout in collection.Loadout)
            {
               // Duplicate loadout names in one file, or two files with the same Aircraft, make
               // Add throw.
               loadoutsByName.Add(loadout.Name, loadout);
            }
            AircraftToLoadouts.Add(collection.Aircraft, loadoutsByName);
            AircraftToAllowedStores.Add(collection.Aircraft, collection.AllowedStores);
         }

         // This is reached only after every file has parsed, so a load that throws leaves the flag
         // false.
         AreLoadoutsLoaded = true;
      }
   }
}
