using System;
using System.IO;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Cameras;
using Falcon.UniversalAircraft;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Falcon.Tests
{
    // Quick mission free flight from the program's start: the builder, the flight over ActionIsland, the pause
    // menu and the results back to the main menu; and the AI autopilot that flies the other aircraft.
    public class FlightJobTests : GameStartTest
    {
        /// <summary>
        /// Device action ids: the pitch axis, the full-throttle button and the menu button.
        /// </summary>
        const int PitchAxis = 0, ThrottleMax = 111, OpenMenu = 57;

        public FlightJobTests()
        {
            ToMainMenu();
        }

        /// <summary>
        /// Matches a whole line exactly, not a prefix.
        /// </summary>
        static bool Shown(string line) => UserInterface.Lines().Contains(line);

        static UniAircraft Aircraft => UniAircraft.Player;

        // Main menu, Quick Battle, the start location (the builder's default is in the air), Fly.
        static void StartFreeFlight(string startLocation = null)
        {
            Assert.True(UserInterface.Click("QuickBattleButton"));
            Player.RunSeconds(0.5f);
            Assert.Contains(UserInterface.Lines(), line => line.StartsWith("Description: <b>Free Flight</b>"));
            if (startLocation != null)
            {
                Assert.True(UserInterface.Click("StartLocationButton"));
                // A frame after each click lets the list open and then lets the choice appear on
                // the button.
                Player.Frame();
                Assert.True(UserInterface.Click(startLocation));
                Player.Frame();
                Assert.True(Shown("[StartLocationButton] " + startLocation));
            }
            Assert.True(UserInterface.Click("FlyButton"));
            // Waits up to 10 seconds for the flight to load with its mission running, then half a
            // second more before the test reads it.
            Assert.True(Player.RunUntil(() => FlightGame.Instance != null && FlightGame.Instance.IsMissionInProgress, 10f));
            Player.RunSeconds(0.5f);
        }

        // The results screen over the main menu, once its text has been revealed (a character or more a frame).
        static string Results()
        {
            Assert.True(Player.RunUntil(() => Shown("[ConfirmButton] Confirm"), 10f));
            // The results text appears a character or more a frame, so four seconds pass before it
            // is read. Find gives null when no line matches.
            Player.RunSeconds(4f);
            return UserInterface.Lines().Find(line => line.StartsWith("ResultsTextbox: "));
        }

        [Fact]
        public void FreeFlightFromTheRunwayTakesOffUnderThrottleAndPitch()
        {
            StartFreeFlight("Runway");

            Assert.Equal(FlightGame.FlightType.Freeflight, FlightGame.Instance.Mode);
            Assert.Equal("Kestrel 1 (Player)", Aircraft.name);
            Assert.Equal("AV8B", Aircraft.Data.Name);
            Transform field = GameLogic.Instance.LoadedMap.GetAirfieldByMapName("EastField").transform;
            // The runway start places the player within 1500 of EastField.
            Assert.True(Vector3.Distance(field.position, Aircraft.transform.position) < 1500f);
            Assert.Equal(FalconCameraController.CameraMode.Cockpit, FlightGame.Instance.Cameras.Mode);
            foreach (string hud in new[] { "ThrottleText: THR   0", "GunText: GUN 300", "ModeText: RDR - SCAN", "FlightMessage(Clone): Touched down" })
                Assert.True(Shown(hud), hud);

            // At idle it rests on its wheels.
            Player.RunSeconds(1f);
            Assert.True(Aircraft.LandingGear.IsWeightOnWheels);
            Assert.True(Aircraft.Rigidbody.velocity.magnitude < 0.5f);

            Devices.PressButton(ThrottleMax);
            // Full throttle must reach 140 knots indicated within 20 seconds, by which point the
            // aircraft has rolled over 300 from the field.
            Assert.True(Player.RunUntil(() => Aircraft.FlightStats.IndicatedAirspeedKnots > 140f, 20f));
            Assert.True(Shown("ThrottleText: THR 100"));
            Assert.True(Vector3.Distance(field.position, Aircraft.transform.position) > 300f);

            // A negative pitch axis climbs the aircraft. It must pass 30 above ground within 10
            // seconds.
            Devices.SetAxis(PitchAxis, -1f);
            Assert.True(Player.RunUntil(() => Aircraft.FlightStats.AltitudeAGL > 30f, 10f));
            Devices.SetAxis(PitchAxis, 0f);
            Player.RunSeconds(1f);
            Assert.False(Aircraft.LandingGear.IsWeightOnWheels);
            Assert.True(Aircraft.Rigidbody.velocity.y > 5f);
            Assert.True(Shown("FlightMessage(Clone): Took off"));
            Assert.True(Aircraft.Damage.IsAlive);
        }

        [Fact]
        public void ThePauseMenuFinishesTheFlightIntoItsResultsAndBackToTheMainMenu()
        {
            StartFreeFlight();
            Assert.True(Aircraft.FlightStats.AltitudeAGL > 200f);

            Devices.PressButton(OpenMenu);
            // Two frames let the menu open.
            Player.RunFrames(2);
            Assert.True(FlightGame.Instance.IsPauseMenuOpen);
            // Pausing sets timeScale to 0, so one second of play leaves the aircraft exactly where
            // it was.
            Assert.Equal(0f, Time.timeScale);
            foreach (string button in new[] { "[ResumeButton] Resume", "[PhotoModeButton] Photo Mode", "[BindingsButton] Bindings",
                "[SettingsButton] Settings", "[FinishMissionButton] End Sortie", "[ExitGameButton] Exit Game" })
                Assert.True(Shown(button), button);
            Vector3 position = Aircraft.transform.position;
            Player.RunSeconds(1f);
            Assert.Equal(position, Aircraft.transform.position);

            Assert.True(UserInterface.Click("FinishMissionButton"));
            Player.Frame();
            Assert.True(Shown("TitleText: End Sortie?"));
            Assert.True(UserInterface.Click("Confirm"));
            string results = Results();
            Assert.StartsWith("ResultsTextbox: <size=36><b>Results - Free Flight</b></size>", results);
            Assert.Contains("Pilot Status > |   <color=white>Okay</color>", results);
            Assert.Contains("Aircraft Status > |   <color=white>Okay</color>", results);
            // After the results, the flight is torn down, the aircraft is destroyed (by Unity's
            // ==), and time runs again.
            Assert.Null(FlightGame.Instance);
            Assert.True(Aircraft == null);
            Assert.Equal(1f, Time.timeScale);

            Assert.True(UserInterface.Click("ConfirmButton"));
            Assert.True(Player.RunUntil(() => Shown("[QuickBattleButton] Quick Battle"), 5f));
            Assert.False(Shown("[ConfirmButton] Confirm"));
        }

        [Fact]
        public void DecliningTheEndAndResumingFliesOn()
        {
            StartFreeFlight();
            Devices.PressButton(OpenMenu);
            Player.RunFrames(2);
            // Only the Deny click result is asserted on this path.
            UserInterface.Click("FinishMissionButton");
            Player.Frame();
            Assert.True(UserInterface.Click("Deny"));
            Player.RunFrames(2);
            Assert.True(FlightGame.Instance.IsPauseMenuOpen);
            Assert.True(Shown("[FinishMissionButton] End Sortie"));

            Assert.True(UserInterface.Click("ResumeButton"));
            Player.RunFrames(2);
            Assert.False(FlightGame.Instance.IsPauseMenuOpen);
            Assert.False(FlightGame.Instance.IsFlightAborted);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown("[ResumeButton] Resume"));
            Vector3 position = Aircraft.transform.position;
            Player.RunSeconds(1f);
            // Moving over 100 in one second shows the flight carries on at speed.
            Assert.True(Vector3.Distance(position, Aircraft.transform.position) > 100f);
            Assert.True(FlightGame.Instance.IsMissionInProgress);
        }

        [Fact]
        public void ACrashIsReportedAndEndsWithoutAskingAsPilotAndAircraftLost()
        {
            StartFreeFlight();
            // Full positive pitch must bring the aircraft down within 30 seconds.
            Devices.SetAxis(PitchAxis, 1f);
            Assert.True(Player.RunUntil(() => FlightGame.Instance.IsPlayerKilled, 30f));
            Devices.SetAxis(PitchAxis, 0f);
            Player.Frame();
            Assert.True(Shown("FlightMessage(Clone): Crashed!"));
            Assert.True(Shown("FlightMessage(Clone): (Press escape to end mission.)"));
            // After the crash, the camera is in free mode and the mission is no longer in
            // progress.
            Assert.Equal(FalconCameraController.CameraMode.Free, FlightGame.Instance.Cameras.Mode);
            Assert.False(FlightGame.Instance.IsMissionInProgress);

            // With the mission over, ending asks nothing.
            Devices.PressButton(OpenMenu);
            Player.RunFrames(2);
            Assert.True(UserInterface.Click("FinishMissionButton"));
            string results = Results();
            Assert.Contains("<color=red>Killed in Action</color>", results);
            Assert.Contains("<color=red>Destroyed</color>", results);
        }

        [Fact]
        public void AnAIWingOrbitsAtItsAltitudeWithTheWingmanInFormation()
        {
            // The spawn height matches MissionIdle's 2000, so the 1900 to 2100 band below checks
            // that altitude is held.
            Vector3 start = new Vector3(0f, 2000f, 0f);
            FlightSpawn spawn = new FlightSpawn("Viper", "F5E", "Clean", 2, start, Quaternion.identity, Stance.Defensive,
                ROEData.Fighter, PilotSkill.Veteran, new MissionIdle(2000f));
            UniFlight flight = UniAircraftLoader.SpawnFormation(spawn, FactionLoader.GetFactionByName("USA"));
            UniAircraft lead = flight.Lead;
            // The wingman is the first aircraft found that isn't the lead.
            UniAircraft wingman = Array.Find(UnityEngine.Object.FindObjectsOfType<UniAircraft>(), a => a != lead);

            Player.RunSeconds(20f);
            foreach (UniAircraft aircraft in new[] { lead, wingman })
            {
                Assert.True(aircraft.Damage.IsAlive, aircraft.name);
                Assert.InRange(aircraft.transform.position.y, 1900f, 2100f);
            }
            // Cruise speed, and an orbit: it has turned well away from its first heading.
            Assert.InRange(lead.FlightStats.IndicatedAirspeedKnots, 330f, 420f);
            // Turning 40 degrees or more away from the spawn heading shows an orbit rather than a
            // straight cruise.
            Assert.InRange(Vector3.Angle(Vector3.forward, lead.transform.forward), 40f, 180f);
            Assert.InRange(Vector3.Distance(lead.transform.position, wingman.transform.position), 30f, 300f);
            // The F-5E burns fuel in both of its engines.
            UniEngineInstance[] engines = lead.Engines[0].Instances.ToArray();
            Assert.Equal(2, engines.Length);
            float oneEngine = engines[0].GetImmediateFuelDrainRate(lead.FlightControls.Throttle, lead.FlightControls.Afterburner, lead.FlightStats.Altitude);
            // With two engines, the total drain is about twice one engine's rate. For example, a
            // ratio of 1.9 to 2.1.
            Assert.InRange(lead.FuelDrainRateKgps / oneEngine, 1.9f, 2.1f);
        }

        [Fact]
        public void EverySpawnOfATypeLeavesItsDataAsLoaded()
        {
            UniAircraftData data = UniAircraftLoader.GetAircraftData("AV8B");
            // Two spawns of the type, 200 apart, must leave the shared FlapStates count as loaded.
            int flapStates = data.FlapStates.Count;
            JFaction usa = FactionLoader.GetFactionByName("USA");
            for (int i = 0; i < 2; i++)
                UniAircraftLoader.SpawnAircraft("AV8B", usa, PilotSkill.Ace, new Vector3(0f, 1500f, i * 200f), Quaternion.identity, true);
            Assert.Equal(flapStates, data.FlapStates.Count);
        }
    }
}
