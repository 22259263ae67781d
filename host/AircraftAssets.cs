// The Resources assets that an aircraft spawn loads: the unified aircraft prefab with its parts, the damageable
// part, the gun and its round, the wheels, the AI autopilot gains, the aircraft models with the parts their data
// files name. Effects stay blank placeholders.
using Falcon;
using Falcon.Audio;
using Falcon.Damage;
using Falcon.Effects;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.Vehicles;
using Falcon.Weapons;
using Falcon.World;
using FMODUnity;
using UnityEngine;
using UnityEngine.Headless;
using static Host.Scenery;

namespace Host
{
    internal static class AircraftAssets
    {
        public static void Register()
        {
            Player.RegisterResource("Aircraft/_UnifiedAircraft", UnifiedAircraft);
            Player.RegisterResource("Aircraft/_DamageablePart", () =>
                Object("_DamageablePart", null, typeof(Damageable), typeof(WingDamage)).GetComponent<Damageable>());
            Player.RegisterResource("Aircraft/_AircraftGun", () =>
            {
                Gun gun = Add<Gun>("_AircraftGun", null);
                Set(gun, "bulletPrefab", Resources.Load<Bullet>("Weapons/Bullet"));
                return gun;
            });
            Player.RegisterResource("Weapons/Bullet", () =>
            {
                Bullet bullet = Add<Bullet>("Bullet", null);
                Set(bullet, "damage", 20);
                return bullet;
            });
            foreach (string side in new[] { "Center", "Left", "Right" })
                Player.RegisterResource("Aircraft/_Gear" + side, () => Wheel("_Gear" + side));
            Player.RegisterResource("Autopilots/UniPID", Autopilot);
            // Length, span and height of each type's model, in metres.
            Player.RegisterResource("Aircraft/AV8B", () => Model("AV8B", new Vector3(9.25f, 3.5f, 14.1f)));
            Player.RegisterResource("Aircraft/F5E", () => Model("F5E", new Vector3(8.13f, 4f, 14.4f)));
            Player.RegisterResource("Aircraft/Mig21bis", () => Model("Mig21bis", new Vector3(7.15f, 4.1f, 14.7f)));
        }

        // The body every aircraft type is built on: its data fills in the model, numbers, engines, wheels and gun.
        static UniAircraft UnifiedAircraft()
        {
            GameObject root = Object("_UnifiedAircraft", null, typeof(Rigidbody), typeof(Target), typeof(Damageable),
                typeof(Viewable), typeof(LandingGear), typeof(StoresManagement), typeof(FireControl),
                typeof(DamageEffectsByHP), typeof(WingCollisionHandler), typeof(UniAircraft));
            UniAircraft aircraft = root.GetComponent<UniAircraft>();
            aircraft.Rigidbody = root.GetComponent<Rigidbody>();
            aircraft.Target = root.GetComponent<Target>();
            aircraft.Damage = root.GetComponent<Damageable>();
            aircraft.Viewable = root.GetComponent<Viewable>();
            aircraft.LandingGear = root.GetComponent<LandingGear>();
            aircraft.Stores = root.GetComponent<StoresManagement>();
            aircraft.FireControl = root.GetComponent<FireControl>();
            aircraft.DamageEffectsByHP = root.GetComponent<DamageEffectsByHP>();
            Set(aircraft.FireControl, "StoresManagement", aircraft.Stores);
            Set(aircraft.DamageEffectsByHP, "ownDamage", aircraft.Damage);

            // The main wing lifts up at the centre of mass; the fin, turned on its side at the tail, lifts sideways
            // and so turns the nose into the airflow. The aircraft moves each wing about its pivot.
            aircraft.HorizontalWing = Add<ReallySimpleWing>("HorizontalWing", Object("WingPivot", root.transform).transform);
            Transform tail = Object("TailPivot", root.transform).transform;
            tail.localPosition = new Vector3(0f, 1f, -4f);
            aircraft.VerticalWing = Add<ReallySimpleWing>("VerticalWing", tail);
            aircraft.VerticalWing.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

            aircraft.Dot = Add<ParticleSystem>("Dot", root.transform);
            FlybyAudio flyby = Object("FlybyAudio", root.transform, typeof(StudioEventEmitter), typeof(FlybyAudio)).GetComponent<FlybyAudio>();
            Set(flyby, "emitter", flyby.GetComponent<StudioEventEmitter>());
            aircraft.HardFuselageImpactPrefab = Prefab(() => Add<ParticleSystem>("CollisionImpactHard", null));
            aircraft.SoftFuselageImpactPrefab = Prefab(() => Add<ParticleSystem>("CollisionImpactSoft", null));
            return aircraft;
        }

        static FreeWheel Wheel(string name)
        {
            GameObject wheel = Object(name, null, typeof(FreeWheel), typeof(WheelAudio));
            WheelAudio audio = wheel.GetComponent<WheelAudio>();
            Set(audio, "extendEvent", "event:/Aircraft/GearDeploy");
            Set(audio, "retractEvent", "event:/Aircraft/GearRetract");
            Set(audio, "touchdownEvent", "event:/Aircraft/GearTouchdown");
            Set(audio, "gearRollingEvent", "event:/Aircraft/GearRolling");
            Set(audio, "materialLibrary", Resources.Load<MaterialLibrary>("GameMaterials"));
            return wheel.GetComponent<FreeWheel>();
        }

        // Gains of the AI's controllers: pitch, yaw and roll on the direction to the aim point (-1..1), throttle on
        // the speed error in knots, formation throttle on the distance error in metres.
        static PIDValues Autopilot()
        {
            PIDValues pid = ScriptableObject.CreateInstance<PIDValues>();
            pid.name = "UniPID";
            pid.pitchP = 4f; pid.pitchI = 0.1f; pid.pitchD = 0.4f;
            pid.yawP = 2f; pid.yawI = 0f; pid.yawD = 0.2f;
            pid.rollP = 3f; pid.rollI = 0f; pid.rollD = 0.3f;
            pid.throttleP = 0.05f; pid.throttleI = 0.01f; pid.throttleD = 0f;
            pid.formThrottleP = 0.02f; pid.formThrottleI = 0f; pid.formThrottleD = 0.1f;
            return pid;
        }

        // A model root with the parts the data files name: the fuselage collider (a box mesh), the cockpit
        // camera spot, the gun barrel, the gear attach points and four stations under the wings.
        static Transform Model(string name, Vector3 size)
        {
            Transform model = Object(name, null).transform;
            Transform collider = Object("Collider", model, typeof(MeshFilter)).transform;
            collider.GetComponent<MeshFilter>().sharedMesh = Box(new Vector3(2f, size.y - 1.9f, size.z * 0.8f), new Vector3(0f, 0.4f, 0f));
            Spot("CockpitCam", model, new Vector3(0f, 1.1f, size.z * 0.3f));
            Spot("GunBarrel", model, new Vector3(0f, -0.3f, size.z * 0.25f));
            Spot("GearNose", model, new Vector3(0f, -1f, size.z * 0.3f));
            Spot("GearLeft", model, new Vector3(-1.5f, -1f, -0.5f));
            Spot("GearRight", model, new Vector3(1.5f, -1f, -0.5f));
            for (int i = 1; i <= 4; i++)
                Spot("Station" + i, model, new Vector3((i <= 2 ? -1f : 1f) * size.x * (i % 2 == 1 ? 0.2f : 0.35f), -0.6f, 0f));
            return model;
        }

        static void Spot(string name, Transform parent, Vector3 localPosition) =>
            Object(name, parent).transform.localPosition = localPosition;

        // A closed box of twelve triangles.
        static Mesh Box(Vector3 size, Vector3 center)
        {
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) != 0 ? 1f : -1f, (i & 2) != 0 ? 1f : -1f, (i & 4) != 0 ? 1f : -1f));
            return new Mesh
            {
                name = "Box",
                vertices = corners,
                triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 }
            };
        }
    }
}
