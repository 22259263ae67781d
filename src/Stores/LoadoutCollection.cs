/*
 * Serializable per-aircraft set of allowed stores and named loadouts, also used as the JSON file
 * format.
 */
using System;
using System.Collections.Generic;

namespace Falcon.Stores
{
   [Serializable]
   public class LoadoutCollection
   {
      public string Aircraft = "_Aircraft";
      public List<AllowedStore> AllowedStores = new List<AllowedStore>();
      public List<Loadout> Loadout = new List<Loadout>();
   }
}
