using System.Collections.Generic;
using Falcon.Audio;
using Falcon.Game;
using Falcon.ShapesUI;
using Falcon.UI;
using Cysharp.Threading.Tasks;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Falcon.Tests
{
    // Keys, Rewired actions, the FMOD mixer and the platform services, through the game's code that uses them.
    public class AudioInputTests
    {
        static float BusVolume(string path)
        {
            Assert.Equal(FMOD.RESULT.OK, RuntimeManager.GetBus(path).getVolume(out float volume));
            return volume;
        }

        [Fact]
        public void ReloadKeyReloadsTheActiveSceneOncePerPress()
        {
            Player.Reset();
            int builds = 0;
            Player.RegisterScene("Range", () =>
            {
                builds++;
                new GameObject("Reloader").AddComponent<ReloadCurrentScene>();
            });
            Player.LoadFirstScene("Range");
            Player.RunFrames(2);

            Devices.PressKey(KeyCode.J);
            Player.RunFrames(3);
            Assert.Equal(1, builds);

            Devices.SetKey(KeyCode.H, true);
            Player.RunFrames(10);
            Assert.Equal(2, builds);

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

            Devices.PressMouseButton(0);
            Devices.SetInputAxis("Mouse X", 1f);
            Player.RunFrames(3);
            Assert.Null(system.currentSelectedGameObject);

            Devices.PressKey(KeyCode.DownArrow);
            Player.RunFrames(2);
            Assert.Equal(system.firstSelectedGameObject, system.currentSelectedGameObject);

            system.SetSelectedGameObject(null);
            Devices.PressKey(KeyCode.Return);
            Player.RunFrames(2);
            Assert.Equal(system.firstSelectedGameObject, system.currentSelectedGameObject);
        }

        [Fact]
        public void RewiredActionsReachTheGamesHandlersOnTheirEdges()
        {
            Player.Reset();
            var list = new RewiredInputActionList();
            var buttons = new List<(bool held, bool down, bool up)>();
            var axis = new List<float>();
            int doubles = 0;
            list.RegisterButtonChanged(d => buttons.Add((d.GetButton(), d.GetButtonDown(), d.GetButtonUp())), RewiredConstants.Action.Flight_Control.ThrottleUp);
            list.RegisterButtonDoublePressed(d => doubles += d.GetButtonDoublePressDown() ? 1 : 0, RewiredConstants.Action.Flight_Control.ThrottleUp);
            list.RegisterAxis(d => axis.Add(d.GetAxis()), RewiredConstants.Action.Flight_Control.Pitch);

            Devices.PressButton(RewiredConstants.Action.Flight_Control.ThrottleUp);
            Devices.SetAxis(RewiredConstants.Action.Flight_Control.Pitch, -0.5f);
            Player.RunFrames(3);
            Devices.SetAxis(RewiredConstants.Action.Flight_Control.Pitch, 0f);
            Player.RunFrames(3);

            Assert.Equal(new[] { (true, true, false), (false, false, true) }, buttons);
            Assert.Equal(0, doubles);
            // Active for three frames, then once more as it returns to rest.
            Assert.Equal(new[] { -0.5f, -0.5f, -0.5f, 0f }, axis);

            // Two presses within the double-press time: the second is a double press.
            Devices.PressButton(RewiredConstants.Action.Flight_Control.ThrottleUp);
            Devices.PressButton(RewiredConstants.Action.Flight_Control.ThrottleUp);
            Player.RunFrames(5);
            Assert.Equal(1, doubles);
            Assert.Equal(6, buttons.Count);

            list.UnregisterAllActions();
            Devices.PressButton(RewiredConstants.Action.Flight_Control.ThrottleUp);
            Player.RunFrames(3);
            Assert.Equal(6, buttons.Count);
        }

        [Fact]
        public void AudioLevelsSetTheirMixerBuses()
        {
            Player.Reset();
            AudioLevels.Weapons.Volume = 0.3f;
            AudioLevels.Master.Volume = 0.8f;

            Assert.Equal(0.3f, BusVolume("bus:/Master/External/Weapons"));
            Assert.Equal(0.8f, BusVolume("bus:/Master"));
            Assert.Equal(1f, BusVolume("bus:/Master/External/JetEngines"));
            // A new handle on a bus starts from the mixer's volume.
            Assert.Equal(0.3f, new AudioMixerBus("bus:/Master/External/Weapons").Volume);
        }

        [Fact]
        public void ListenerReachesFmodOneFixedStepAhead()
        {
            Player.Reset();
            var listener = new GameObject("Listener").AddComponent<FalconStudioListenerPro>();
            listener.ListenerNumber = 1;
            listener.Set3DAttributes(new Vector3(10f, 500f, 2000f), new Vector3(0f, 0f, 300f), Vector3.forward, Vector3.up);

            Assert.Equal(FMOD.RESULT.OK, RuntimeManager.StudioSystem.getListenerAttributes(1, out FMOD.ATTRIBUTES_3D attributes));
            Assert.Equal(2006f, attributes.position.z, 3);
            Assert.Equal(500f, attributes.position.y, 3);
            Assert.Equal(300f, attributes.velocity.z, 3);
            Assert.Equal(1f, attributes.up.y, 3);
            RuntimeManager.StudioSystem.getListenerAttributes(0, out attributes);
            Assert.Equal(0f, attributes.position.z);
        }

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
            Assert.InRange(emitter.transform.position.z, -245f, -235f);
            emitter.EventInstance.getParameterByName("FlybyDistance", out float distance);
            Assert.Equal(20f, distance, 2);

            emitter.Stop();
            Player.RunSeconds(1f);
            Assert.False(emitter.IsPlaying());

            Player.Reset();
            emitter = FlybyPast(80f);
            Player.RunSeconds(4f);
            Assert.False(emitter.IsPlaying());
        }

        [Fact]
        public void PauseMutesTheMasterBusAndStopsGameTime()
        {
            Player.Reset();
            float scaleSeenByListeners = -1f;
            System.Action<bool> listener = _ => scaleSeenByListeners = Time.timeScale;
            GamePause.OnPaused += listener;
            try
            {
                GamePause.PauseGame();
                Assert.True(GamePause.IsPaused);
                Assert.Equal(0f, Time.timeScale);
                Assert.Equal(1f, scaleSeenByListeners);
                RuntimeManager.GetBus("bus:/Master").getMute(out bool muted);
                Assert.True(muted);

                float before = Time.time;
                Player.RunFrames(5);
                Assert.Equal(before, Time.time);

                GamePause.ResumeGame();
                RuntimeManager.GetBus("bus:/Master").getMute(out muted);
                Assert.False(muted);
                Assert.Equal(1f, Time.timeScale);
            }
            finally
            {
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
            typeof(BindingsHandler).GetField("mapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(handler, mapper);

            UniTask.Awaiter screen = handler.RunBindingsScreen().GetAwaiter();
            Player.RunFrames(10);
            Assert.True(mapper.isOpen);
            Assert.False(screen.IsCompleted);

            Assert.True(UserInterface.Click("Done"));
            Player.RunFrames(3);
            Assert.False(mapper.isOpen);
            Assert.True(screen.IsCompleted);
            Assert.True(handler == null);
            Assert.False(UserInterface.Click("Done"));
        }

        [Fact]
        public void WithoutSteamAndDiscordTheGameRunsStandalone()
        {
            Player.Reset();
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
                    go.AddComponent<SteamStatusDisplay>().steamText = new GameObject("Status").AddComponent<Text>();
                });
                Player.LoadFirstScene("GameEssentials");
                Player.RunFrames(3);

                Assert.False(SteamStuff.IsInitialized);
                Assert.False(SteamStuff.IsOnline);
                Assert.Equal("Standalone", Object.FindObjectOfType<SteamStatusDisplay>().steamText.text);
                // Steam's failed start is logged as a warning; Discord's absence is silent.
                Assert.Single(logs);
                Assert.Equal(LogType.Warning, logs[0].type);

                RichPresence.SetFlightState("Free Flight", "AV-8B");
                RichPresence.SetGameState(Game2.GameState.Flying);
                Assert.Equal("Player", SteamStuff.GetPlayerName());
                Assert.False(SteamStuff.GetFileFromCloud("Audio.cfg", out string contents));
                Assert.Equal("", contents);
                Assert.Single(logs);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }
    }
}
