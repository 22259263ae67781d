// The Resources prefabs of ground units and stores: the vehicle and munition shells that the data fills in, and
// the munition models whose named parts the stores use (attach points, the missile's motor).
using Falcon;
using Falcon.Audio;
using Falcon.Damage;
using Falcon.Effects.Visibility;
using Falcon.Constants;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Vehicles;
using Falcon.World;
using UnityEngine;
using UnityEngine.Headless;
using static Host.Scenery;

namespace Host
{
    internal static class UnitAssets
    {
        public static void Register()
        {
            Player.RegisterResource("Vehicles/_Vehicle", Vehicle);
            Player.RegisterResource("Stores/_Munition", Munition);
            Player.RegisterResource("Weapons/Bombs/Mk80Series/Mk82", () => StoreModel("Mk82", 2.25f, 0.275f, false));
            Player.RegisterResource("Weapons/Missiles/AIM9", () => StoreModel("AIM9", 2.87f, 0.127f, true));
        }

        // A ground unit: its model, size, hit points and sounds come from its data (JVehicle.InitializeVehicle).
        static JVehicle Vehicle()
        {
            GameObject go = Object("_Vehicle", null, typeof(Target), typeof(Damageable), typeof(Viewable), typeof(SmartScaling), typeof(JVehicle));
            JVehicle vehicle = go.GetComponent<JVehicle>();
            Set(go.GetComponent<Target>(), "targetCenter", Object("TargetCenter", go.transform).transform);
            Viewable viewable = go.GetComponent<Viewable>();
            Set(viewable, "viewType", ViewType.Vehicle);
            Set(viewable, "viewTarget", Object("ViewTarget", go.transform).transform);

            BoxCollider hitbox = Add<BoxCollider>("Hitbox", go.transform);
            hitbox.gameObject.layer = LayerIDs.Hitbox.ID;
            VehicleEngineAudio engine = Add<VehicleEngineAudio>("EngineAudio", go.transform);
            Set(engine, "autoInitialize", false);
            Set(engine, "vehicle", vehicle);

            Set(vehicle, "damage", go.GetComponent<Damageable>());
            Set(vehicle, "target", go.GetComponent<Target>());
            Set(vehicle, "targeting", Add<GenericTargeting>("Targeting", go.transform));
            Set(vehicle, "scaling", go.GetComponent<SmartScaling>());
            Set(vehicle, "engineAudio", engine);
            Set(vehicle, "hitboxReal", hitbox);
            Set(vehicle, "craterPrefab", Object("VehicleCrater", null));
            Set(vehicle, "materialLibrary", Resources.Load<MaterialLibrary>("GameMaterials"));
            return vehicle;
        }

        // A store that is hung, launched or shown: its model and numbers come from its data (Store.InitializeStore).
        // It is viewable and casts its shadow only once launched.
        static Munition Munition()
        {
            GameObject go = Object("_Munition", null, typeof(Viewable), typeof(ShadowCasterMesh), typeof(Munition));
            Munition munition = go.GetComponent<Munition>();
            Viewable viewable = go.GetComponent<Viewable>();
            Set(viewable, "viewType", ViewType.Munition);
            viewable.enabled = false;
            ShadowCasterMesh shadow = go.GetComponent<ShadowCasterMesh>();
            shadow.ShadowPrefab = Object("MunitionShadow", null, typeof(MeshRenderer), typeof(Shadow)).GetComponent<Shadow>();
            shadow.ShouldStartActive = false;

            Set(munition, "VisibleDot", Add<ParticleSystem>("VisibleDot", go.transform));
            Set(munition, "viewable", viewable);
            Set(munition, "shadow", shadow);
            Set(munition, "materialLibrary", Resources.Load<MaterialLibrary>("GameMaterials"));
            return munition;
        }

        // A store's model along +Z: its body, the attach points on its top and, for a missile, the motor at its tail.
        static GameObject StoreModel(string name, float length, float diameter, bool motor)
        {
            GameObject model = Object(name, null);
            Object("Body", model.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial =
                Resources.Load<Material>("Materials/" + name);
            foreach (string attach in new[] { "Attach", "AttachHardpoint" })
                Object(attach, model.transform).transform.localPosition = new Vector3(0f, diameter * 0.5f, 0f);
            if (motor)
                Object("Motor", model.transform).transform.localPosition = new Vector3(0f, 0f, -length * 0.5f);
            return model;
        }
    }
}
