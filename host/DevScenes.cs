// The dev tools' scenes, which the editor opens beside the running game and the build does not hold: `load NAME`
// opens one additively. Each holds its tools with the fields their code uses; what a tool finds by itself (the map,
// the flight, the main camera) comes from the running game. Methods meant for buttons get buttons.
using System;
using System.Collections.Generic;
using Falcon;
using Falcon.Game;
using Falcon.Game2.Cameras;
using Falcon.Hud;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.Vehicles.Testing;
using Falcon.Weapons;
using Falcon.World;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Scenery;

namespace Host
{
    internal static class DevScenes
    {
        static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>
        {
            ["UniTester"] = UniTester,
            ["FlightTools"] = FlightTools,
            ["GroundTools"] = GroundTools,
            ["DevHelpers"] = DevHelpers,
        };

        public static IEnumerable<string> Names => Scenes.Keys;

        public static void Register()
        {
            foreach (var scene in Scenes) Player.RegisterScene(scene.Key, scene.Value);
        }

        // Opens the dev scene over what is running and runs the frames its load takes; false for another name.
        public static bool Load(string name)
        {
            if (name == null || !Scenes.ContainsKey(name)) return false;
            AsyncOperation load = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            Player.RunUntil(() => load.isDone, 1f);
            return true;
        }

        // J and K fly the enemy and the friendly flight from their spawns, O goes back; the tester's own camera rig
        // and floating origin follow the flown aircraft.
        static void UniTester()
        {
            Add<FloatingOrigin>("FloatingOrigin", null);
            FlightGameScene.BuildCameras(Canvas("EventLog"));
            UniTesterController tester = Add<UniTesterController>("UniTesterController", null);
            tester.PlayerSpawnData.Name = "Kestrel";
            tester.EnemySpawnData.Name = "Anna";
            tester.EnemySpawnData.Faction = "USSR";
            tester.EnemySpawnData.Aircraft = "Mig21bis";
            tester.PlayerSpawn = ActionIsland.Spot("PlayerSpawn", null, new Vector3(0f, 1000f, -3000f), 0f);
            tester.EnemySpawn = ActionIsland.Spot("EnemySpawn", null, new Vector3(0f, 1000f, 3000f), 180f);
        }

        // In a flight: a gun that fires from the view while action 58 or LeftControl is held, a warhead that Space
        // sets off where the view looks (a button loads the Mk 82's), and the input box.
        static void FlightTools()
        {
            GunTester guns = Add<GunTester>("GunTester", null);
            Gun gun = Add<Gun>("TesterGun", guns.transform);
            gun.InitializeFixedGun(GunLoader.GunData["GAU12"], new List<Transform>(), 0f);
            guns.Guns = new[] { gun };

            WarheadTester warhead = Add<WarheadTester>("WarheadTester", null);
            Canvas buttons = Canvas("DevButtons");
            GameEssentials.Button("LoadMk82Button", buttons.transform).onClick.AddListener(() => warhead.LoadWarheadFromStore("Mk82"));
            Furnish(Add<InputDebuggerHud>("InputDebuggerHud", null));
        }

        // Over the map: the formation tester's group and formation spawn on the runway of East Field and right click
        // sends them to the ground under the main camera's centre; the explosion tester sets off its prefab ahead.
        static void GroundTools()
        {
            GameObject tools = Object("GroundTools", null, typeof(JVehicleFormationTesting), typeof(ExplosionTester));
            tools.transform.position = new Vector3(6000f, 0f, -1000f);
            ExplosionTester explosions = tools.GetComponent<ExplosionTester>();
            explosions.explosion1 = Prefab(() => new GameObject("Explosion"));
            JVehicleFormationTesting formations = tools.GetComponent<JVehicleFormationTesting>();
            Canvas buttons = Canvas("DevButtons");
            GameEssentials.Button("SpawnGroupButton", buttons.transform).onClick.AddListener(formations.SpawnGroup);
            GameEssentials.Button("SpawnFormationButton", buttons.transform).onClick.AddListener(formations.SpawnFormation);
            foreach (var explode in new (string, UnityAction)[] { ("ExplodeManual", explosions.ExplodeManual), ("Explode0", explosions.Explode0),
                ("Explode100", explosions.Explode100), ("Explode200", explosions.Explode200), ("Explode500", explosions.Explode500),
                ("Explode1000", explosions.Explode1000), ("Explode2000", explosions.Explode2000), ("Explode5000", explosions.Explode5000) })
                GameEssentials.Button(explode.Item1 + "Button", buttons.transform).onClick.AddListener(explode.Item2);
        }

        // The controller maps in the log, the frame rate, H reloads the active scene, and the small helpers.
        static void DevHelpers()
        {
            Add<RebindTest>("RebindTest", null);
            Canvas canvas = Canvas("DevHelpersCanvas");
            Furnish(Add<FPSCounter>("FPSCounter", canvas.transform));
            Furnish(Add<PhotoModeGuides>("PhotoModeGuides", canvas.transform));
            Add<ReloadCurrentScene>("ReloadCurrentScene", null);
            Add<GaugeValue>("GaugeValue", null);
            Add<GenericMover>("GenericMover", null).Rotate = new Vector3(0f, 90f, 0f);
            Object("SetPhysicsSpeed", null, typeof(Rigidbody), typeof(SetPhysicsSpeed)).GetComponent<SetPhysicsSpeed>().velocity = Vector3.forward;
            Add<DontDestroyOnLoad>("DontDestroyOnLoad", null);
        }
    }
}
