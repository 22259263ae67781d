/*
 * Keeps a global registry of targets: one flat list plus lists indexed by type, faction name and
 * coalition, with an event raised after each addition and removal. Register and unregister both
 * skip targets with an empty faction name. Removal finds the indexed lists from the target's
 * current type, faction and coalition, so those must still be the values it was registered with.
 */
using Falcon.Factions;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Targeting
{
    public static class TargetManagement
    {
        public static List<Target> AllTargets;
        public static Dictionary<TargetType, List<Target>> TargetsByType;
        public static Dictionary<string, List<Target>> TargetsByFaction;
        public static Dictionary<Coalition, List<Target>> TargetsByCoalition;

        public static System.Action<Target> OnTargetAdded;
        public static System.Action<Target> OnTargetRemoved;

        static TargetManagement()
        {
            AllTargets = new();

            // These types have lists up front; any other TargetType gets one when first registered.
            TargetsByType = new();
            TargetsByType.Add(TargetType.Fighter, new());
            TargetsByType.Add(TargetType.Attacker, new());
            TargetsByType.Add(TargetType.Bomber, new());
            TargetsByType.Add(TargetType.Armor, new());
            TargetsByType.Add(TargetType.Vehicle, new());
            TargetsByType.Add(TargetType.SAM, new());
            TargetsByType.Add(TargetType.AAA, new());
            TargetsByType.Add(TargetType.Structure, new());
            TargetsByType.Add(TargetType.Radar, new());
            TargetsByType.Add(TargetType.Ship, new());

            TargetsByFaction = new();
            TargetsByCoalition = new();
        }

        public static void RegisterTarget(Target target)
        {
            // Target.OnEnable calls this before any faction is set, and that call returns here
            // without registering.
            if (target.Faction.Length == 0)
                return;

            if (!TargetsByType.ContainsKey(target.TargetType))
                TargetsByType.Add(target.TargetType, new());

            AllTargets.Add(target);
            TargetsByType[target.TargetType].Add(target);
            AddTargetByFaction(target);

            // Raised only after every index includes the target, so handlers see a complete
            // registry.
            OnTargetAdded?.Invoke(target);
        }

        public static void UnregisterTarget(Target target)
        {
            if (target.Faction.Length == 0)
                return;

            // Uses the indexer, so the type's list must already exist; registering the target
            // creates it.
            TargetsByType[target.TargetType].Remove(target);
            RemoveTargetByFaction(target);
            AllTargets.Remove(target);

            OnTargetRemoved?.Invoke(target);
        }

        private static void AddTargetByFaction(Target target)
        {
            // A new faction or coalition gets its list the first time one of its targets
            // registers, and the list is kept even after it empties.
            if (TargetsByFaction.ContainsKey(target.Faction))
            {
                TargetsByFaction[target.Faction].Add(target);
            }
            else
            {
                TargetsByFaction.Add(target.Faction, new());
                TargetsByFaction[target.Faction].Add(target);
            }

            if (!TargetsByCoalition.ContainsKey(target.Coalition))
                TargetsByCoalition.Add(target.Coalition, new());
            TargetsByCoalition[target.Coalition].Add(target);
        }

        private static void RemoveTargetByFaction(Target target)
        {
            if (TargetsByFaction.ContainsKey(target.Faction))
                TargetsByFaction[target.Faction].Remove(target);

            if (TargetsByCoalition.ContainsKey(target.Coalition))
                TargetsByCoalition[target.Coalition].Remove(target);
        }
    }
}
