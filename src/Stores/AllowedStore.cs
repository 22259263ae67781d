/*
 * Serializable record of one store's per-station limits: maximum count and launcher model path,
 * keyed by station index.
 */
using System;
using System.Collections.Generic;

namespace Falcon.Stores
{
   [Serializable]
   public class AllowedStore
   {
      public string Store = "";
      public Dictionary<int, int> MaxCountPerStation = new Dictionary<int, int>();
      public Dictionary<int, string> LauncherModelPaths = new Dictionary<int, string>();
   }
}
