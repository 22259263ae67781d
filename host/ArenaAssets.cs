// The Resources assets of the arena's ground war: the map icons of vehicle formations (blue and red), with
// their name and status labels and an icon per formation type; and the smoke trail of a wreck's debris.
using Falcon.Effects;
using Falcon.Vehicles;
using Shapes;
using UnityEngine;
using UnityEngine.Headless;
using static Host.Scenery;

namespace Host
{
    internal static class ArenaAssets
    {
        public static void Register()
        {
            foreach (string side in new[] { "Blue", "Red" })
                Player.RegisterResource("GroupIcons/GroupIcon" + side, () => GroupIcon("GroupIcon" + side));
            Player.RegisterResource("Effects/Wreck/DebrisSmokeTrail", () =>
            {
                FalconTrail trail = Add<FalconTrail>("DebrisSmokeTrail", null);
                Set(trail, "linePrefab", Prefab(() => Add<LineRenderer>("TrailSegment", null)));
                return trail;
            });
        }

        static VehicleGroupVisual GroupIcon(string name)
        {
            VehicleGroupVisual icon = Add<VehicleGroupVisual>(name, null);
            Furnish(icon);
            foreach (string shape in new[] { "ArmorIcon", "InfantryIcon", "AirDefenseIcon", "MissileIcon", "GunIcon", "CombinedIcon" })
                Add<Disc>("Shape", ((GameObject)Get(icon, shape)).transform);
            return icon;
        }
    }
}
