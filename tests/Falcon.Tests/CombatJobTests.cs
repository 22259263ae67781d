/*
 * Drives the game from its start through the Quick Battle panel into flights and back to the main
 * menu, asserting on UI text, flight state and physics. The constructor leaves each test on the
 * quick battle panel. Click and Pick run two frames after each click, so every UI step has settled
 * before the next assert. Fly waits for the flight scene and a mission in progress; EndSortie goes
 * from the pause menu to the results text. In between, tests move aircraft directly, drive Rewired
 * actions through Devices and wait on game state with Player.RunUntil.
 */
using System;
using System.IO;
using System.Linq;
using Falcon.Constants;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Arena2;
using Falcon.Game2.Cameras;
using Falcon.Game2.InstantAction;
using Falcon.Stores;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Falcon.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Falcon.Tests
{
    // The combat jobs from the program's start: the dogfight and strike quick missions with their option panels,
    // the weapons, photo mode and the player's death, up to the results over the main menu.
    public class CombatJobTests : GameStartTest
    {
        /// <summary>
        /// Rewired action ids, passed as they are to Devices.PressButton, SetButton and SetAxis.
        /// </summary>
        const int FireGun = 58, ReleaseWeapon = 59, NextWeapon = 71, LockTarget = 100, OpenMenu = 57, Pitch = 0;

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test first waits three
        /// seconds and then opens Quick Battle.
        /// </summary>
        public CombatJobTests()
        {
            Player.RunSeconds(3f);
            Click("QuickBattleButton");
        }

        static void Click(string name)
        {
            // The control's name is the assert message, so a failed click names the missing
            // control.
            Assert.True(UserInterface.Click(name), name);
            Player.RunFrames(2);
        }

        // Clicks the entry of that label in a list dialog.
        static void Pick(string dialog, string label)
        {
            // Matches entries by the text of their first TMP_Text child. First throws if no entry
            // has that label.
            Button entry = GameObject.Find(dialog).GetComponentsInChildren<Button>()
                .First(b => b.GetComponentInChildren<TMP_Text>().text == label);
            Assert.True(UserInterface.Click(entry.gameObject), label);
            Player.RunFrames(2);
        }

        /// <summary>
        /// Reads the label text of a button's child.
        /// </summary>
        static string Label(string button) => UserInterface.Find(button).GetComponentInChildren<TMP_Text>().text;

        /// <summary>
        /// Reads a TMP_Text on the named object itself, unlike Label.
        /// </summary>
        static string Text(string name) => UserInterface.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Looks the text up as a direct child of the named dialog, for names that occur in more
        /// than one dialog.
        /// </summary>
        static string Text(string dialog, string name) => GameObject.Find(dialog).transform.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>
        /// True if any line on screen contains the text, not only if a line equals it.
        /// </summary>
        static bool Shows(string text) => UserInterface.Lines().Any(line => line.Contains(text));

        /// <summary>
        /// Null until the flight scene has loaded.
        /// </summary>
        static FlightGame Flight => FlightGame.Instance;

        static void ChooseMission(string mission)
        {
            Click("MissionButton");
            Pick("MultiSelectDialog", mission);
        }

        // Sets a wing's count through the wing selection dialog.
        static void SetWing(string button, int count)
        {
            Click(button);
            Click($"Count{count}Button");
            Click("ConfirmButton");
        }

        static void Fly()
        {
            // Waits up to 20 s for the flight scene, the player aircraft and a mission in
            // progress. A mission that is already over never satisfies this wait.
            Click("FlyButton");
            Assert.True(Player.RunUntil(() => Flight != null && Flight.HasPlayer && Flight.IsMissionInProgress, 20f));
            Player.RunFrames(2);
        }

        // The pause menu's end button, then the results over the main menu.
        static string EndSortie(string label)
        {
            // Opens the pause menu and checks the end button's label first, since it reads
            // differently before and after the mission ends.
            Devices.PressButton(OpenMenu);
            Player.RunFrames(3);
            Assert.Equal(label, Label("FinishMissionButton"));
            Click("FinishMissionButton");
            // Waits until the results box exists and has text, because it can appear before it is
            // filled.
            Assert.True(Player.RunUntil(() => UserInterface.Find("ResultsTextbox") != null && Text("ResultsTextbox").Length > 0, 20f));
            return Text("ResultsTextbox");
        }

        // The flights of this sortie (the list keeps those of earlier sorties whose aircraft were unloaded).
        static UniFlight[] Flights => UniFlight.AllFlights.Where(f => f.Lead != null).ToArray();

        /// <summary>
        /// The first aircraft on the red coalition. First throws if there is none.
        /// </summary>
        static UniAircraft Enemy => UnityEngine.Object.FindObjectsOfType<UniAircraft>().First(a => a.Target.Coalition == Coalition.Red);

        // Puts the aircraft ahead of the player's gun, on the player's course and speed.
        static void PlaceAhead(UniAircraft aircraft, float metres)
        {
            Transform player = UniAircraft.Player.transform;
            aircraft.transform.SetPositionAndRotation(player.position + player.forward * metres, player.rotation);
            // The rigidbody's position is written too, so the physics body and transform agree
            // before the next step.
            aircraft.Rigidbody.position = aircraft.transform.position;
            aircraft.Rigidbody.velocity = UniAircraft.Player.Rigidbody.velocity;
        }

        [Fact]
        public void DogfightWingsFromTheDialogFightAtTheAnchorsAndTheKillCompletesTheMission()
        {
            ChooseMission("Dogfight");
            Assert.StartsWith("<b>Dogfight</b>", Text("UIRoot", "Description"));

            Click("Allied1Button");
            // A single page of aircraft shows as 01/01.
            Assert.Equal("01/01", Text("WingSelectDialog", "PageCounter"));
            Pick("WingSelectDialog", "AV-8B Harrier II");
            Assert.StartsWith("<color=white><b>AV-8B Harrier II</b></color>", Text("WingSelectDialog", "Description"));
            Click("Count1Button");
            Click("SkillAceButton");
            Click("ConfirmButton");
            // The button label joins count, skill and aircraft name.
            Assert.Equal("1 Ace AV-8B Harrier II", Label("Allied1Button"));
            SetWing("Enemy1Button", 1);
            // A wing left at its defaults reads Rookie MiG-21bis.
            Assert.Equal("1 Rookie MiG-21bis", Label("Enemy1Button"));
            Click("Enemy2Button");
            Click("Count3Button");
            // Cancel drops the count chosen in the dialog, so the wing stays at 0.
            Click("CancelButton");
            Assert.Equal("0 Rookie MiG-21bis", Label("Enemy2Button"));
            Click("DistanceButton");
            Pick("MultiSelectDialog", "1 miles");
            Fly();

            Assert.Equal(FlightGame.FlightType.Dogfight, Flight.Mode);
            // Three flights: the player's, the allied Harrier wing and the enemy MiG wing.
            Assert.Equal(3, Flights.Length);
            QuickMissionPlaneSpawns spawns = GameLogic.Instance.LoadedMap.DogfightSpawns;
            // The player leads a blue flight too, so the allied wing is the blue flight the player
            // does not lead.
            UniFlight allies = Flights.Single(f => f.Coalition == Coalition.Blue && f.Lead != UniAircraft.Player);
            UniFlight enemies = Flights.Single(f => f.Coalition == Coalition.Red);
            Assert.Equal("AV8B", allies.Lead.Data.Name);
            Assert.Equal(PilotSkill.Ace, allies.Lead.UniPilot.Skill);
            Assert.Equal("Mig21bis", enemies.Lead.Data.Name);
            // The chosen distance of 1 mile shows up as an anchor spacing of 1851–1853 m.
            Assert.InRange(Vector3.Distance(spawns.BlueAnchor.position, spawns.RedAnchor.position), 1851f, 1853f);
            Assert.True(Vector3.Distance(enemies.Lead.transform.position, spawns.RedAnchor.position) < 600f);
            Assert.True(Vector3.Distance(allies.Lead.transform.position, spawns.BlueAnchor.position) < 600f);
            Assert.InRange(UniAircraft.Player.transform.position.y, 1400f, 1500f);

            // The wings see each other on radar and turn from their orbit to fight.
            bool Fights(UniFlight f) => f.ActiveType == MissionType.AttackFlight && f.Lead.UniPilot.ActiveBehaviorType is BehaviorType.Pursuit or BehaviorType.Break or BehaviorType.Dogfight;
            // Before contact, the enemies fly their path.
            Assert.Equal(MissionType.FlyPath, enemies.ActiveType);
            Assert.True(Player.RunUntil(() => Fights(allies) || Fights(enemies), 15f));

            // The player locks the enemy on radar and shoots it down with a Sidewinder.
            UniAircraft enemy = enemies.Lead;
            string enemyName = enemy.name;
            // 1000 m straight ahead is close enough for the radar to list the enemy within two
            // seconds.
            PlaceAhead(enemy, 1000f);
            Assert.True(Player.RunUntil(() => UniAircraft.Player.Radar.DetectedTargets.Contains(enemy.Target), 2f));
            Devices.PressButton(LockTarget);
            Player.RunFrames(3);
            Assert.Equal(enemy.Target, UniAircraft.Player.Radar.LockedTarget);
            // The weapon selected at the start is the Sidewinder, as the kill event below shows.
            Devices.PressButton(ReleaseWeapon);
            // The flight counts as destroyed before its aircraft object is gone, so the wait below
            // covers the aircraft separately.
            Assert.True(Player.RunUntil(() => enemies.IsDestroyed, 10f));
            Player.RunFrames(2);
            Assert.True(Shows("<b>MISSION COMPLETE!</b>"));
            // Unity's == makes a destroyed aircraft equal null, so either outcome ends the wait.
            Assert.True(Player.RunUntil(() => enemy == null || enemy.Damage.IsDestroyed, 20f));
            Assert.Contains(Flight.FlightResults.FlightEvents, e => e.Event.Contains("Kestrel 1 (Player)</color> [AIM-9L Sidewinder] <color=#") && e.Event.EndsWith($">{enemyName}</color>"));
            // One player kill, taken from the player's kill log.
            Assert.Equal(1, Flight.FlightResults.KillLogs[FlightResults.KillLogOwner.Player].GetTotal());

            string results = EndSortie("End Sortie");
            Assert.StartsWith("<size=36><b>Results - Dogfight</b></size>", results);
            Assert.Contains("<color=yellow>Success</color>\n  1/1 flights destroyed", results);
            // The results open on the first of three pages, Player Kills.
            Assert.Equal("Player Kills (1/3)", Text("PageCounterText"));
            Assert.Contains("Fighters: 1", Text("InfoTextBox"));
            Click("ConfirmButton");
            // Confirm returns to the main menu, where the Quick Battle button is listed again.
            Assert.Contains(UserInterface.Lines(), line => line.StartsWith("[QuickBattleButton]"));
        }

        [Fact]
        public void StrikeOnWestBaseWithFormationsAndWingsEndsWhenTheBombsLevelItsBuildings()
        {
            ChooseMission("Strike");
            Assert.StartsWith("<b>Strike</b>", Text("UIRoot", "Description"));
            Click("FriendlyFactionButton");
            Pick("MultiSelectDialog", "United States");
            // Picking the United States as the friendly side sets the enemy faction to the Soviet
            // Union.
            Assert.Equal("Soviet Union", Label("EnemyFactionButton"));
            Click("TargetButton");
            Pick("MultiSelectDialog", "West Base");
            Assert.Equal("West Base", Label("TargetButton"));
            Click("FriendlyFormation1Button");
            Pick("MultiSelectDialog", "Mechanized Platoon");
            Click("EnemyFormation1Button");
            Pick("MultiSelectDialog", "Mechanized Platoon");
            Assert.Equal("Mechanized Platoon", Label("EnemyFormation1Button"));
            // The second enemy formation stays None when only the first is chosen.
            Assert.Equal("None", Label("EnemyFormation2Button"));
            SetWing("Allied1Button", 1);
            // An enemy wing count of 0 leaves only the player's flight and one allied flight.
            SetWing("Enemy1Button", 0);
            Assert.Equal("0 Rookie MiG-21bis", Label("Enemy1Button"));
            // Counted before flying, because the list also holds formations that already exist.
            int formationsBefore = VehicleFormation.AllFormations.Count;
            Fly();

            Assert.Equal(FlightGame.FlightType.Strike, Flight.Mode);
            StrategicTarget2 target = StrategicTarget2.AllLoadedTargetsByMapName["WestBase"];
            Assert.Equal(Coalition.Red, target.Coalition);
            Assert.All(target.CriticalBuildings, b => Assert.True(b.GetComponent<Falcon.Targeting.Target>().IsTargetable));
            Assert.Equal(2, Flights.Length);
            // One new formation for each side's chosen platoon.
            Assert.Equal(formationsBefore + 2, VehicleFormation.AllFormations.Count);
            // The last formation added is tracked to check later that it moves.
            VehicleFormation convoy = VehicleFormation.AllFormations.Last();
            Vector3 convoyStart = convoy.Position;
            UniAircraft player = UniAircraft.Player;
            // The strike loadout starts with four Mk82s.
            Assert.Equal("Mk82 4", Text("WeaponText"));
            Vector3 toTarget = target.transform.position - player.transform.position;
            // The player starts 4–5.5 km from the base on the horizontal plane, heading within 5°
            // of it.
            Assert.InRange(new Vector2(toTarget.x, toTarget.z).magnitude, 4000f, 5500f);
            Assert.True(Vector3.Angle(new Vector3(toTarget.x, 0f, toTarget.z), player.transform.forward) < 5f);

            // The bombs go when the launcher's predicted impact reaches the buildings.
            Launcher launcher = player.FireControl.GetSelectedLauncher();
            // Due is true when the predicted impact hits something and the target lies less than
            // 10 m beyond it along the player's heading. For example, an impact 50 m short gives
            // 50 and is not due, while an impact 5 m short gives 5 and is due.
            bool Due()
            {
                (bool hits, RaycastHit impact) = launcher.GetPredictedImpactPoint(player.Rigidbody.velocity, 30f);
                return hits && Vector3.Dot(target.transform.position - impact.point, player.transform.forward) < 10f;
            }
            Assert.True(Player.RunUntil(Due, 40f));
            // Four presses with three frames each release all four bombs, one press at a time.
            for (int i = 0; i < 4; i++)
            {
                Devices.PressButton(ReleaseWeapon);
                Player.RunFrames(3);
            }
            Assert.Equal("Mk82 0", Text("WeaponText"));
            Assert.True(Shows("Mk82 released"));
            // The test waits for two critical buildings to be destroyed.
            Assert.True(Player.RunUntil(() => target.GetCriticalTargetDestroyedCount() == 2, 20f));
            Player.RunFrames(2);
            Assert.True(Shows("<b>MISSION COMPLETE!</b>"));
            // The convoy has moved more than 100 m from its start during the run.
            Assert.True(Vector3.Distance(convoy.Position, convoyStart) > 100f);

            string results = EndSortie("End Sortie");
            Assert.StartsWith("<size=36><b>Results - Strike</b></size>", results);
            // Both critical buildings count as targets: 2/2.
            Assert.Contains("<color=yellow>Success</color>\n  2/2 targets destroyed", results);
            Assert.Contains("Structures: 2", Text("InfoTextBox"));
            Click("ConfirmButton");
        }

        [Fact]
        public void TheTriggerFiresTheGunWhoseRoundsHitAndTheSidewinderIsSelectedAndReleased()
        {
            ChooseMission("Dogfight");
            // No allies and one enemy, so Enemy is unambiguous.
            SetWing("Allied1Button", 0);
            SetWing("Enemy1Button", 1);
            Fly();
            UniAircraft player = UniAircraft.Player, enemy = Enemy;
            // The gun starts with 300 rounds and two AIM9s are loaded.
            Assert.Equal("GUN 300", Text("GunText"));
            Assert.Equal("AIM9 2", Text("WeaponText"));

            // At 150 m ahead, on the player's course and speed, the enemy is in the gun's line.
            PlaceAhead(enemy, 150f);
            Devices.SetButton(FireGun, true);
            Player.RunSeconds(0.5f);
            Devices.SetButton(FireGun, false);
            Player.RunFrames(2);
            int ammo = player.FireControl.Gun.AmmoCount;
            // About 30 rounds in half a second: 300 - 270.
            Assert.InRange(ammo, 265, 275);
            Assert.Equal($"GUN {ammo}", Text("GunText"));
            Assert.True(enemy.Damage.HitPoints < 300);
            // The hit is credited to the player's target with the GAU12.
            Assert.Equal(player.Target, enemy.Damage.MostRecentDamage.SourceTarget);
            Assert.Equal("GAU12", enemy.Damage.MostRecentDamage.Weapon);
            Player.RunSeconds(0.5f);
            // Once the trigger is released, the round count no longer changes.
            Assert.Equal(ammo, player.FireControl.Gun.AmmoCount);

            Devices.PressButton(NextWeapon);
            Player.RunFrames(3);
            Assert.True(Shows("Selected AIM9"));
            Devices.PressButton(ReleaseWeapon);
            Player.RunFrames(3);
            Assert.True(Shows("AIM9 released"));
            Assert.Equal("AIM9 1", Text("WeaponText"));
            // Single throws unless exactly one munition has launched.
            Munition missile = UnityEngine.Object.FindObjectsOfType<Munition>().Single(m => m.IsLaunched);
            // The launched missile is no longer parented to the aircraft.
            Assert.Null(missile.transform.parent);
            Vector3 launchedAt = missile.transform.position;
            Player.RunSeconds(1f);
            // In one second the missile covers more than 1.2 times the player's speed, so it is
            // flying faster than the launching aircraft.
            Assert.True(Vector3.Distance(missile.transform.position, launchedAt) > player.Rigidbody.velocity.magnitude * 1.2f);
        }

        [Fact]
        public void OnTheRunwayTheTriggerHoldsFire()
        {
            // Choosing a runway start puts the player on the ground.
            Click("StartLocationButton");
            Pick("MultiSelectDialog", "Runway");
            Fly();
            Assert.True(UniAircraft.Player.LandingGear.IsWeightOnWheels);
            Devices.SetButton(FireGun, true);
            Player.RunSeconds(0.5f);
            Devices.SetButton(FireGun, false);
            // With weight on wheels, half a second of trigger leaves all 300 rounds.
            Assert.Equal(300, UniAircraft.Player.FireControl.Gun.AmmoCount);
        }

        [Fact]
        public void PhotoModeFromThePauseMenuKeepsTheGamePausedAndTheShutterWritesAScreenshot()
        {
            Fly();
            UniAircraft player = UniAircraft.Player;
            Devices.PressButton(OpenMenu);
            Player.RunFrames(3);
            Assert.True(Flight.IsPauseMenuOpen);
            Assert.True(GamePause.IsPaused);
            // The pause menu stops game time.
            Assert.Equal(0f, Time.timeScale);

            Click("PhotoModeButton");
            Assert.Equal(FalconCameraController.CameraMode.Photo, Flight.Cameras.Mode);
            // Photo mode closes the pause menu but keeps the game paused.
            Assert.False(Flight.IsPauseMenuOpen);
            Assert.True(GamePause.IsPaused);
            Assert.StartsWith("<b>Photo mode</b>", Text("statusBox"));
            // The camera starts at the cockpit, at the aircraft's altitude above the sea (in feet).
            int altitude = int.Parse(System.Text.RegularExpressions.Regex.Match(Text("statusBox"), @"Altitude: <pos=180>(-?\d+)").Groups[1].Value);
            // Within 30 ft of the aircraft's own altitude.
            Assert.InRange(altitude, player.FlightStats.AltitudeFeet - 30f, player.FlightStats.AltitudeFeet + 30f);
            Vector3 frozenAt = player.transform.position;
            Player.RunSeconds(0.5f);
            // Time is stopped, so the aircraft does not move.
            Assert.Equal(frozenAt, player.transform.position);

            // The PNGs already present are listed, so the new shot can be found with Except. A
            // missing folder counts as empty.
            string[] before = Directory.Exists(Directories.Screenshots) ? Directory.GetFiles(Directories.Screenshots, "*.png") : new string[0];
            // While mouse button 1 is held, the photo mode text is hidden.
            Devices.SetMouseButton(1, true);
            Player.RunFrames(2);
            Assert.False(Shows("Photo mode"));
            // A click of button 0 writes the shot.
            Devices.PressMouseButton(0);
            Player.RunFrames(3);
            Devices.SetMouseButton(1, false);
            Player.RunFrames(2);
            // Releasing button 1 brings the status text back.
            Assert.True(Shows("Photo mode"));
            // Exactly one new PNG must have appeared.
            string shot = Directory.GetFiles(Directories.Screenshots, "*.png").Except(before).Single();
            try
            {
                byte[] png = File.ReadAllBytes(shot);
                // The file starts with these four bytes.
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
                // Bytes 16–19, read big-endian, hold the image width in the PNG header, which must
                // match the screen width.
                Assert.Equal(Screen.width, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
                Assert.StartsWith(Application.productName + "-", Path.GetFileName(shot));
            }
            finally { File.Delete(shot); }

            Devices.PressButton(OpenMenu);
            Player.RunFrames(3);
            // Opening the menu leaves photo mode and reopens the pause menu.
            Assert.NotEqual(FalconCameraController.CameraMode.Photo, Flight.Cameras.Mode);
            Assert.True(Flight.IsPauseMenuOpen);
            Click("ResumeButton");
            Assert.False(GamePause.IsPaused);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void FlyingIntoTheGroundInADogfightIsAShootDownThatFailsTheMission()
        {
            ChooseMission("Dogfight");
            SetWing("Allied1Button", 0);
            SetWing("Enemy1Button", 1);
            Click("AltitudeButton");
            // The low 1000 ft start makes the crash come within the 30 s wait.
            Pick("MultiSelectDialog", "1000 ft");
            Fly();
            string pilot = UniAircraft.Player.name;
            // The Pitch axis is held at full until the player is killed, then released.
            Devices.SetAxis(Pitch, 1f);
            Assert.True(Player.RunUntil(() => Flight.IsPlayerKilled, 30f));
            Devices.SetAxis(Pitch, 0f);
            Player.RunFrames(2);
            Assert.True(Shows("<b>Shot down!</b>"));
            Assert.True(Shows("(Press escape to end mission.)"));
            // The player's death ends the mission and switches to the free camera.
            Assert.False(Flight.IsMissionInProgress);
            Assert.Equal(FalconCameraController.CameraMode.Free, Flight.Cameras.Mode);
            // The crash is logged under the pilot's name.
            Assert.Contains(Flight.FlightResults.FlightEvents, e => e.Event.EndsWith($">{pilot}</color> crashed."));

            string results = EndSortie("End Sortie");
            Assert.Contains("<color=red>Failed</color>\n  0/1 flights destroyed", results);
            // The results mark the pilot killed and the aircraft destroyed.
            Assert.Contains("Pilot Status >\n  <color=red>Killed in Action</color>", results);
            Assert.Contains("Aircraft Status >\n  <color=red>Destroyed</color>", results);
        }

        [Fact]
        public void DogfightWithoutEnemyWingsIsCompleteAtOnce()
        {
            ChooseMission("Dogfight");
            SetWing("Allied1Button", 0);
            SetWing("Enemy1Button", 0);
            // FlyButton is clicked directly because Fly waits for a mission in progress, which
            // never happens with no enemies.
            Click("FlyButton");
            Assert.True(Player.RunUntil(() => Flight != null && Flight.HasPlayer && Shows("<b>MISSION COMPLETE!</b>"), 20f));
            Assert.False(Flight.IsMissionInProgress);
            Assert.Contains("<color=yellow>Success</color>\n  0/0 flights destroyed", EndSortie("End Sortie"));
        }

        [Fact]
        public void AbortingADogfightInProgressIsConfirmedAndFailsTheMission()
        {
            ChooseMission("Dogfight");
            SetWing("Allied1Button", 0);
            SetWing("Enemy1Button", 1);
            Fly();
            Devices.PressButton(OpenMenu);
            Player.RunFrames(3);
            // While the mission runs, the button reads Abort Sortie, so EndSortie is not used.
            Assert.Equal("Abort Sortie", Label("FinishMissionButton"));
            Click("FinishMissionButton");
            // Aborting asks for confirmation first.
            Assert.Contains("TitleText: Abort Sortie?", UserInterface.Lines());
            Click("Confirm");
            Assert.True(Player.RunUntil(() => UserInterface.Find("ResultsTextbox") != null && Text("ResultsTextbox").Length > 0, 20f));
            Assert.Contains("<color=red>Failed</color>\n  0/1 flights destroyed", Text("ResultsTextbox"));
            // An aborted sortie fails the mission but leaves the pilot Okay.
            Assert.Contains("Pilot Status >\n  <color=white>Okay</color>", Text("ResultsTextbox"));
        }
    }
}
