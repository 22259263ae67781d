/*
 * Ranks an aircraft's candidate targets by type, using per-category priority values from ROEData,
 * where zero or less means that category may not be attacked. A caller empties the buckets with
 * ClearWorkingList, feeds candidates through AddTargetForConsideration, then takes the top bucket
 * from GetListOfHighestPriorityTargets; HighestPriority is the state those calls share.
 * CanThisBeAttacked applies the same type mapping as a yes-or-no check without touching the
 * buckets.
 */
using System.Collections.Generic;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class ROE
    {
        public ROEData Data;

        /// <summary>
        /// One list per priority from 1 to 10, created once and reused across passes, so
        /// ClearWorkingList only empties them.
        /// </summary>
        Dictionary<int, List<Target>> PriorityToTargetList = new Dictionary<int, List<Target>>();
        /// <summary>
        /// Largest priority added since the last clear; 0 means nothing has been added.
        /// </summary>
        int HighestPriority;

        public ROE(ROEData data)
        {
            Data = data;

            // These are the only keys, so any positive priority in Data must be at most 10 for its
            // bucket to exist.
            for (int i = 1; i <= 10; i++)
            {
                PriorityToTargetList.Add(i, new List<Target>());
            }
        }

        public bool CanThisBeAttacked(Target target)
        {
            // Missing or destroyed targets are refused whatever the ROE allows.
            if (target == null || target.IsDestroyed)
                return false;

            switch (target.TargetType)
            {
                case TargetType.Fighter:
                    return Data.Fighters > 0;
                case TargetType.Attacker:
                    return Data.Attackers > 0;
                case TargetType.Bomber:
                    return Data.Bombers > 0;
                case TargetType.Rotary:
                    return Data.Rotary > 0;
                // SAM, AAA and Radar share the AntiAir setting, as Armor and Vehicle share
                // Vehicles.
                case TargetType.SAM:
                    return Data.AntiAir > 0;
                case TargetType.AAA:
                    return Data.AntiAir > 0;
                case TargetType.Radar:
                    return Data.AntiAir > 0;
                case TargetType.Armor:
                    return Data.Vehicles > 0;
                case TargetType.Vehicle:
                    return Data.Vehicles > 0;
                case TargetType.Structure:
                    return Data.Structures > 0;
                case TargetType.Ship:
                    return Data.Ships > 0;
                default:
                    return false;
            }
        }

        public void ClearWorkingList()
        {
            for (int i = 1; i <= 10; i++)
            {
                PriorityToTargetList[i].Clear();
            }
            // With 0, GetListOfHighestPriorityTargets returns false until a new target is added.
            HighestPriority = 0;
        }

        //Start putting targets into working groups based on ROE for this aircraft
        public void AddTargetForConsideration(Target target)
        {
            if (target == null || target.IsDestroyed)
                return;

            int priority = 0;
            switch (target.TargetType)
            {
                case TargetType.Fighter:
                    priority = Data.Fighters;
                    break;
                case TargetType.Attacker:
                    priority = Data.Attackers;
                    break;
                case TargetType.Bomber:
                    priority = Data.Bombers;
                    break;
                case TargetType.Rotary:
                    priority = Data.Rotary;
                    break;
                case TargetType.SAM:
                    priority = Data.AntiAir;
                    break;
                case TargetType.AAA:
                    priority = Data.AntiAir;
                    break;
                case TargetType.Radar:
                    priority = Data.AntiAir;
                    break;
                case TargetType.Armor:
                    priority = Data.Vehicles;
                    break;
                case TargetType.Vehicle:
                    priority = Data.Vehicles;
                    break;
                case TargetType.Structure:
                    priority = Data.Structures;
                    break;
                case TargetType.Ship:
                    priority = Data.Ships;
                    break;
            }

            // Types with no case keep priority 0 and are dropped here along with disallowed
            // categories.
            if (priority <= 0)
                return;

            PriorityToTargetList[priority].Add(target);
            // With Fighters = 3 and Ships = 7, a fighter lands in bucket 3 and a ship in bucket 7,
            // leaving HighestPriority at 7.
            if (priority > HighestPriority)
                HighestPriority = priority;
        }

        //Choose the targets that we want to assess
        public bool GetListOfHighestPriorityTargets(ref List<Target> priorityTargets)
        {
            // The caller's list is left unchanged when nothing was added.
            if (HighestPriority == 0)
                return false;

            // Filled in place; in the example above it ends holding only the bucket 7 ships.
            priorityTargets.Clear();
            priorityTargets.AddRange(PriorityToTargetList[HighestPriority]);
            return true;
        }
    }
}
