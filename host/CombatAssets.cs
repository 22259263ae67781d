// The Resources assets that missiles in flight load: the motor's effects (its dot, flame and smoke trail).
// Explosions, muzzle flashes and craters stay blank placeholders.
using Falcon.Effects;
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
                FalconTrail trail = Add<FalconTrail>("Trail", motor.transform);
                Set(trail, "linePrefab", Prefab(() => Add<LineRenderer>("TrailSegment", null)));
                Set(motor, "trailFX", trail);
                return motor;
            });
        }
    }
}
