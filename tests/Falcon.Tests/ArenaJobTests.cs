/*
 * Drives the arena mission through the headless player from the main menu. Tests act by clicking
 * named UI elements, pressing or holding device actions and running game time, and read the
 * outcome from the shown UI lines and from game objects; some set game state directly to reach a
 * case quickly, such as pilot counts, base strength or a velocity. Click and Press always run two
 * frames after acting so that the UI has reacted before the next assertion. Waits use
 * Player.RunUntil with a time limit, so a stalled game fails an assertion instead of hanging.
 * Ending a sortie goes in one order: open the menu, finish, confirm, wait for the results, then
 * confirm back to the arena menu.
 */
using System;
using System.IO;
using System.Linq;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Arena2;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;
using Xunit;

namespace Falcon.Tests
{
    // The arena mission "Island" from the main menu: its menu, bases, ground forces and patrol, sorties from the
    // home base with their results, rearming on the ground, the capture of the enemy base, and the way back.
    public class ArenaJobTests : GameStartTest
    {
        /// <summary>
        /// Action indices for Devices: Press taps OpenMenu, NextWeapon, ThrottleMax or
        /// ThrottleZero; FireGun, ThrottleUp and Brakes are held with SetButton; NozzleAxis is set
        /// with SetAxis.
        /// </summary>
        const int OpenMenu = 57, NextWeapon = 71, FireGun = 58, ThrottleUp = 3, ThrottleZero = 110, ThrottleMax = 111,
            NozzleAxis = 11, Brakes = 53;

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test starts here: it
        /// enters the arena from the main menu, waits up to 10 seconds for it to run, then runs 1.5
        /// more seconds of game time, which the tests expect to be long enough for the formations
        /// and the patrol to exist.
        /// </summary>
        public ArenaJobTests()
        {
            ToMainMenu();
            Assert.True(UserInterface.Click("ArenaButton"));
            Assert.True(Player.RunUntil(() => Arena.IsArenaRunning, 10f));
            Player.RunSeconds(1.5f);
        }

        /// <summary>
        /// Read on each use and never cached, so it follows whatever ArenaGame.Instance holds when
        /// read, such as after the arena is left and entered again.
        /// </summary>
        static ArenaGame Arena => ArenaGame.Instance;

        static StrategicTarget2 Base(string name) => StrategicTarget2.AllLoadedTargetsByMapName[name];

        /// <summary>
        /// Needs the whole line to match; use Line for a prefix.
        /// </summary>
        static bool Shown(string line) => UserInterface.Lines().Contains(line);

        /// <summary>
        /// The first shown line starting with the prefix, or null when there is none; Results
        /// relies on that null through its ?. check.
        /// </summary>
        static string Line(string start) => UserInterface.Lines().Find(line => line.StartsWith(start));

        /// <summary>
        /// Single throws unless exactly one formation has the coalition, so using this helper also
        /// checks that each side has one formation.
        /// </summary>
        static VehicleFormation Formation(Coalition coalition) => VehicleFormation.AllFormations.Single(f => f.Coalition == coalition);

        static void Click(string name)
        {
            // The element's name is the assertion message, so a failed click says which element
            // could not be clicked.
            Assert.True(UserInterface.Click(name), name);
            Player.RunFrames(2);
        }

        static void Press(int action)
        {
            Devices.PressButton(action);
            Player.RunFrames(2);
        }

        static void TakeOff()
        {
            Click("TakeOffButton");
            // Up to 5 seconds for the mission to start, then half a second more before the test
            // looks at the aircraft.
            Assert.True(Player.RunUntil(() => FlightGame.Instance.IsMissionInProgress, 5f));
            Player.RunSeconds(0.5f);
        }

        // The arena results over the arena menu, once all of their text is shown.
        static string Results()
        {
            // The text fills in over time; it counts as complete once its last part, such as
            // "Bases: 1/2 (50%)", closes its colour tag. A missing line makes the condition false,
            // not an exception.
            Assert.True(Player.RunUntil(() => Line("ResultsTextbox: ")?.EndsWith("%)</color>") == true, 10f));
            return Line("ResultsTextbox: ");
        }

        // The fuel weight the rearm dialog's statistics show.
        static int FuelKg() => int.Parse(System.Text.RegularExpressions.Regex.Match(Line("Stats: "), @"Fuel: <pos=60%>(\d+)kg").Groups[1].Value);

        [Fact]
        public void TheMissionOpensItsMenuOverTheIslandWithBasesForcesAndPatrol()
        {
            Assert.Equal("Island", Arena.ArenaParams.Mission.Name);
            Assert.False(FlightGame.Instance.HasPlayer);
            // Each expected line is its own assertion message, so a failure names the line that
            // was missing.
            foreach (string shown in new[] { "[TakeOffButton] Take Off", "[ExitArenaButton] Exit Arena", "BlueTickets: 200", "RedTickets: 200",
                "NameText: East Base | ", "NameText: West Base | " })
                Assert.True(Shown(shown), shown);
            Assert.Equal("ObjectivesText: Objectives |  | Primary > | <color=white>Capture West Base</color> |  | Secondary > | ", Line("ObjectivesText: "));
            Assert.Equal("SummaryText: Mission Summary |  | Homebase > | <color=white>East Base</color> | Pilots > | <color=white>10</color> | " +
                "Aircraft > | <color=white>AV8B</color> | Loadout > | <color=white>Light Attack</color> | ", Line("SummaryText: "));
            Assert.Same(Base("EastBase"), Arena.HomeBase);
            Assert.Equal(("USA", "USSR"), (Base("EastBase").Faction.Name, Base("WestBase").Faction.Name));
            Assert.True(Base("EastBase").IsTargetArenaActive && Base("WestBase").IsTargetArenaActive);

            // Each base sends out its platoon of four M113s at once; West Base's two Mig21bis go on patrol.
            VehicleFormation blue = Formation(Coalition.Blue), red = Formation(Coalition.Red);
            Assert.Equal((FormationRole.Capture, FormationRole.Defend), (blue.Role, red.Role));
            Assert.Equal(4, blue.Groups[0].Vehicles.Count);
            Assert.Same(Base("WestBase"), red.TargetStrategic);
            // With no player in the flight yet, as checked above, every live UniAircraft should
            // belong to the patrol.
            UniAircraft[] patrol = UnityEngine.Object.FindObjectsOfType<UniAircraft>();
            Assert.Equal(2, patrol.Length);
            Assert.All(patrol, aircraft => Assert.Equal(("Mig21bis", Coalition.Red), (aircraft.Data.Name, aircraft.Target.Coalition)));
            UniAircraft lead = patrol.Single(aircraft => aircraft.UniPilot.IsFlightLead);
            Assert.Equal(BehaviorType.CombatAirPatrol, lead.UniPilot.ActiveBehaviorType);

            // Distance baseline: the wait below gives the platoon 30 seconds to get 100 m closer
            // to West Base.
            float toWestBase = Vector3.Distance(blue.Position, Base("WestBase").transform.position);
            (Vector3 start, float altitude) = (lead.transform.position, lead.transform.position.y);
            // The blue platoon picks the enemy base and drives there; the patrol flies on up; one base each bleeds nothing.
            Assert.True(Player.RunUntil(() => Vector3.Distance(blue.Position, Base("WestBase").transform.position) < toWestBase - 100f, 30f));
            Assert.Same(Base("WestBase"), blue.TargetStrategic);
            Assert.True(Shown("StatusText: Capturing | West Base"));
            Assert.True(lead.Damage.IsAlive && lead.transform.position.y > altitude);
            Assert.True(Vector3.Distance(start, lead.transform.position) > 1000f);
            // Tickets are read after the platoon and patrol have been moving: neither side has
            // lost any from its 200.
            Assert.Equal((200, 200), (Arena.BlueTickets, Arena.RedTickets));
        }

        [Fact]
        public void ASortieTakesOffFromEastFieldAndEndsBackAtTheArenaMenu()
        {
            TakeOff();
            Assert.True(Arena.IsArenaSortieRunning);
            Assert.Equal(FlightGame.FlightType.Arena, FlightGame.Instance.Mode);
            Assert.Equal("Kestrel 1 (Player)", UniAircraft.Player.name);
            Assert.Equal("Light Attack", UniAircraft.Player.Stores.LastLoadoutName);
            Transform runway = GameLogic.Instance.LoadedMap.GetAirfieldByMapName("EastField").transform;
            // Taking off puts the player's aircraft within 200 m of the EastField airfield's
            // transform.
            Assert.True(Vector3.Distance(runway.position, UniAircraft.Player.transform.position) < 200f);
            Assert.True(Shown("FlightMessage(Clone): Touched down at East Base"));
            Assert.True(Shown("GunText: GUN 300"));
            Assert.False(Shown("[TakeOffButton] Take Off"));

            Press(OpenMenu);
            Assert.True(Shown("[FinishMissionButton] End Sortie"));
            Click("FinishMissionButton");
            Assert.True(Shown("TitleText: End Sortie?"));
            Click("Confirm");
            string results = Results();
            Assert.StartsWith("ResultsTextbox: <size=36><b>Results - Arena Flight</b></size>", results);
            foreach (string part in new[] { "Pilots Remaining > |   <color=white>10</color>", "Targets Captured > |   <color=white>None</color>",
                "Situation: <color=white>Neutral</color>", "Bases: 1/2 (50%)" })
                Assert.Contains(part, results);
            // By the time the results show, the sortie is over and the player's aircraft is gone.
            Assert.False(Arena.IsArenaSortieRunning);
            Assert.Null(UniAircraft.Player);

            Click("ConfirmButton");
            Player.RunSeconds(1f);
            Assert.True(Shown("[TakeOffButton] Take Off"));
            Assert.False(Shown("[ConfirmButton] Confirm"));
            Assert.False(Shown("GunText: GUN 300"));
            // A sortie ended without loss keeps all 10 pilots.
            Assert.Equal(10, Arena.PilotsAvailable);
        }

        [Fact]
        public void LandedAndStoppedAtTheHomeBaseThePlayerRearmsRefuelsAndChangesLoadout()
        {
            TakeOff();
            // Nozzles down and full throttle lift the Harrier off its wheels for a gun burst; then idle and brakes.
            Devices.SetAxis(NozzleAxis, 1f);
            Press(ThrottleMax);
            Assert.True(Player.RunUntil(() => !UniAircraft.Player.LandingGear.IsWeightOnWheels, 10f));
            // Fires the gun for one second of game time, so the count checked below must fall
            // between 1 and 299 of the full 300.
            Devices.SetButton(FireGun, true);
            Player.RunSeconds(1f);
            Devices.SetButton(FireGun, false);
            Press(ThrottleZero);
            Devices.SetButton(Brakes, true);
            // Brakes stay held until rearming is allowed, for up to 15 seconds, then are let go.
            Assert.True(Player.RunUntil(() => FlightGame.Instance.GetIsRearmAllowed(), 15f));
            Devices.SetButton(Brakes, false);
            Assert.True(Shown("RearmText: [Cycle Weapon to Rearm]"));
            int rounds = UniAircraft.Player.FireControl.Gun.AmmoCount;
            Assert.InRange(rounds, 1, 299);

            Press(NextWeapon);
            Assert.True(Shown("[RearmRefuelButton] Rearm Refuel"));
            // The rearm dialog stops game time; ResumeButton sets it back to 1, as checked further
            // down.
            Assert.Equal(0f, Time.timeScale);
            Assert.StartsWith($"Stats: Loadout > |   <color=white>Light Attack</color> | Gun > |   <color=white>{rounds}</color> | " +
                "Stores > |   <color=white>2x AIM-9L Sidewinder</color> |   <color=white>2x Mk 82</color> | Fuel > ", Line("Stats: "));
            int fuelKg = FuelKg();
            // Fuel must be below full here, so the refuel has something to add, which FuelKg then
            // shows as a larger weight.
            Assert.True(UniAircraft.Player.Fuel.GetNormalizedFuel() < 0.998f);

            Click("RearmRefuelButton");
            Assert.Contains("Gun > |   <color=white>300</color>", Line("Stats: "));
            Assert.Contains("Fuel > |   <color=white>100%</color>", Line("Stats: "));
            Assert.Equal(1f, UniAircraft.Player.Fuel.GetNormalizedFuel());
            Assert.True(FuelKg() > fuelKg);

            Click("SelectLoadoutButton");
            Assert.True(Shown("TitleText: Select Loadout"));
            Click("Strike");
            // Choosing Strike changes the stores to 4x Mk 82 and keeps the freshly refilled 300
            // gun rounds.
            Assert.StartsWith("Stats: Loadout > |   <color=white>Strike</color> | Gun > |   <color=white>300</color> | Stores > |   <color=white>4x Mk 82</color>", Line("Stats: "));

            Click("ResumeButton");
            Assert.False(Shown("[RearmRefuelButton] Rearm Refuel"));
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("Strike", FlightGame.Instance.LastLoadout);
            Assert.True(Shown("WeaponText: Mk82 4"));

            // Ending the sortie from the rearm dialog; the next sortie takes the chosen loadout.
            Press(NextWeapon);
            Click("EndSortieButton");
            Click("Confirm");
            Results();
            Click("ConfirmButton");
            Player.RunSeconds(1f);
            Assert.Contains("Loadout > | <color=white>Strike</color>", Line("SummaryText: "));
            TakeOff();
            Assert.Equal("Strike", UniAircraft.Player.Stores.LastLoadoutName);
        }

        [Fact]
        public void UnderThrottleTheWeaponCycleButtonCyclesWeaponsInsteadOfRearming()
        {
            TakeOff();
            Assert.True(FlightGame.Instance.GetIsRearmAllowed());
            // Holding throttle up for half a second, then letting go and running one frame, must
            // make rearming no longer allowed.
            Devices.SetButton(ThrottleUp, true);
            Player.RunSeconds(0.5f);
            Devices.SetButton(ThrottleUp, false);
            Player.Frame();
            Assert.False(FlightGame.Instance.GetIsRearmAllowed());

            Press(NextWeapon);
            Assert.False(Shown("[RearmRefuelButton] Rearm Refuel"));
            // The player flies the Light Attack loadout, whose 2x Mk 82 shows as "Mk82 2" once
            // NextWeapon selects it.
            Assert.True(Shown("WeaponText: Mk82 2"));
            Assert.True(Shown("FlightMessage(Clone): Selected Mk82"));

            // Pushed sideways at 3 m/s on the runway, its wheels skid at their grip limit and take a while to stop it.
            UniAircraft aircraft = UniAircraft.Player;
            aircraft.Rigidbody.velocity = aircraft.transform.right * 3f;
            Player.RunSeconds(0.1f);
            // From 3 m/s, the sideways speed after 0.1 seconds must lie between 2 and 2.9 m/s: it
            // loses between 0.1 and 1 m/s, so it slows but does not stop at once.
            Assert.InRange(Vector3.Dot(aircraft.Rigidbody.velocity, aircraft.transform.right), 2f, 2.9f);
        }

        [Fact]
        public void ALostPilotCostsTicketsAndWithFewPilotsLeftTheWarningCanBeTurnedOff()
        {
            // Starting from 4 pilots, the loss below leaves 3, which brings up the low pilots
            // warning after the results.
            Arena.PilotsAvailable = 4;
            // Reduced damage halves what the player's aircraft takes, but an instant loss stays one.
            GameSettings.Gameplay.Damage2 = Game2.Settings.PlayerDamage.Reduced;
            TakeOff();
            UniAircraft.Player.Damage.InstantlyDestroy();
            // Half a second for the loss to count against the pilots and the tickets.
            Player.RunSeconds(0.5f);
            Assert.Equal(3, Arena.PilotsAvailable);
            // An attacker costs its side ten tickets.
            Assert.Equal((190, 200), (Arena.BlueTickets, Arena.RedTickets));
            Assert.True(Shown("FlightMessage(Clone): <color=#5096FF>Kestrel 1 (Player)</color> crashed."));

            Press(OpenMenu);
            Click("FinishMissionButton");
            Click("Confirm");
            string results = Results();
            Assert.Contains("<color=red>Killed in Action</color>", results);
            // The remaining count shows with two digits, "03", in an amber colour instead of
            // white.
            Assert.Contains("Pilots Remaining > |   <color=#FFB000>03</color>", results);
            Click("ConfirmButton");

            Assert.True(Shown("Header: Pilots"));
            Assert.True(Shown("[DontShowAgainToggle] Dont Show Again (off)"));
            Click("DontShowAgainToggle");
            Click("CloseButton");
            Assert.False(Shown("Header: Pilots"));
            Assert.False(GameSettings.OneTime.showLowPilotWarning);
            // The toggle is checked in memory and in the OneTime.cfg file under the test's data
            // path, as JSON.
            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(dataPath, "Settings", "OneTime.cfg")));
            Assert.False((bool)saved["showLowPilotWarning"]);
            Player.RunSeconds(1f);
            // The warning stays off, but the summary still shows the low count in amber.
            Assert.Contains("Pilots > | <color=#FFB000>03</color>", Line("SummaryText: "));
        }

        [Fact]
        public void ClosingTheWarningWithTheBoxClearAsksAgainAfterTheNextSortie()
        {
            // With 3 pilots and no losses, each of the two sorties ends with 3 left, so the
            // warning shows both times.
            Arena.PilotsAvailable = 3;
            for (int sortie = 0; sortie < 2; sortie++)
            {
                TakeOff();
                Press(OpenMenu);
                Click("FinishMissionButton");
                Click("Confirm");
                Results();
                Click("ConfirmButton");
                Assert.True(Shown("Header: Pilots"));
                Click("CloseButton");
                Assert.False(Shown("Header: Pilots"));
                // Closing without ticking the box keeps the warning on, which is why the second
                // pass sees it again.
                Assert.True(GameSettings.OneTime.showLowPilotWarning);
                Player.RunSeconds(1f);
            }
        }

        [Fact]
        public void APlatoonHoldingTheWornEnemyBaseCapturesItAndWinsTheMission()
        {
            // The blue platoon has reached West Base, whose strength is nearly spent.
            StrategicTarget2 westBase = Base("WestBase");
            // Strength set low so that the capture below ends quickly.
            westBase.Strength = 3;
            // One of its buildings, which has no ruined model, is bombed and falls out of sight.
            Transform model = westBase.CriticalBuildings[0].transform.Find("Model");
            westBase.CriticalBuildings[0].GetComponent<Damage.Damageable>().InstantlyDestroy();
            // Up to 6 seconds for the destroyed building's model to be hidden.
            Assert.True(Player.RunUntil(() => !model.gameObject.activeSelf, 6f));
            foreach (JVehicle vehicle in Formation(Coalition.Blue).Groups.SelectMany(group => group.Vehicles))
                vehicle.transform.position = westBase.transform.position + new Vector3(0f, 0f, 100f);

            // Its label on the map tells of the capture as it goes, and of the damage.
            Assert.True(Player.RunUntil(() => westBase.IsBeingCaptured, 5f));
            Player.Frame();
            // The percentage comes from the strength at that frame: a strength of 3 expects
            // "Capturing 97%".
            Assert.True(Shown($"NameText: West Base | Capturing {100 - westBase.Strength}% | <color=grey>50% Damaged</color>"));
            Assert.True(Player.RunUntil(() => westBase.Coalition == Coalition.Blue, 10f));
            Assert.Equal("USA", westBase.Faction.Name);
            // Once captured, the base is back near full strength, between 90 and 100.
            Assert.InRange(westBase.Strength, 90, 100);
            // The new owner gets the base's buildings back standing.
            Assert.False(westBase.CriticalBuildings[0].IsDestroyed);
            Assert.True(model.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, model.localPosition);
            Player.RunSeconds(1.5f);
            Assert.True(Arena.IsArenaMissionComplete);
            // The colour of the capture message is not fixed here, so only its start and end are
            // checked.
            Assert.Contains(UserInterface.Lines(), line => line.Contains("West Base</color> has been captured by <color=#") && line.EndsWith(">United States</color>."));
            foreach (string shown in new[] { "FlightMessage(Clone): Primary Objectives Complete.", "MissionCompleteText: MISSION COMPLETE",
                "FinishHeader: Victory", "FinishText: All primary objectives complete.", "[FinishContinueFlyingButton] Close" })
                Assert.True(Shown(shown), shown);
            // A met objective is shown struck through.
            Assert.Contains("<s>", Line("ObjectivesText: "));

            // The session is decided: tickets hold although Blue now owns every base.
            (int, int) tickets = (Arena.BlueTickets, Arena.RedTickets);
            Player.RunSeconds(3f);
            // Three more seconds of game time leave both ticket counts exactly as they were when
            // the mission was won.
            Assert.Equal(tickets, (Arena.BlueTickets, Arena.RedTickets));
            Click("FinishContinueFlyingButton");
            Assert.False(Shown("FinishHeader: Victory"));
            Assert.True(Shown("[TakeOffButton] Take Off"));
        }

        [Fact]
        public void WithNoPilotsLeftTheMissionIsLostAndNoSortieCanStart()
        {
            Arena.PilotsAvailable = 0;
            // 1.5 seconds with no pilots are enough for the mission to end in defeat.
            Player.RunSeconds(1.5f);
            Assert.True(Arena.IsArenaMissionComplete);
            foreach (string shown in new[] { "FinishHeader: Defeat", "MissionFailText: MISSION FAILED", "[TakeOffButton] No available pilots (disabled)" })
                Assert.True(Shown(shown), shown);
            // Calls UserInterface.Click directly, because the Click helper would assert that the
            // click worked; a disabled button must refuse it.
            Assert.False(UserInterface.Click("TakeOffButton"));

            // The finish dialog's main menu button leaves the arena.
            Click("FinishMainMenuButton");
            Assert.True(Player.RunUntil(() => !Arena.IsArenaRunning, 10f));
        }

        [Fact]
        public void ExitArenaReturnsToTheMainMenuAndTheNextSessionStartsAfresh()
        {
            Click("ExitArenaButton");
            // Waits for both the arena to stop and the main menu's Arena button to show, so the
            // menu is back before the checks.
            Assert.True(Player.RunUntil(() => !Arena.IsArenaRunning && Shown("[ArenaButton] Arena"), 10f));
            Assert.False(SceneManager.GetSceneByName("FlightGame").isLoaded);
            Assert.False(StrategicTarget2.IsArenaRunning);
            Assert.Empty(VehicleFormation.AllFormations);
            Assert.False(Shown("[TakeOffButton] Take Off"));
            Assert.Equal("ActionIsland", GameLogic.Instance.LoadedMap.MapName);

            // A second of game time passes on the main menu before the arena is entered again.
            Player.RunSeconds(1f);
            Click("ArenaButton");
            Assert.True(Player.RunUntil(() => Arena.IsArenaRunning, 10f));
            Player.RunSeconds(1.5f);
            // The new session again has two formations and a two-aircraft patrol, as the first
            // test finds after the constructor.
            Assert.Equal(2, VehicleFormation.AllFormations.Count);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<UniAircraft>().Length);
            Assert.True(Shown("[TakeOffButton] Take Off"));
        }
    }
}
