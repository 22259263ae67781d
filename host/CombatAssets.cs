// The Resources assets that weapons, wrecks and vehicle formations load: the missile motor's effects (its dot,
// flame and smoke trail), the smoke trail of debris and the map marker of a vehicle group (its icons and
// texts). Explosions, muzzle flashes, fires and craters stay blank placeholders.
using Falcon.Effects;
using Falcon.Vehicles;
using UnityEngine;
using UnityEngine.Headless;
using static Host.Scenery;

namespace Host
{
    internal static class CombatAssets
    {
        public static void Register()
        {
            Player.RegisterResource("Effects/MissileMotors/Standard", () =>
            {
                MissileMotorFX motor = Add<MissileMotorFX>("Standard", null);
                Set(motor, "dotFX", Add<ParticleSystem>("Dot", motor.transform));
                Set(motor, "flameFX", Add<ParticleSystem>("Flame", motor.transform));
                Set(motor, "trailFX", Trail("Trail", motor.transform));
                return motor;
            });
            Player.RegisterResource("Effects/Wreck/DebrisSmokeTrail", () => Trail("DebrisSmokeTrail", null));
            foreach (string side in new[] { "Blue", "Red" })
                Player.RegisterResource("GroupIcons/GroupIcon" + side, () => Furnish(Add<VehicleGroupVisual>("GroupIcon" + side, null)));
        }

        // A smoke trail drawn by copies of its line.
        static FalconTrail Trail(string name, Transform parent)
        {
            FalconTrail trail = Add<FalconTrail>(name, parent);
            Set(trail, "linePrefab", Prefab(() => Add<LineRenderer>("TrailLine", null)));
            return trail;
        }
    }
}
