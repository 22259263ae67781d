/*
 * Checks the game's input and audio code under a headless Unity player. Keys, mouse and Rewired
 * actions are driven through Devices, and time is advanced with Player. Input tests build a
 * PlayerInput and step it through Fly. Audio tests put components on new GameObjects, fill private
 * fields by reflection, and read the results back from FMOD buses, event parameters and the Studio
 * system. Each test begins with Player.Reset, directly or through StartInput. Tests that hook
 * static events unregister them in finally blocks.
 */
using System.Collections.Generic;
using Falcon.Audio;
using Falcon.Game;
using Falcon.Game2;
using Falcon.ShapesUI;
using Falcon.UI;
using Cysharp.Threading.Tasks;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;
using Actions = Falcon.RewiredConstants.Action;

namespace Falcon.Tests
{
    // Keys, Rewired actions, the FMOD mixer and the platform services, through the game's code that uses them.
    public class AudioInputTests
    {
        /// <summary>
        /// Reads a mixer bus volume by path. It asserts that FMOD returned OK, so a wrong path
        /// fails the test instead of reading as a default volume.
        /// </summary>
        static float BusVolume(string path)
        {
            Assert.Equal(FMOD.RESULT.OK, RuntimeManager.GetBus(path).getVolume(out float volume));
            return volume;
        }

        [Fact]
        public void ReloadKeyReloadsTheActiveSceneOncePerPress()
        {
            // The scene builder counts its runs, so the first load counts as build 1 and each
            // reload adds one.
            Player.Reset();
            int builds = 0;
            Player.RegisterScene("Range", () =>
            {
                builds++;
                new GameObject("Reloader").AddComponent<ReloadCurrentScene>();
            });
            Player.LoadFirstScene("Range");
            Player.RunFrames(2);

            // J does not reload, so the count stays at the 1 from the first load.
            Devices.PressKey(KeyCode.J);
            Player.RunFrames(3);
            Assert.Equal(1, builds);

            // Holding H for ten frames reloads only once (count 2), not once per frame.
            Devices.SetKey(KeyCode.H, true);
            Player.RunFrames(10);
            Assert.Equal(2, builds);

            // H is released first, so the next press is a fresh press and gives the third build.
            Devices.SetKey(KeyCode.H, false);
            Devices.PressKey(KeyCode.H);
            Player.RunFrames(5);
            Assert.Equal(3, builds);
        }

        [Fact]
        public void NavigationKeysSelectTheMenusFirstControlWhenNothingIsSelected()
        {
            Player.Reset();
            var system = new GameObject("EventSystem").AddComponent<EventSystem>();
            system.gameObject.AddComponent<ShapesUIStandaloneInputModule>();
            system.firstSelectedGameObject = new GameObject("Play").AddComponent<Button>().gameObject;

            // A mouse press and mouse movement select nothing, even though firstSelectedGameObject
            // is set.
            Devices.PressMouseButton(0);
            Devices.SetInputAxis("Mouse X", 1f);
            Player.RunFrames(3);
            Assert.Null(system.currentSelectedGameObject);

            // A navigation key with nothing selected falls back to the event system's first
            // selected control.
            Devices.PressKey(KeyCode.DownArrow);
            Player.RunFrames(2);
            Assert.Equal(system.firstSelectedGameObject, system.currentSelectedGameObject);

            // Clearing the selection shows that Return also restores the first control, not only
            // the arrow keys.
            system.SetSelectedGameObject(null);
            Devices.PressKey(KeyCode.Return);
            Player.RunFrames(2);
            Assert.Equal(system.firstSelectedGameObject, system.currentSelectedGameObject);
        }

        // The flight scene's order: Rewired's delegates, then FlightGame.Update hands the frame to PlayerInput.
        static void Fly(PlayerInput input, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Player.Frame runs Rewired's delegates for the frame before the input reads them
                // in Update.
                Player.Frame();
                input.Update(Time.deltaTime, false);
            }
        }

        /// <summary>
        /// Resets the player and installs a default ControlSettings before building the input. This
        /// keeps the default stick curve and throttle speed that the later asserts use, whatever an
        /// earlier test set.
        /// </summary>
        static PlayerInput StartInput()
        {
            Player.Reset();
            GameSettings.Controls = new ControlSettings();
            var input = new PlayerInput();
            input.InitializeInput();
            return input;
        }

        [Fact]
        public void StickAxesAndTheGearButtonReachTheFlightInput()
        {
            PlayerInput input = StartInput();
            int gearToggles = 0;
            input.OnGearToggled += () => gearToggles++;

            Devices.SetAxis(Actions.Flight_Control.Pitch, -0.5f);
            Devices.SetAxis(Actions.Flight_Control.Roll, 1f);
            Fly(input, 3);
            // The stick curve (2 by default) keeps the sign: -0.5 gives -0.25.
            Assert.Equal(-0.25f, input.FlightInput.Pitch, 4);
            // Full roll stays 1 under the curve, since 1 squared is 1.
            Assert.Equal(1f, input.FlightInput.Roll, 4);

            Devices.SetAxis(Actions.Flight_Control.Pitch, 0f);
            Devices.SetButton(Actions.Flight_Control.GearToggle, true);
            Fly(input, 5);
            // With the axis back at 0 the curve gives exactly 0, which is why this check needs no
            // tolerance.
            Assert.Equal(0f, input.FlightInput.Pitch);
            // The gear button held for five frames toggles once, so the toggle fires on the press,
            // not on every frame it is held.
            Assert.Equal(1, gearToggles);

            // While the game blocks input, the stick stays where it was and no press gets through.
            input.IsInputBlockedFromGame = true;
            // The held button is released first so that the press below is a new press.
            Devices.SetButton(Actions.Flight_Control.GearToggle, false);
            Devices.PressButton(Actions.Flight_Control.GearToggle);
            Devices.SetAxis(Actions.Flight_Control.Roll, -1f);
            Fly(input, 5);
            // Roll keeps its last unblocked value of 1, although the axis now reads -1.
            Assert.Equal(1f, input.FlightInput.Roll, 4);
            Assert.Equal(1, gearToggles);

            input.IsInputBlockedFromGame = false;
            // After ShutdownInput, presses no longer reach OnGearToggled, even with blocking off.
            input.ShutdownInput();
            Devices.PressButton(Actions.Flight_Control.GearToggle);
            Fly(input, 3);
            Assert.Equal(1, gearToggles);
        }

        [Fact]
        public void ThrottleButtonsMoveTheThrottleAndADoublePressSetsIdle()
        {
            PlayerInput input = StartInput();
            // A new input starts at half throttle.
            Assert.Equal(0.5f, input.FlightInput.Throttle);

            // Held for a quarter of a second at the default speed of one full travel a second.
            Devices.SetButton(Actions.Flight_Control.ThrottleUp, true);
            Fly(input, 15);
            Devices.SetButton(Actions.Flight_Control.ThrottleUp, false);
            Fly(input, 10);
            // Fifteen frames are a quarter second, so 0.5 + 0.25 = 0.75. The ten frames after
            // release leave it there.
            Assert.Equal(0.75f, input.FlightInput.Throttle, 3);

            Devices.PressButton(Actions.Flight_Control.ThrottleDown);
            Fly(input, 10);
            // A single tap moves the throttle by one frame's travel: 0.75 - 1/60 ≈ 0.733.
            Assert.Equal(0.75f - 1f / 60f, input.FlightInput.Throttle, 3);

            // Pressing up again at full throttle lights the afterburner; letting go cuts it.
            Devices.SetButton(Actions.Flight_Control.ThrottleUp, true);
            // Thirty frames add 0.5 of travel, more than the ≈0.267 left to full throttle.
            Fly(input, 30);
            Devices.SetButton(Actions.Flight_Control.ThrottleUp, false);
            Fly(input, 1);
            Devices.SetButton(Actions.Flight_Control.ThrottleUp, true);
            Fly(input, 2);
            // The second press at full throttle, after one frame released, sets the afterburner to
            // 1.
            Assert.Equal(1f, input.FlightInput.Afterburner);
            Devices.SetButton(Actions.Flight_Control.ThrottleUp, false);
            Fly(input, 2);
            Assert.Equal(0f, input.FlightInput.Afterburner);

            // Two taps with no frame between them count as a double press and set the throttle to
            // 0.
            Devices.PressButton(Actions.Flight_Control.ThrottleDown);
            Devices.PressButton(Actions.Flight_Control.ThrottleDown);
            Fly(input, 5);
            Assert.Equal(0f, input.FlightInput.Throttle);
        }

        // The scene's cockpit filter, its FMOD parameter named before it wakes.
        static CockpitAudioFiltering CockpitFilter()
        {
            var cockpitAudio = new GameObject("CockpitAudio");
            // Unity defers Awake for a component added to an inactive GameObject until it is
            // activated, which is what lets cockpitIDName be set first.
            cockpitAudio.SetActive(false);
            var filtering = cockpitAudio.AddComponent<CockpitAudioFiltering>();
            filtering.cockpitIDName = "CockpitFilter";
            cockpitAudio.SetActive(true);
            return filtering;
        }

        /// <summary>
        /// Reads a parameter from an emitter's event instance. The OK assert makes a missing
        /// parameter name fail the test.
        /// </summary>
        static float Parameter(StudioEventEmitter emitter, string name)
        {
            Assert.Equal(FMOD.RESULT.OK, emitter.EventInstance.getParameterByName(name, out float value));
            return value;
        }

        [Fact]
        public void JetEngineSoundFollowsTheThrottleAndTheCockpitView()
        {
            Player.Reset();
            CockpitAudioFiltering filtering = CockpitFilter();
            var engine = new GameObject("Engine").AddComponent<JetEngineAudio>();
            engine.IsPlayerOwned = true;
            // Events are given as cockpit, close and distant. The asserts below take emitter 0 as
            // the cockpit sound and emitters 1 and 2 as the outside sounds.
            engine.InitializeWithEventName("event:/Engines/Cockpit/F414", "event:/Engines/Close/F414", "event:/Engines/Distant/Fighter");
            StudioEventEmitter[] emitters = engine.GetComponents<StudioEventEmitter>();
            engine.Throttle = 0.5f;
            Player.RunFrames(2);

            // Outside, the player hears the close and distant engine; half throttle is halfway from idle (60) to 100.
            Assert.Equal(new[] { false, true, true }, System.Array.ConvertAll(emitters, e => e.IsPlaying()));
            // 60 + 0.5 × (100 - 60) = 80 RPM on both outside emitters.
            Assert.Equal(80f, Parameter(emitters[1], "RPM"), 3);
            Assert.Equal(80f, Parameter(emitters[2], "RPM"), 3);

            filtering.SetInCockpit(true);
            engine.Afterburner = 0.5f;
            Player.RunFrames(2);
            // In the cockpit only the cockpit emitter plays and the outside pair stops.
            Assert.Equal(new[] { true, false, false }, System.Array.ConvertAll(emitters, e => e.IsPlaying()));
            Assert.Equal(100f, Parameter(emitters[0], "RPM"), 3);
            // An afterburner of 0.5 reaches FMOD as 50, so Afterburn is sent on a 0–100 scale.
            Assert.Equal(50f, Parameter(emitters[0], "Afterburn"), 3);

            // Another aircraft's engine is heard from outside even from the player's cockpit.
            engine.IsPlayerOwned = false;
            engine.IsRunning = false;
            Player.RunFrames(2);
            Assert.Equal(new[] { false, true, true }, System.Array.ConvertAll(emitters, e => e.IsPlaying()));
            // A stopped engine sends 0 for both RPM and Afterburn.
            Assert.Equal(0f, Parameter(emitters[1], "RPM"));
            Assert.Equal(0f, Parameter(emitters[1], "Afterburn"));
        }

        [Fact]
        public void AudioSettingsSlidersSetTheMixerBusesAndTheCockpitFilter()
        {
            Player.Reset();
            // A new AudioSettings gives the page default values to load, such as 50 for jet
            // engines.
            GameSettings.Audio = new AudioSettings();
            CockpitAudioFiltering filtering = CockpitFilter();
            var page = new GameObject("AudioPage").AddComponent<SettingsPageAudio>();
            var sliders = new Dictionary<string, Slider>();
            // Every private instance field declared on the page gets a new Slider, keyed by field
            // name. This stands in for the scene's wiring and assumes all such fields are sliders.
            foreach (var field in typeof(SettingsPageAudio).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
            {
                var slider = new GameObject(field.Name).AddComponent<Slider>();
                // Slider values are percentages: 30 becomes a bus volume of 0.3.
                slider.maxValue = 100f;
                field.SetValue(page, slider);
                sliders[field.Name] = slider;
            }
            // Two frames let the page load the settings into the sliders before any value is
            // changed.
            Player.RunFrames(2);
            filtering.SetInCockpit(true);
            Assert.Equal(50f, sliders["jetEngines"].value);

            // Setting a slider's value changes the bus at once, without running a frame.
            sliders["weapons"].value = 30f;
            Assert.Equal(0.3f, BusVolume("bus:/Master/External/Weapons"), 4);
            Assert.Equal(0.5f, BusVolume("bus:/Master/External/JetEngines"), 4);
            // The master bus is untouched at 1 until its own slider moves.
            Assert.Equal(1f, BusVolume("bus:/Master"));

            sliders["master"].value = 40f;
            sliders["cockpitFiltering"].value = 80f;
            Assert.Equal(0.4f, BusVolume("bus:/Master"), 4);
            // The cockpit filter is a global Studio parameter. 80 on the slider gives 0.8 while in
            // the cockpit.
            RuntimeManager.StudioSystem.getParameterByName("CockpitFilter", out float filter);
            Assert.Equal(0.8f, filter, 4);

            // Outside the cockpit the filter is off, whatever the setting.
            filtering.SetInCockpit(false);
            RuntimeManager.StudioSystem.getParameterByName("CockpitFilter", out filter);
            Assert.Equal(0f, filter);
            // A new handle on a bus starts from the mixer's volume.
            Assert.Equal(0.4f, new AudioMixerBus("bus:/Master").Volume, 4);
        }

        [Fact]
        public void ListenerReachesFmodOneFixedStepAhead()
        {
            Player.Reset();
            var listener = new GameObject("Listener").AddComponent<FalconStudioListenerPro>();
            listener.ListenerNumber = 1;
            // The listener is at z 2000 and moving 300 along z.
            listener.Set3DAttributes(new Vector3(10f, 500f, 2000f), new Vector3(0f, 0f, 300f), Vector3.forward, Vector3.up);

            Assert.Equal(FMOD.RESULT.OK, RuntimeManager.StudioSystem.getListenerAttributes(1, out FMOD.ATTRIBUTES_3D attributes));
            // 2000 + 300 × 0.02 = 2006: the position is pushed one 0.02 s fixed step ahead. The y
            // position has no velocity and stays at 500.
            Assert.Equal(2006f, attributes.position.z, 3);
            Assert.Equal(500f, attributes.position.y, 3);
            Assert.Equal(300f, attributes.velocity.z, 3);
            Assert.Equal(1f, attributes.up.y, 3);
            // Only listener slot 1 is written; slot 0 stays at the origin.
            RuntimeManager.StudioSystem.getListenerAttributes(0, out attributes);
            Assert.Equal(0f, attributes.position.z);
        }

        /// <summary>
        /// Builds a flyby scene. A listener sits at the origin. An aircraft starts 300 m behind it
        /// along z and 20 m up, with gravity off, flying along +z at the given speed. The
        /// FlybyAudio is on a child object, and its private emitter field is set by reflection.
        /// </summary>
        static StudioEventEmitter FlybyPast(float speed)
        {
            new GameObject("Camera").AddComponent<FalconStudioListenerPro>();
            var aircraft = new GameObject("Aircraft");
            aircraft.transform.position = new Vector3(0f, 20f, -300f);
            var body = aircraft.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.velocity = new Vector3(0f, 0f, speed);
            var audio = new GameObject("Flyby");
            audio.transform.SetParent(aircraft.transform, false);
            var emitter = audio.AddComponent<StudioEventEmitter>();
            var flyby = audio.AddComponent<FlybyAudio>();
            flyby.FlybyEventName = "event:/Flyby/Fighter";
            typeof(FlybyAudio).GetField("emitter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(flyby, emitter);
            return emitter;
        }

        [Fact]
        public void FlybyPlaysAboutASecondBeforeAFastPassAndNotAgainInItsCooldown()
        {
            Player.Reset();
            StudioEventEmitter emitter = FlybyPast(200f);
            // 300 m out at 200 m/s: the sound starts when the pass is a second away at 1.2 times the speed.
            Assert.True(Player.RunUntil(emitter.IsPlaying, 2f));
            // 1.2 × 200 = 240 m, so the emitter should start near z = -240.
            Assert.InRange(emitter.transform.position.z, -245f, -235f);
            emitter.EventInstance.getParameterByName("FlybyDistance", out float distance);
            // The distance sent equals the 20 m height at which the path passes the listener.
            Assert.Equal(20f, distance, 2);

            // After a manual stop, another second of flight does not start the sound again.
            emitter.Stop();
            Player.RunSeconds(1f);
            Assert.False(emitter.IsPlaying());

            Player.Reset();
            // At 80 m/s the aircraft covers 320 m in four seconds and passes the listener, yet the
            // sound never starts.
            emitter = FlybyPast(80f);
            Player.RunSeconds(4f);
            Assert.False(emitter.IsPlaying());
        }

        [Fact]
        public void PauseMutesTheMasterBusAndStopsGameTime()
        {
            Player.Reset();
            float scaleSeenByListeners = -1f;
            // Records the time scale at the moment OnPaused fires.
            System.Action<bool> listener = _ => scaleSeenByListeners = Time.timeScale;
            GamePause.OnPaused += listener;
            try
            {
                GamePause.PauseGame();
                Assert.True(GamePause.IsPaused);
                Assert.Equal(0f, Time.timeScale);
                // Listeners saw a time scale of 1, so they are called before the time scale drops
                // to 0.
                Assert.Equal(1f, scaleSeenByListeners);
                RuntimeManager.GetBus("bus:/Master").getMute(out bool muted);
                Assert.True(muted);

                float before = Time.time;
                Player.RunFrames(5);
                // With the time scale at 0, Unity's scaled Time.time does not advance across
                // frames.
                Assert.Equal(before, Time.time);

                GamePause.ResumeGame();
                RuntimeManager.GetBus("bus:/Master").getMute(out muted);
                Assert.False(muted);
                Assert.Equal(1f, Time.timeScale);
            }
            finally
            {
                // Unhooking and resuming in finally keeps a failed assert from leaving the static
                // pause on for later tests.
                GamePause.OnPaused -= listener;
                GamePause.ResumeGame();
            }
        }

        [Fact]
        public void BindingsScreenRunsUntilItsDoneButtonAndTheHandlerGoes()
        {
            Player.Reset();
            var mapper = new GameObject("ControlMapper").AddComponent<Rewired.UI.ControlMapper.ControlMapper>();
            var handler = new GameObject("BindingsHandler").AddComponent<BindingsHandler>();
            // The private mapper field is set by reflection, as the scene would set it.
            typeof(BindingsHandler).GetField("mapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(handler, mapper);

            // The task's awaiter is kept without awaiting, so the test can drive frames while the
            // screen runs.
            UniTask.Awaiter screen = handler.RunBindingsScreen().GetAwaiter();
            Player.RunFrames(10);
            Assert.True(mapper.isOpen);
            // The task stays pending while the mapper is open.
            Assert.False(screen.IsCompleted);

            Assert.True(UserInterface.Click("Done"));
            Player.RunFrames(3);
            Assert.False(mapper.isOpen);
            Assert.True(screen.IsCompleted);
            // Unity's overloaded == makes a destroyed component equal null, so this checks that
            // the handler was destroyed.
            Assert.True(handler == null);
            // The Done button is gone once the screen has closed.
            Assert.False(UserInterface.Click("Done"));
        }

        [Fact]
        public void WithoutSteamAndDiscordTheGameRunsStandalone()
        {
            Player.Reset();
            // Collects every log message with its type, to count what the platform services
            // report.
            var logs = new List<(string text, LogType type)>();
            Application.LogCallback log = (text, stack, type) => logs.Add((text, type));
            Application.logMessageReceived += log;
            try
            {
                Player.RegisterScene("GameEssentials", () =>
                {
                    var go = new GameObject("Platform");
                    go.AddComponent<SteamStuff>();
                    go.AddComponent<DiscordStuff>();
                    // The status display writes its state into this Text.
                    go.AddComponent<SteamStatusDisplay>().steamText = new GameObject("Status").AddComponent<Text>();
                });
                Player.LoadFirstScene("GameEssentials");
                Player.RunFrames(3);

                Assert.False(SteamStuff.IsInitialized);
                Assert.False(SteamStuff.IsOnline);
                // Without Steam, the status shows "Standalone".
                Assert.Equal("Standalone", Object.FindObjectOfType<SteamStatusDisplay>().steamText.text);
                // Steam's failed start is logged as a warning; Discord's absence is silent.
                Assert.Single(logs);
                Assert.Equal(LogType.Warning, logs[0].type);

                // Rich presence and the Steam helpers can be called without a running platform.
                // The player name falls back to "Player", a cloud read fails with an empty string,
                // and no new log appears.
                RichPresence.SetFlightState("Free Flight", "AV-8B");
                RichPresence.SetGameState(Game2.GameState.Flying);
                Assert.Equal("Player", SteamStuff.GetPlayerName());
                Assert.False(SteamStuff.GetFileFromCloud("Audio.cfg", out string contents));
                Assert.Equal("", contents);
                Assert.Single(logs);
            }
            finally
            {
                // Unhooking in finally keeps this log collector from outliving the test.
                Application.logMessageReceived -= log;
            }
        }
    }
}
