/*
 * Starts the program, opens the main menu's Quick Battle page and flies a quick-mission free
 * flight, then drives the flight through Devices button and axis actions. It reads the results
 * back from the interface text, from the aircraft, radar and camera objects, and from
 * FlightResults. Spawn adds AI flights relative to the player's position and heading, and Shoot
 * deals a killing gun hit, so tests can build radar and kill situations without real combat. Text
 * and Number parse the "name: value" lines of UserInterface.Lines. Every helper advances frames
 * after its input so the next assertion sees the result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Cameras;
using Falcon.Game2.UI;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Falcon.Tests
{
    // The systems of a quick-mission free flight from the program's start: the quick pause, radar and locking,
    // countermeasures, the HUD and cockpit instruments, flight messages with the kill log, and the camera views.
    public class SystemsJobTests : GameStartTest
    {
        /// <summary>
        /// Input action ids given to Devices. Each test refers to them by name.
        /// </summary>
        const int PitchAxis = 0, ToggleBrakes = 54, NozzleLower = 10, OpenMenu = 57, QuickPause = 56, ThrottleMax = 111;
        const int Lock = 100, Unlock = 101, Padlock = 103, Chaff = 107, Flares = 108, ChaffAndFlares = 109;
        const int CockpitView = 12, ExternalView = 13, ChaseView = 14, FlybyStatic = 15, FlybyFollow = 99, FreeCamera = 16, CameraForward = 93;
        const int LookYaw = 82, Recenter = 84, ZoomIn = 112, QuickZoom = 116;

        // From the start to the main menu and its Quick Battle page.
        public SystemsJobTests()
        {
            // ToMainMenu comes from the base class; the half second afterwards lets the Quick
            // Battle page open before Fly clicks on it.
            ToMainMenu();
            Assert.True(UserInterface.Click("QuickBattleButton"));
            Player.RunSeconds(0.5f);
        }

        // Fly a free flight from East Field (in the air unless told otherwise); it starts in the cockpit view.
        static void Fly(string startLocation = null)
        {
            // Choosing a start location takes two clicks, with a frame after each so the list can
            // open and close.
            if (startLocation != null)
            {
                Assert.True(UserInterface.Click("StartLocationButton"));
                Player.Frame();
                Assert.True(UserInterface.Click(startLocation));
                Player.Frame();
            }
            Assert.True(UserInterface.Click("FlyButton"));
            // Instance is checked for null first because no FlightGame exists until the flight
            // scene loads; the wait fails after 10 seconds.
            Assert.True(Player.RunUntil(() => FlightGame.Instance != null && FlightGame.Instance.IsMissionInProgress, 10f));
            Player.RunSeconds(0.5f);
        }

        static UniAircraft Aircraft => UniAircraft.Player;
        static FalconCameraController Cameras => FlightGame.Instance.Cameras;

        static bool Shown(string line) => UserInterface.Lines().Contains(line);

        static string Text(string name)
        {
            // Returns the text after "name: ", or null when no shown line starts that way. For
            // example, "HeadingText: 000" gives "000". The null is how tests assert that a panel
            // is hidden.
            string line = UserInterface.Lines().Find(l => l.StartsWith(name + ": "));
            return line?.Substring(name.Length + 2);
        }

        // A shown number, without the cockpit's monospace tag.
        static float Number(string name) =>
            float.Parse(Text(name).Replace("<mspace=.55em>", "").TrimEnd('G', 'M'), CultureInfo.InvariantCulture);

        static void Press(int action)
        {
            // Two frames let the action take effect before the caller checks it.
            Devices.PressButton(action);
            Player.RunFrames(2);
        }

        // A flight of AI aircraft of that faction, the way the game spawns them, ahead of the player at its height.
        static UniAircraft[] Spawn(string faction, string type, int count, float ahead, float side = 0f)
        {
            Transform player = Aircraft.transform;
            // The point is "ahead" metres along the player's nose and "side" metres to its right,
            // at the player's height and facing its way; a negative "ahead" places the flight
            // behind.
            Vector3 position = player.position + player.forward * ahead + player.right * side;
            // USA flights get the "Viper" callsign and every other faction "Bandit". The Rookie
            // skill set here is what the target panel later shows.
            FlightSpawn spawn = new FlightSpawn(faction == "USA" ? "Viper" : "Bandit", type, "Clean", count, position, player.rotation,
                Stance.Defensive, ROEData.Fighter, PilotSkill.Rookie, new MissionIdle(position.y));
            UniAircraft[] before = UnityEngine.Object.FindObjectsOfType<UniAircraft>();
            UniAircraftLoader.SpawnFormation(spawn, FactionLoader.GetFactionByName(faction));
            // Only the aircraft that were not there before the spawn are returned, so the array
            // holds just this flight.
            return UnityEngine.Object.FindObjectsOfType<UniAircraft>().Except(before).ToArray();
        }

        // A round from the shooter's gun that takes all of the victim's hit points, as a bullet hit deals it.
        static void Shoot(UniAircraft shooter, UniAircraft victim) =>
            victim.Damage.ApplyDamageFromImpact(new DamageSource(victim.Damage.MaxHitpoints, DamageSource.MaxPenetration, 0, 0,
                shooter.Target, null, victim.transform.position, true, "GAU12"));

        [Fact]
        public void TheQuickPauseStopsTheFlightUnderTheCornerIndicatorUntilPressedAgain()
        {
            Fly();
            Assert.False(Shown("pauseText: PAUSED"));
            Press(QuickPause);
            Assert.True(GamePause.IsPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Shown("pauseText: PAUSED"));
            // The quick pause stops time without opening the pause menu.
            Assert.False(FlightGame.Instance.IsPauseMenuOpen);

            // Time stands still and the controls are held.
            Vector3 position = Aircraft.transform.position;
            // Full throttle pressed while paused has no effect: the throttle stays at 0.6 and the
            // aircraft does not move in a second of play.
            Press(ThrottleMax);
            Player.RunSeconds(1f);
            Assert.Equal(position, Aircraft.transform.position);
            Assert.Equal(0.6f, FlightGame.Instance.PlayerInput.FlightInput.Throttle, 3);

            Press(QuickPause);
            Assert.False(GamePause.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown("pauseText: PAUSED"));
            Player.RunSeconds(1f);
            // Once time runs again, more than 100 metres flown in one second shows the flight
            // moving at speed.
            Assert.True(Vector3.Distance(position, Aircraft.transform.position) > 100f);
            Press(ThrottleMax);
            Assert.True(Shown("ThrottleText: THR 100"));
        }

        [Fact]
        public void TheQuickPauseIsIgnoredUnderThePauseMenu()
        {
            Fly();
            Press(OpenMenu);
            Assert.True(FlightGame.Instance.IsPauseMenuOpen);
            // Under the pause menu the quick pause changes nothing. Resume then clears the pause
            // completely, leaving no PAUSED text behind.
            Press(QuickPause);
            Assert.True(GamePause.IsPaused);
            Assert.True(UserInterface.Click("ResumeButton"));
            Player.RunFrames(2);
            Assert.False(GamePause.IsPaused);
            Assert.False(Shown("pauseText: PAUSED"));
        }

        [Fact]
        public void TheRadarShowsEnemiesAheadAndTheLockCyclesThroughThemUntilUnlocked()
        {
            Fly();
            // Two MiGs 3000 metres ahead are within radar range; detection gets up to 1.5 seconds.
            UniAircraft[] bandits = Spawn("USSR", "Mig21bis", 2, 3000f);
            Assert.True(Player.RunUntil(() => Aircraft.Radar.DetectedTargets.Count == 2, 1.5f));
            // One frame lets the HUD pick up the radar's tracks.
            Player.Frame();
            GameScreenHUD screen = UnityEngine.Object.FindObjectOfType<GameScreenHUD>();
            Assert.Equal(2, screen.RadarTracks.Count);
            // Their radars show on the warning receiver.
            Assert.True(Player.RunUntil(() => Aircraft.ThreatWarning.Threats.Count == 2, 1.5f));
            Player.Frame();
            Assert.Equal(2, screen.RWRTracks.Count);
            // Both the warning receiver and the HUD range scale read 3 for bandits this close.
            Assert.True(Shown("RWRRangeText: 3"));
            Assert.True(Shown("ModeText: RDR - SCAN"));
            Assert.True(Shown("TargetText: No Target"));
            Assert.True(Shown("RangeText: 3"), "auto range: the bandits are under 3 nm away");

            Press(Lock);
            // Either bandit may be locked first, so the test only requires it to be one of them.
            Target first = Aircraft.Radar.LockedTarget;
            Assert.Contains(first, bandits.Select(b => b.Target));
            Assert.True(Shown("ModeText: RDR - LOCK"));
            Assert.True(Shown("TargetText: " + first.name));
            // "(Rookie)" comes from the skill Spawn gives the flight, and the type line shows the
            // display name of the spawned type.
            Assert.True(Shown($"targetName: {first.name} (Rookie)"));
            Assert.True(Shown("targetType: MiG-21bis"));

            // Pressing again moves the lock on to the next target; 101 unlocks.
            Press(Lock);
            Assert.Contains(Aircraft.Radar.LockedTarget, bandits.Select(b => b.Target));
            Assert.NotEqual(first, Aircraft.Radar.LockedTarget);
            Press(Unlock);
            Assert.Null(Aircraft.Radar.LockedTarget);
            Assert.True(Shown("ModeText: RDR - SCAN"));
            Assert.True(Shown("targetName: No Target"));
        }

        [Fact]
        public void HoldingTheLockButtonUnlocks()
        {
            Fly();
            Spawn("USSR", "Mig21bis", 1, 3000f);
            Player.RunSeconds(1.1f);
            Press(Lock);
            Assert.True(Aircraft.Radar.IsLocked);
            // Holding the button keeps the lock at 0.4 seconds and has dropped it by 0.6, so the
            // hold limit lies between the two. Releasing it afterwards does not lock again.
            Devices.SetButton(Lock, true);
            Player.RunSeconds(0.4f);
            Assert.True(Aircraft.Radar.IsLocked);
            Player.RunSeconds(0.2f);
            Assert.False(Aircraft.Radar.IsLocked);
            Devices.SetButton(Lock, false);
            Player.RunFrames(2);
            Assert.False(Aircraft.Radar.IsLocked);
        }

        [Fact]
        public void FriendliesShowOnTheRadarButAreNeverLockedAndNothingBehindIsSeen()
        {
            Fly();
            // A friendly 2000 metres ahead and a bandit 2000 metres behind: only the friendly is
            // detected.
            Spawn("USA", "F5E", 1, 2000f);
            UniAircraft behind = Spawn("USSR", "Mig21bis", 1, -2000f)[0];
            Player.RunSeconds(1.1f);
            Target friendly = Assert.Single(Aircraft.Radar.DetectedTargets);
            Assert.Equal(Coalition.Blue, friendly.Coalition);
            Assert.DoesNotContain(behind.Target, Aircraft.Radar.DetectedTargets);

            Press(Lock);
            Assert.False(Aircraft.Radar.IsLocked);
            // With only a friendly detected, the range scale stays at 10 rather than the 3 that
            // nearby bandits set.
            Assert.True(Shown("RangeText: 10"), "a friendly sets no range");
            Assert.True(Shown("TargetText: No Target"));
        }

        [Fact]
        public void CountermeasuresDropWhileTheirButtonsAreHeld()
        {
            Fly();
            Devices.SetButton(Flares, true);
            Player.RunSeconds(1f);
            Devices.SetButton(Flares, false);
            Player.RunFrames(2);
            Flare[] flares = UnityEngine.Object.FindObjectsOfType<Flare>();
            // One second of held flares gives 4 or 5, a range that allows for the frame on which
            // each drop falls; the chaff button alone drops none.
            Assert.InRange(flares.Length, 4, 5);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Falcon.Targeting.Chaff>());
            // They drop away below the aircraft.
            Assert.All(flares, f => Assert.True(f.transform.position.y < Aircraft.transform.position.y));

            Devices.SetButton(Chaff, true);
            Player.RunSeconds(0.5f);
            Devices.SetButton(Chaff, false);
            Player.RunFrames(2);
            Assert.InRange(UnityEngine.Object.FindObjectsOfType<Falcon.Targeting.Chaff>().Length, 2, 3);
            // The chaff drop leaves the flare count unchanged.
            Assert.Equal(flares.Length, UnityEngine.Object.FindObjectsOfType<Flare>().Length);
        }

        [Fact]
        public void BothRunOutAtTheAircraftsSixtyEach()
        {
            Fly();
            Devices.SetButton(ChaffAndFlares, true);
            // Thirteen seconds of the combined button reach 60 of each. A further second adds no
            // flares, so 60 is the limit.
            Player.RunSeconds(13f);
            Assert.Equal(60, UnityEngine.Object.FindObjectsOfType<Flare>().Length);
            Assert.Equal(60, UnityEngine.Object.FindObjectsOfType<Falcon.Targeting.Chaff>().Length);
            Player.RunSeconds(1f);
            Assert.Equal(60, UnityEngine.Object.FindObjectsOfType<Flare>().Length);
        }

        [Fact]
        public void TheHudAndTheCockpitShowTheFlightAsItIs()
        {
            Fly();
            FlightStats stats = Aircraft.FlightStats;
            // The HUD floors altitude to tens of feet; for example, 5437 ft shows as 5430.
            Assert.Equal(Mathf.FloorToInt(stats.AltitudeFeet / 10f) * 10f, Number("AltitudeText"));
            Assert.Equal(stats.IndicatedAirspeedKnots, Number("SpeedText"), 0);
            Assert.Equal(stats.Mach, Number("MachText"), 2);
            Assert.Equal(1f, Number("GText"), 1);
            Assert.Equal("000", Text("HeadingText"));
            // Values are right-aligned in three places, so 60 appears as "THR  60" and 0 as "NOZ
            // 0".
            foreach (string hud in new[] { "ThrottleText: THR  60", "NozzleText: NOZ   0", "GunText: GUN 300" })
                Assert.True(Shown(hud), hud);
            // The name is spelled as the interface spells it. In the air that line is absent.
            Assert.Null(Text("RadarAlitudeText"));

            // The cockpit's HUD and MFDs read the same.
            Assert.InRange(Number("HUD.airspeed") - Number("SpeedText"), -2f, 2f);
            // The screen altitude is floored to tens, so the cockpit altimeter can read up to 9 ft
            // above it; the 12 ft window leaves room for movement between frames.
            Assert.InRange(Number("HUD.altimeter") - Number("AltitudeText"), 0f, 12f);
            Assert.Equal(Number("MachText"), Number("HUD.mach"), 1);
            Assert.Equal(Number("HUD.airspeed"), Number("MFDCruise.airspeedIndicated"));
            // Text keeps the monospace tag, so the MFD heading is compared with the tag included.
            Assert.Equal("<mspace=.55em>000", Text("MFDCruise.heading"));
            Assert.Equal("---", Text("MFDSTOVL.radarAltitude"));

            // A pull shows in G on both HUDs.
            Devices.SetAxis(PitchAxis, -1f);
            Player.RunSeconds(1f);
            Devices.SetAxis(PitchAxis, 0f);
            Assert.True(Number("GText") > 2.5f, Text("GText"));
            Assert.InRange(Number("HUD.G") - Number("GText"), -0.5f, 0.5f);

            // Full throttle and the nozzles lowered towards the vertical.
            Press(ThrottleMax);
            Devices.SetButton(NozzleLower, true);
            Player.RunSeconds(1f);
            Devices.SetButton(NozzleLower, false);
            Player.Frame();
            Assert.True(Shown("ThrottleText: THR 100"));
            // Nozzles lowered for a second end up between 30 and 70 degrees. The HUD shows the
            // rounded angle padded to three places, and the MFD reads at most one degree below it.
            int nozzle = Mathf.RoundToInt(Aircraft.GetNozzleAngle());
            Assert.InRange(nozzle, 30, 70);
            Assert.True(Shown($"NozzleText: NOZ {nozzle,3}"));
            Assert.InRange(Number("MFDSTOVL.nozzleAngle"), nozzle - 1, nozzle);
        }

        [Fact]
        public void OnTheRunwayTheHudShowsTheRadarAltitudeTheGearAndTheBrake()
        {
            Fly("Runway");
            // On the runway the radar altitude line appears with a zero reading, the MFD stops
            // showing "---", and the gear is shown down.
            Assert.True(Shown("RadarAlitudeText: R  00"));
            Assert.NotEqual("---", Text("MFDSTOVL.radarAltitude"));
            Assert.True(Shown("GearText: GEAR"));
            Assert.False(Shown("BrakeText: BRAKE"));
            // Each press of the brake action toggles the BRAKE indicator.
            Press(ToggleBrakes);
            Assert.True(Shown("BrakeText: BRAKE"));
            Press(ToggleBrakes);
            Assert.False(Shown("BrakeText: BRAKE"));
        }

        [Fact]
        public void TheCockpitHudShowsOnlyInTheCockpit()
        {
            Fly();
            Press(ChaseView);
            // The chase view hides the screen HUD, the cockpit HUD and the target panel; returning
            // to the cockpit brings both HUDs back.
            Assert.Null(Text("SpeedText"));
            Assert.Null(Text("HUD.airspeed"));
            Assert.Null(Text("targetName"));
            Press(CockpitView);
            Assert.NotNull(Text("SpeedText"));
            Assert.NotNull(Text("HUD.airspeed"));
        }

        [Fact]
        public void AKillByThePlayerIsAnnouncedAndLogged()
        {
            Fly();
            // The bandit is spawned 1000 metres ahead; the half second afterwards lets it exist
            // fully in the flight before it is shot.
            UniAircraft bandit = Spawn("USSR", "Mig21bis", 1, 1000f)[0];
            // The player's name is shown in blue and the enemy's in red, with the weapon between
            // them.
            string message = $"FlightMessage(Clone): <color=#5096FF>Kestrel 1 (Player)</color> [GAU12] <color=#FF5050>{bandit.name}</color>";
            Player.RunSeconds(0.5f);
            Shoot(Aircraft, bandit);
            Player.Frame();
            Assert.True(Shown(message));
            FlightResults results = FlightGame.Instance.FlightResults;
            // The kill counts once for the player, as a fighter, and nothing for the enemy side.
            Assert.Equal(1, results.KillLogs[FlightResults.KillLogOwner.Player].GetTotal());
            Assert.Equal(1, results.KillLogs[FlightResults.KillLogOwner.Player].GetDestroyedTypeCount(TargetType.Fighter));
            Assert.Equal(0, results.KillLogs[FlightResults.KillLogOwner.Enemy].GetTotal());
            // The logged event is the message text without the "FlightMessage(Clone): " object
            // prefix, so it must form the message's ending.
            Assert.Contains(results.FlightEvents, e => message.EndsWith(e.Event));

            // A flight message shows for five seconds.
            Player.RunSeconds(4.5f);
            Assert.True(Shown(message));
            Player.RunSeconds(1f);
            Assert.False(Shown(message));
        }

        [Fact]
        public void KillsOfOthersCountForTheirSideAndACrashForNone()
        {
            Fly();
            // A friendly F5E 500 metres to the left and two MiGs 500 metres to the right.
            UniAircraft viper = Spawn("USA", "F5E", 1, 1000f, -500f)[0];
            UniAircraft[] bandits = Spawn("USSR", "Mig21bis", 2, 1000f, 500f);
            string[] names = { viper.name, bandits[0].name, bandits[1].name };
            Player.RunSeconds(0.5f);
            // The viper's kill counts for the Ally log and the second MiG's kill for the Enemy
            // log. The MiG destroyed outright afterwards is reported as "crashed." and counts for
            // no side, which makes three events in all.
            Shoot(viper, bandits[0]);
            Shoot(bandits[1], viper);
            bandits[1].Damage.InstantlyDestroy();
            Player.Frame();

            FlightResults results = FlightGame.Instance.FlightResults;
            Assert.Equal(1, results.KillLogs[FlightResults.KillLogOwner.Ally].GetTotal());
            Assert.Equal(1, results.KillLogs[FlightResults.KillLogOwner.Enemy].GetTotal());
            Assert.Equal(0, results.KillLogs[FlightResults.KillLogOwner.Player].GetTotal());
            Assert.True(Shown($"FlightMessage(Clone): <color=#5096FF>{names[0]}</color> [GAU12] <color=#FF5050>{names[1]}</color>"));
            Assert.True(Shown($"FlightMessage(Clone): <color=#FF5050>{names[2]}</color> [GAU12] <color=#5096FF>{names[0]}</color>"));
            Assert.True(Shown($"FlightMessage(Clone): <color=#FF5050>{names[2]}</color> crashed."));
            Assert.Equal(3, results.FlightEvents.Count);
        }

        [Fact]
        public void TheViewsFollowTheirActionsAndCycleThroughTheAircraft()
        {
            Fly();
            // The cockpit view shows no CameraText.
            Assert.Equal(FalconCameraController.CameraMode.Cockpit, Cameras.Mode);
            Assert.Null(Text("CameraText"));
            UniAircraft bandit = Spawn("USSR", "Mig21bis", 1, 1000f)[0];
            Player.Frame();

            Press(ChaseView);
            Assert.Equal(FalconCameraController.CameraMode.Chase, Cameras.Mode);
            Assert.Equal("Chase: <color=#5096FF>[USA] Kestrel 1 (Player)</color>", Text("CameraText"));
            Player.RunSeconds(0.2f);
            Assert.Equal("Heading: 000", Text("StatsHeadingText"));
            Assert.StartsWith("Airspeed: ", Text("StatsAirspeedText"));
            Assert.Equal("G: 1.00", Text("StatsGText"));
            // The stats line starts with "Altitude: ", ten characters, so Substring(10) leaves the
            // number, which must lie within 20 ft of the flight stats.
            Assert.InRange(float.Parse(Text("StatsAltitudeText").Substring(10)) - Aircraft.FlightStats.AltitudeFeet, -20f, 20f);
            Assert.True(Vector3.Distance(Cameras.ActiveCamera.transform.position, Aircraft.transform.position) < 200f);

            // A second press of the chase view moves on to the next aircraft, the bandit. The
            // external view keeps that target, and its second press returns to the player, cycling
            // through both aircraft.
            Press(ChaseView);
            Assert.Equal(bandit.Viewable, Cameras.ViewTarget);
            Assert.Equal($"Chase: <color=#FF5050>[USSR] {bandit.name}</color>", Text("CameraText"));
            Press(ExternalView);
            Assert.Equal($"External: <color=#FF5050>[USSR] {bandit.name}</color>", Text("CameraText"));
            Press(ExternalView);
            Assert.Equal("External: <color=#5096FF>[USA] Kestrel 1 (Player)</color>", Text("CameraText"));

            // A static flyby camera stands where the aircraft will pass and turns after it; a following one moves along.
            Press(FlybyStatic);
            Assert.Equal(FalconCameraController.CameraMode.Flyby, Cameras.Mode);
            Assert.Equal("Flyby Static: <color=#5096FF>[USA] Kestrel 1 (Player)</color>", Text("CameraText"));
            Vector3 stand = Cameras.ActiveCamera.transform.position;
            Player.RunSeconds(1f);
            Transform eye = Cameras.ActiveCamera.transform;
            Assert.True(Vector3.Distance(stand, eye.position) < 1f);
            Assert.True(Vector3.Angle(eye.forward, Aircraft.transform.position - eye.position) < 10f);
            Press(FlybyFollow);
            Assert.Equal("Flyby Follow: <color=#5096FF>[USA] Kestrel 1 (Player)</color>", Text("CameraText"));
            stand = eye.position;
            Player.RunSeconds(1f);
            Assert.True(Vector3.Distance(stand, eye.position) > 100f);

            // The free camera flies on its own controls.
            Press(FreeCamera);
            Assert.Equal(FalconCameraController.CameraMode.Free, Cameras.Mode);
            Assert.Null(Cameras.ViewTarget);
            Assert.Equal("Free Camera", Text("CameraText"));
            Vector3 start = Cameras.ActiveCamera.transform.position;
            Devices.SetAxis(CameraForward, 1f);
            Player.RunSeconds(1f);
            Devices.SetAxis(CameraForward, 0f);
            Assert.True(Vector3.Distance(start, Cameras.ActiveCamera.transform.position) > 20f);
            Assert.StartsWith("Set Speed: ", Text("StatsAirspeedText"));

            // The cockpit view makes the player the target again and hides the camera and stats
            // lines.
            Press(CockpitView);
            Assert.Equal(FalconCameraController.CameraMode.Cockpit, Cameras.Mode);
            Assert.Equal(Aircraft.Viewable, Cameras.ViewTarget);
            Assert.Null(Text("CameraText"));
            Assert.Null(Text("StatsHeadingText"));
        }

        [Fact]
        public void TheCockpitViewLooksAroundRecentersAndZooms()
        {
            Fly();
            Camera eye = Cameras.ActiveCamera;
            // Half a second of full yaw input turns the head 45 to 90 degrees around the
            // aircraft's up axis, and it stays turned after the input is released. Recenter brings
            // it back to within 3 degrees.
            Devices.SetAxis(LookYaw, 1f);
            Player.RunSeconds(0.5f);
            Devices.SetAxis(LookYaw, 0f);
            Player.RunSeconds(0.5f);
            Assert.InRange(Vector3.SignedAngle(Aircraft.transform.forward, eye.transform.forward, Aircraft.transform.up), 45f, 90f);
            Press(Recenter);
            Player.RunSeconds(1f);
            Assert.True(Vector3.Angle(Aircraft.transform.forward, eye.transform.forward) < 3f);

            // The field of view starts at the settings' default of 58.7 degrees. Quick zoom halves
            // it to about 29.4.
            Assert.Equal(58.7f, eye.fieldOfView, 1);
            Press(QuickZoom);
            Player.RunSeconds(1f);
            Assert.Equal(29.4f, eye.fieldOfView, 0);
            // The second quick zoom undoes the first, and half a second of held zoom brings the
            // field of view to between 42 and 45 degrees.
            Press(QuickZoom);
            Devices.SetButton(ZoomIn, true);
            Player.RunSeconds(0.5f);
            Devices.SetButton(ZoomIn, false);
            Player.RunSeconds(1f);
            Assert.InRange(eye.fieldOfView, 42f, 45f);
        }

        [Fact]
        public void ThePadlockViewTurnsTheHeadToTheLockedTarget()
        {
            Fly();
            // The bandit is placed 3000 metres ahead and 1500 metres to the right, so the padlock
            // view must turn the head to see it.
            UniAircraft bandit = Spawn("USSR", "Mig21bis", 1, 3000f, 1500f)[0];
            Player.RunSeconds(1.1f);
            // Padlock with nothing locked shows "No Target". After the lock, one second turns the
            // head to within 5 degrees of the bandit.
            Press(Padlock);
            Assert.True(Shown("CameraText: Padlock: No Target"));
            Press(Lock);
            Assert.Equal(bandit.Target, Aircraft.Radar.LockedTarget);
            Player.RunSeconds(1f);
            Assert.Equal($"Padlock: <color=#FF5050>[USSR] {bandit.name}</color>", Text("CameraText"));
            Transform eye = Cameras.ActiveCamera.transform;
            Assert.True(Vector3.Angle(eye.forward, bandit.transform.position - eye.position) < 5f);

            // The cockpit view's button leaves the padlock.
            Press(CockpitView);
            Assert.False(Shown("CameraText: Padlock: No Target"));
            Assert.Null(Text("CameraText"));
        }
    }
}
