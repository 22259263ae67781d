// The map scene "ActionIsland" (MapList.json): flat ground on the Terrain layer, two airfields with runways,
// the two strategic bases of the arena mission, the database display spots and the dogfight anchors.
using System.Collections.Generic;
using Falcon.Buildings;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Database;
using Falcon.Game2;
using Falcon.Game2.Airfields;
using Falcon.Game2.Arena2;
using Falcon.Game2.InstantAction;
using Falcon.Targeting;
using Falcon.World;
using Shapes;
using TMPro;
using UnityEngine;
using static Host.Scenery;

namespace Host
{
    /// <summary>
    /// Lays out the map scene: a ground box, two airfields each with a runway, ramp spawns and a
    /// tower view, and a strategic base beside each airfield, linked to the other. The GameMap is
    /// then added, with the east field as its default, database display spots parented to that
    /// field, and two dogfight anchors. Base must follow Airfield because it places the base in the
    /// airfield's local frame. Both bases share one visuals prefab, built on first use and cached
    /// in a static field.
    /// </summary>
    internal static class ActionIsland
    {
        public static void Build()
        {
            MaterialLibrary materials = Resources.Load<MaterialLibrary>("GameMaterials");
            BoxCollider ground = Add<BoxCollider>("Ground", null);
            ground.gameObject.layer = LayerIDs.Terrain.ID;
            // The box is 60 km square and 10 m deep, and its centre at -5 puts the top face at y =
            // 0, so anything placed at height 0 sits on the ground.
            ground.size = new Vector3(60000f, 10f, 60000f);
            ground.center = new Vector3(0f, -5f, 0f);
            ground.sharedMaterial = (PhysicMaterial)GetAsset(materials, "grass");

            Airfield2 east = Airfield("EastField", "East Field", new Vector3(6000f, 0f, -2000f), 0f, materials);
            Airfield2 west = Airfield("WestField", "West Field", new Vector3(-9000f, 0f, -15000f), 90f, materials);

            // The east base gets no critical buildings and the west base gets two.
            StrategicTarget2 eastBase = Base("EastBase", "East Base", east, 0);
            StrategicTarget2 westBase = Base("WestBase", "West Base", west, 2);
            // The link is added in both directions so each base lists the other.
            eastBase.Links.Add(westBase);
            westBase.Links.Add(eastBase);
            westBase.DebugFaction = "USSR";

            GameMap map = Add<GameMap>("GameMap", null);
            map.MapName = MapNames.ActionIsland;
            map.DisplayName = "Action Island";
            map.DefaultAirfield = east;

            // The spots are children of the east field, 300 m along its local x, so they move and
            // turn with it.
            DatabasePositions positions = Add<DatabasePositions>("DatabasePositions", east.transform);
            positions.transform.localPosition = new Vector3(300f, 0f, 0f);
            // Only "Aircraft" is raised, 200 m up; the other four spots sit at the group's origin.
            foreach (string spot in new[] { "AircraftPlayer", "Aircraft", "Vehicle", "Munition", "Sea" })
                Set(positions, spot, Spot(spot, positions.transform, new Vector3(0f, spot == "Aircraft" ? 200f : 0f, 0f), 0f));
            map.DatabasePositions = positions;

            QuickMissionPlaneSpawns spawns = Add<QuickMissionPlaneSpawns>("DogfightSpawns", null);
            // The anchors are 20 km apart at 3000 m, and the red one is turned 180 degrees to face
            // the blue.
            Set(spawns, "BlueAnchor", Spot("BlueAnchor", spawns.transform, new Vector3(0f, 3000f, -10000f), 0f));
            Set(spawns, "RedAnchor", Spot("RedAnchor", spawns.transform, new Vector3(0f, 3000f, 10000f), 180f));
            map.DogfightSpawns = spawns;
        }

        static Airfield2 Airfield(string name, string displayName, Vector3 position, float heading, MaterialLibrary materials)
        {
            Airfield2 airfield = Add<Airfield2>(name, null);
            airfield.transform.position = position;
            // The heading is a yaw only, so every child offset below turns with it.
            airfield.transform.rotation = Quaternion.Euler(0f, heading, 0f);
            airfield.DisplayName = displayName;

            Runway runway = Add<Runway>("Runway", airfield.transform);
            BoxCollider surface = runway.gameObject.AddComponent<BoxCollider>();
            surface.gameObject.layer = LayerIDs.Terrain.ID;
            // The collider takes its size from the Runway's width and length as they stand right
            // after Add, so it matches those values.
            surface.size = new Vector3(runway.RunwayWidth, 1f, runway.RunwayLength);
            // The collider is 1 m tall and centred at -0.45, so its top sits at +0.05, just above
            // the ground's top at 0.
            surface.center = new Vector3(0f, -0.45f, 0f);
            surface.sharedMaterial = (PhysicMaterial)GetAsset(materials, "road");
            ListOf<Runway>(airfield, "Runways").Add(runway);

            // Ramp spots are local to the airfield, 60 m to its right and 200 and 150 m back.
            ListOf<Transform>(airfield, "RampSpawns").Add(Spot("Ramp1", airfield.transform, new Vector3(60f, 0f, -200f), 0f));
            ListOf<Transform>(airfield, "RampSpawns").Add(Spot("Ramp2", airfield.transform, new Vector3(60f, 0f, -150f), 0f));
            Transform tower = Spot("TowerView", airfield.transform, new Vector3(150f, 25f, -300f), 0f);
            // The tower is aimed only after it is parented and placed, so it faces the airfield
            // origin from (150, 25, -300) local.
            tower.LookAt(airfield.transform.position);
            Set(airfield, "TowerView", tower);
            return airfield;
        }

        // A strategic target with its visuals, and as many critical buildings as asked.
        static StrategicTarget2 Base(string name, string displayName, Airfield2 airfield, int buildings)
        {
            StrategicTarget2 target = Add<StrategicTarget2>(name, null);
            // Beside the runway, whose spawn and rearm spot lie inside the base's radius.
            target.transform.position = airfield.transform.TransformPoint(new Vector3(-250f, 0f, 150f));
            target.DisplayName = displayName;
            target.Airfield = airfield;
            target.VisualsPrefab = Visuals;
            for (int i = 0; i < buildings; i++)
            {
                GameObject building = Object("Building" + (i + 1), target.transform, typeof(BoxCollider), typeof(Damageable), typeof(Target), typeof(Building));
                building.layer = LayerIDs.Building.ID;
                // With two buildings, x is -30 and 30, so 30 m wide boxes leave a 30 m gap, and y
                // 10 with a height of 20 puts their bottoms on the ground.
                building.transform.localPosition = new Vector3(i * 60f - 30f, 10f, 0f);
                building.GetComponent<BoxCollider>().size = new Vector3(30f, 20f, 30f);
                building.GetComponent<Target>().TargetType = TargetType.Structure;
                Building b = building.GetComponent<Building>();
                // Each building's damage and visual model fields are wired to components on its
                // own object.
                Set(b, "damage", building.GetComponent<Damageable>());
                Set(b, "visualModel", Object("Model", building.transform));
                target.CriticalBuildings.Add(b);
            }
            return target;
        }

        static StrategicTarget2Visual s_Visuals;

        /// <summary>
        /// ??= builds the prefab on first read only, so both bases get the same instance.
        /// </summary>
        static StrategicTarget2Visual Visuals => s_Visuals ??= Prefab(() =>
        {
            StrategicTarget2Visual visual = Add<StrategicTarget2Visual>("StrategicTargetVisual", null);
            foreach (string disc in new[] { "CaptureArc", "CaptureFill", "OutlineDisc" })
                Set(visual, disc, Add<Disc>(disc, visual.transform));
            Set(visual, "NameText", Add<TextMeshPro>("NameText", visual.transform));
            return visual;
        });

        /// <summary>
        /// The position and yaw are local to the parent.
        /// </summary>
        internal static Transform Spot(string name, Transform parent, Vector3 localPosition, float heading)
        {
            Transform spot = Object(name, parent).transform;
            spot.localPosition = localPosition;
            spot.localRotation = Quaternion.Euler(0f, heading, 0f);
            return spot;
        }

    }
}
