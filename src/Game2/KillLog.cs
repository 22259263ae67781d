/*
 * Counts destroyed targets in two ways: by target name and by target type. AddKill records a
 * single kill, AddLog merges another log's counts into this one, and GetTotal sums the counts by
 * type.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

using Falcon.Utilities;
using Falcon.Constants;
using Falcon.Targeting;

namespace Falcon.Game2
{
    public class KillLog
    {
        public Dictionary<string, int> DestroyedTargets { get; private set; }
        public Dictionary<TargetType, int> DestroyedTypes { get; private set; }

        public KillLog()
        {
            DestroyedTargets = new Dictionary<string, int>();
            DestroyedTypes = new Dictionary<TargetType, int>();
        }

        /// <summary>
        /// Sums only the counts by type. Because AddKill drops None, this equals the number of
        /// kills recorded.
        /// </summary>
        public int GetTotal()
        {
            int total = 0;

            foreach (int count in DestroyedTypes.Values) {
                total += count;
            }

            return total;
        }

        public int GetDestroyedTypeCount(TargetType type)
        {
            if (!DestroyedTypes.ContainsKey(type)) return 0;
            return DestroyedTypes[type];
        }

        public void AddKill(string name, TargetType type)
        {
            // Kills of type None are dropped and counted in neither dictionary. A missing key
            // starts at 0 before it is incremented, so two kills with the same name bring that
            // name's count to 2.
            if (type == TargetType.None) return;
            if (!DestroyedTargets.ContainsKey(name)) DestroyedTargets.Add(name, 0);
            if (!DestroyedTypes.ContainsKey(type)) DestroyedTypes.Add(type, 0);

            DestroyedTargets[name]++;
            DestroyedTypes[type]++;
        }

        /// <summary>
        /// Merges by adding the counts key by key. Keys not present here start at 0, and the other
        /// log is only read.
        /// </summary>
        public void AddLog(KillLog log)
        {
            foreach(KeyValuePair<TargetType, int> entry in log.DestroyedTypes) {
                if (!DestroyedTypes.ContainsKey(entry.Key)) DestroyedTypes.Add(entry.Key, 0);
                DestroyedTypes[entry.Key] += entry.Value;
            }

            foreach (KeyValuePair<string, int> entry in log.DestroyedTargets) {
                if (!DestroyedTargets.ContainsKey(entry.Key)) DestroyedTargets.Add(entry.Key, 0);
                DestroyedTargets[entry.Key] += entry.Value;
            }
        }

    }
}
