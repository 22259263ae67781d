/*
 * Asset holding loadout collections. Its export writes each collection to its own indented JSON
 * file in the loadouts folder.
 */
using Falcon.Constants;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.World;
using Newtonsoft.Json;
using UnityEngine;
using System.IO;

namespace Falcon.Stores
{
   [CreateAssetMenu(fileName = "New Loadout Library", menuName = "Falcon/Loadout Library")]
   public class LoadoutLibrary : ScriptableObject
   {
      public LoadoutCollection[] Loadouts = System.Array.Empty<LoadoutCollection>();
      
      public void SaveJSON()
      {
         Directories.VerifyDirectory(Directories.LoadoutsPath);
         foreach (LoadoutCollection level in Loadouts)
         {
            string path = Path.Combine(Directories.LoadoutsPath, level.Aircraft);
            string json = JsonConvert.SerializeObject(level, Formatting.Indented);
            // The file is named after the Aircraft field and overwritten if present, so two
            // collections sharing that name write the same file.
            File.WriteAllText(path + ".json", json);
         }
      }
   }
}
