/*
 * Serializable named loadout holding a fuel fraction and the loaded stores. The defaults describe
 * a clean aircraft with full fuel.
 */
using System;
using UnityEngine;

namespace Falcon.Stores
{
   [Serializable]
   public class Loadout
   {
      public string Name = "Clean";
      [Range(0f, 1f)]
      public float NormalizedFuel = 1f;
      public LoadedStore[] Stores = Array.Empty<LoadedStore>();

      /// <summary>
      /// Each call returns a new instance, so callers may modify it.
      /// </summary>
      public static Loadout GetCleanLoadout()
      {
         return new Loadout
         {
            Name = "Clean",
            NormalizedFuel = 1f,
            Stores = Array.Empty<LoadedStore>()
         };
      }
   }
}
