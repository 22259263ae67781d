/*
 * Opens each dev scene with the host's load command over a running game and drives it with the
 * same typed commands the host accepts. Run feeds a newline-separated script to Host.Program.Run
 * one line at a time and returns everything those lines printed. The constructor lets the game run
 * for three seconds first. Some tests then start a quick battle, or the Strike script's mission,
 * before loading a tool scene and checking what it spawns or changes.
 */
using System;
using System.IO;
using System.Linq;
using Falcon.Damage;
using Falcon.Game;
using Falcon.Game2;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.Vehicles;
using Falcon.Vehicles.Testing;
using Falcon.Weapons;
using Falcon.World;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Falcon.Tests
{
    // The dev tools, each opened with the host's `load` over the running game and driven by typed commands.
    public class DevToolsTests : GameStartTest
    {
        public DevToolsTests()
        {
            Player.RunSeconds(3f);
        }

        // Runs the typed commands, one a line, and gives what they print.
        static string Run(string commands)
        {
            StringWriter output = new StringWriter();
            // All commands write to one shared writer, and splitting on '\n' alone makes each line
            // a single command.
            foreach (string command in commands.Split('\n')) Host.Program.Run(command, output);
            return output.ToString();
        }

        /// <summary>
        /// Returns the first active object of type T, or null when there is none.
        /// </summary>
        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>
        /// Sets up a quick battle strike against a mechanized platoon, confirms, flies, then lets
        /// three seconds pass.
        /// </summary>
        const string Strike = "click QuickBattleButton\nwait 1\nclick MissionButton\nclick Strike\nclick EnemyFormation1Button\n" +
            "click Mechanized Platoon\nclick Enemy1Button\nclick Count0Button\nclick Confirm\nclick FlyButton\nwait 3";

        [Fact]
        public void LoadListsTheDevScenesAndRefusesAnother()
        {
            // Without a name, load lists the four dev scenes separated by commas; an unknown name
            // is refused by that name.
            Assert.Equal("Dev scenes: UniTester, FlightTools, GroundTools, DevHelpers", Run("load").Trim());
            Assert.StartsWith("No dev scene named 'Hangar'.", Run("load Hangar"));
        }

        [Fact]
        public void UniTesterFliesTheFriendlyThenTheEnemyLeadAndOGoesBack()
        {
            // K puts the player in the friendly lead, which the tester also holds as its player.
            Run("load UniTester\nkey K\nwait 1");
            UniTesterController tester = Find<UniTesterController>();
            Assert.Equal("Kestrel 1", UniAircraft.Player.name);
            Assert.Same(UniAircraft.Player, tester.Player);
            float speed = UniAircraft.Player.Rigidbody.velocity.magnitude;
            Run("action 111\nwait 3");
            // After three seconds of action 111, the speed must be more than 5 above the earlier
            // magnitude.
            Assert.True(UniAircraft.Player.Rigidbody.velocity.magnitude > speed + 5f);

            Run("key J\nwait 1\naction 14\nwait 0.5");
            Assert.Equal("Anna 1", UniAircraft.Player.name);
            // J switches to the enemy lead. Both flights then have a lead, and the floating origin
            // follows the new player.
            Assert.Equal(2, UniFlight.AllFlights.Count(f => f.Lead != null));
            Assert.Contains("CameraText: Chase: <color=#FF5050>[USSR] Anna 1</color>", UserInterface.Lines());
            Assert.Equal(FloatingOrigin.Instance.ReferenceObject, UniAircraft.Player.transform);

            Run("key O");
            // O clears the tester's player.
            Assert.Null(tester.Player);
        }

        [Fact]
        public void FormationTesterSpawnsTheGroupAndFormationAndRightClickSendsThemToTheGroundInView()
        {
            Run("load GroundTools\nclick SpawnGroupButton\nclick SpawnFormationButton\nwait 1");
            JVehicleFormationTesting tester = Find<JVehicleFormationTesting>();
            Assert.Equal(new[] { "M60A1", "M60A1", "M60A1", "M60A1" }, tester.ControlledGroup.Vehicles.Select(v => v.name));
            // The group is four M60A1 vehicles, and the formation has twelve vehicles across its
            // groups.
            Assert.Equal(12, tester.ControlledFormation.Groups.Sum(g => g.Vehicles.Count));

            Run("key Mouse1");
            // Casts the same ray from the main camera against terrain, out to 30000, to find where
            // the right click should have landed.
            Assert.True(Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit ground, 30000f, Constants.LayerIDs.Terrain.Mask));
            Assert.True(Vector3.Distance(ground.point, tester.ControlledVehicle.MoveTarget) < 1f);
            // Being more than 500 from the vehicle shows the target is a new destination and not
            // the vehicle's own spot.
            Assert.True(Vector3.Distance(ground.point, tester.ControlledVehicle.transform.position) > 500f);
            Assert.True(Vector3.Distance(ground.point, tester.ControlledFormation.LeadVehicle.MoveTarget) < 1f);
        }

        [Fact]
        public void ExplosionTesterSetsOffItsPrefabAtTheButtonsDistanceAhead()
        {
            Run("load GroundTools\nclick Explode1000Button\nclick Explode0Button");
            ExplosionTester tester = Find<ExplosionTester>();
            Transform[] explosions = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Explosion(Clone)").ToArray();
            Assert.Equal(2, explosions.Length);
            // The 1000 explosion is accepted anywhere within 71 units of the point 1000 ahead of
            // the tester, while the 0 explosion must be exactly on the tester's position.
            Assert.Contains(explosions, e => Vector3.Distance(e.position, tester.transform.position + tester.transform.forward * 1000f) <= 71f);
            Assert.Contains(explosions, e => e.position == tester.transform.position);
            // CameraDistance must equal the distance from the tester to the main camera, to one
            // decimal place.
            Assert.Equal(Vector3.Distance(tester.transform.position, Camera.main.transform.position), tester.CameraDistance, 1);
        }

        [Fact]
        public void GunTesterFiresItsGunsFromTheViewWhileTheTriggerIsHeld()
        {
            Run("click QuickBattleButton\nwait 1\nclick FlyButton\nwait 3\nload FlightTools");
            Gun gun = Find<GunTester>().Guns[0];
            int ammo = gun.AmmoCount;
            // Action 58 held at 1 for half a second must set the first gun firing and spend at
            // least 20 rounds while leaving at least one.
            Run("action 58 1\nwait 0.5");
            // The tester sits on the active flight camera's position.
            Assert.Equal(FlightGame.Instance.Cameras.ActiveCamera.transform.position, Find<GunTester>().transform.position);
            Assert.True(gun.IsFiring);
            Assert.InRange(gun.AmmoCount, 1, ammo - 20);
            Run("action 58 0\nwait 0.5");
            Assert.False(gun.IsFiring);
        }

        [Fact]
        public void WarheadTesterSetsOffTheLoadedWarheadWhereTheViewLooks()
        {
            Run(Strike + "\nload FlightTools\nclick LoadMk82Button");
            // The Mk82 warhead loaded by its button has a blast radius of 50.
            Assert.Equal(50f, Find<WarheadTester>().Warhead.BlastRadius);
            // The free camera, left where the Harrier passed, looks down as far as it goes: onto the base.
            Run("wait 20.5\naction 16\naction 81 -1\nwait 1.5\naction 81 0\nkey Space");
            Damageable building = GameObject.Find("Building1").GetComponent<Damageable>();
            // The first Space leaves Building1 with between 1% and 50% of its hit points, and the
            // second Space destroys it.
            Assert.InRange(building.HitPointsNormalized, 0.01f, 0.5f);
            Run("key Space");
            Assert.True(building.IsDestroyed);
        }

        [Fact]
        public void RebindTestLogsTheMapsTheCounterShowsTheFrameRateAndHReloadsTheActiveScene()
        {
            // Console output is redirected only while the scene loads and is restored in finally,
            // so the rebind log is captured into a local writer.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try { Run("load DevHelpers\nwait 1"); }
            finally { Console.SetOut(console); }
            Assert.Contains("Name: Keyboard GUID: 00000000-0000-0000-0000-000000000000", log.ToString());
            Assert.Contains("Name: Mouse GUID: 00000000-0000-0000-0000-000000000000", log.ToString());
            // In the headless run, the counter shows a frame rate of 61.
            Assert.Contains("frameRate: 61", UserInterface.Lines());

            GameLogic game = GameLogic.Instance;
            Run("key H\nwait 1");
            // H reloads the active scene. GameLogic becomes a new instance, the FPS counter is
            // gone, and the DontDestroyOnLoad object remains.
            Assert.NotSame(game, GameLogic.Instance);
            Assert.Null(Find<FPSCounter>());
            Assert.NotNull(Find<DontDestroyOnLoad>());
        }
    }
}
