// The Resources assets of the in-flight systems: the flare and chaff that the countermeasure launcher drops, and
// the AV8B cockpit with its displays (the HUD, the two MFDs and the instrument panel) and their readouts.
using System;
using System.Reflection;
using Falcon.Cockpits;
using Falcon.Effects;
using Falcon.Targeting;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Host.Scenery;

namespace Host
{
    internal static class SystemsAssets
    {
        public static void Register()
        {
            Player.RegisterResource("Countermeasures/CMFlare", Flare);
            Player.RegisterResource("Countermeasures/CMChaff", () => Furnish(Add<Chaff>("CMChaff", null)));
            Player.RegisterResource("Cockpits/AV8B", AV8BCockpit);
        }

        // A flare: its glowing mesh (shown once fired), its smoke trail and its sparks.
        static Flare Flare()
        {
            Flare flare = Add<Flare>("CMFlare", null);
            GameObject mesh = Object("FlareMesh", flare.transform, typeof(MeshRenderer));
            mesh.SetActive(false);
            Set(flare, "flareMesh", mesh);
            FalconTrail trail = Add<FalconTrail>("FlareTrail", flare.transform);
            Set(trail, "linePrefab", Prefab(() => Add<LineRenderer>("TrailLine", null)));
            Set(trail, "pointParameters", new FalconTrailPointParams { TimeToLive = 3f });
            Set(trail, "emitOnStart", false);
            Set(flare, "flareTrail", trail);
            return Furnish(flare);
        }

        static Cockpit AV8BCockpit()
        {
            Cockpit cockpit = Add<Cockpit>("AV8B", null);
            AV8BHud hud = Display<AV8BHud>("HUD", cockpit.transform);
            AV8BMFDSTOVL stovl = Display<AV8BMFDSTOVL>("MFDSTOVL", cockpit.transform);
            // Mach, G and thrust/weight read in hundredths and tenths.
            foreach ((HudValue value, string format) in new[] { (hud.mach, "{0:0.00}"), (hud.G, "{0:0.0}"), (stovl.thrustWeight, "{0:0.00}") })
            {
                value.format = format;
                value.roundValue = false;
            }
            cockpit.Displays = new FlightInstruments[]
                { hud, Display<AV8BMFDCruise>("MFDCruise", cockpit.transform), stovl, Display<AV8BGauges>("Panel", cockpit.transform) };
            return cockpit;
        }

        // A display on its own canvas with a part for each of its gauges ("HUD.airspeed"), then blank furniture.
        static T Display<T>(string name, Transform cockpit) where T : FlightInstruments
        {
            T display = (T)Object(name, cockpit, typeof(Canvas), typeof(T)).GetComponent(typeof(T));
            foreach (FieldInfo f in Serialized(typeof(T)))
                if (typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(T).Assembly)
                    f.SetValue(display, Part(Object(name + "." + f.Name, display.transform, f.FieldType).GetComponent(f.FieldType), display.transform));
            return Furnish(display);
        }

        // A HUD element shows its value in a text (or its marker in an image) on its own object and projects onto
        // its display; its unit label stays off. A needle, drum or horizon gets blank model parts.
        static Component Part(Component part, Transform display)
        {
            if (!(part is HudElement)) return Furnish(part);
            bool shown = false;
            foreach (FieldInfo f in Serialized(part.GetType()))
                if (f.FieldType == typeof(RectTransform))
                    f.SetValue(part, f.Name == "projectionRect" ? display : part.transform);
                else if (typeof(Graphic).IsAssignableFrom(f.FieldType) && !shown)
                {
                    f.SetValue(part, part.gameObject.AddComponent(f.FieldType));
                    shown = true;
                }
            return part;
        }

        static FieldInfo[] Serialized(Type type) => Array.FindAll(
            type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
            f => f.IsPublic || f.IsDefined(typeof(SerializeField), false));
    }
}
