// The scene "FlightGame", loaded over a map for each quick mission and arena session: the flight's flow
// (FlightGame with its pause menu, rearm dialog, cameras and floating origin), the HUDs, the flight and mission
// messages, the arena tickets, the blackout effect and the pause indicator.
using Falcon;
using Falcon.Audio;
using Falcon.Cockpits;
using Falcon.Game2;
using Falcon.Game2.Arena2.UI;
using Falcon.Game2.Cameras;
using Falcon.Game2.UI;
using Falcon.UI;
using Falcon.World;
using PhotoModeUI = Falcon.Game2.UI.PhotoModeUI;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Host.Scenery;

namespace Host
{
    internal static class FlightGameScene
    {
        public static void Build()
        {
            FlightGame game = Add<FlightGame>("FlightGame", null);
            game.FloatingOrigin = Add<FloatingOrigin>("FloatingOrigin", null);
            game.PauseMenu = BuildPauseMenu();
            game.RearmRefuel = BuildRearmRefuelDialog();
            Canvas eventLog = Canvas("EventLog");
            game.Cameras = BuildCameras(eventLog);

            foreach (FlightMessageType type in new[] { FlightMessageType.Flight, FlightMessageType.Mission })
            {
                FlightMessages2 messages = Add<FlightMessages2>(type + "Messages", eventLog.transform);
                messages.Type = type;
                Set(messages, "flightMessagePrefab", Prefab(() => Add<TextMeshProUGUI>("FlightMessage", null)));
            }

            Furnish(Add<GameScreenHUD>("GameScreenHUD", Canvas("GameScreenHUDCanvas").transform));
            // The aircraft HUD's texts are under its root canvas, which it hides outside the cockpit view.
            GameAircraftHUD hud = Add<GameAircraftHUD>("GameAircraftHUD", Canvas("GameAircraftHUDCanvas").transform);
            Canvas hudRoot = Canvas("RootCanvas", hud.transform);
            Set(hud, "RootCanvas", hudRoot);
            Furnish(hud, hudRoot.transform);
            foreach ((string field, string label) in new[] { ("GearText", "GEAR"), ("FlapsText", "FLAPS"), ("BrakeText", "BRAKE"), ("LockText", "LOCK"), ("FuelLowText", "FUEL LOW") })
                ((TextMeshProUGUI)Get(hud, field)).text = label;
            ArenaGameUI arena = Add<ArenaGameUI>("ArenaGameUI", Canvas("ArenaGameUICanvas").transform);
            GameObject situation = Object("SituationBar", arena.transform);
            Set(arena, "SituationBar", situation);
            Furnish(arena, situation.transform);

            VolumeProfile blackout = ScriptableObject.CreateInstance<VolumeProfile>();
            blackout.Add<Vignette>();
            blackout.Add<ColorAdjustments>();
            GameObject effect = Object("GEffectVisual", null, typeof(Volume));
            effect.GetComponent<Volume>().sharedProfile = blackout;
            GEffectVisual visual = effect.AddComponent<GEffectVisual>();
            visual.blackoutIDName = "Blackout";
            Set(visual, "BlackoutVolume", effect.GetComponent<Volume>());

            CornerPause pause = Furnish(Add<CornerPause>("CornerPause", Canvas("CornerPauseCanvas").transform));
            ((Text)Get(pause, "pauseText")).text = "PAUSED";
        }

        static PauseMenu BuildPauseMenu()
        {
            PauseMenu menu = Canvas("PauseMenu").gameObject.AddComponent<PauseMenu>();
            Transform root = Hidden(Object("PauseRoot", menu.transform).transform);
            Transform dialog = Object("DialogParent", root).transform;
            Set(menu, "PauseRoot", root.gameObject);
            Set(menu, "DialogParent", dialog.gameObject);
            Set(menu, "ModalConfirm", GameEssentials.ConfirmDialog("ModalConfirmDialog", menu.transform));
            Set(menu, "SettingsMenuPrefab", Prefabs.SettingsMenu);
            Set(menu, "BindingsMenuPrefab", Prefabs.BindingsScreen());
            return Furnish(menu, dialog);
        }

        static RearmRefuelDialog BuildRearmRefuelDialog()
        {
            Canvas canvas = Canvas("RearmRefuel");
            RearmRefuelDialog dialog = Hidden(Add<RearmRefuelDialog>("RearmRefuelDialog", canvas.transform));
            Set(dialog, "ModalConfirm", GameEssentials.ConfirmDialog("RearmConfirmDialog", canvas.transform));
            MultiSelectDialog select = Hidden(Add<MultiSelectDialog>("LoadoutSelectDialog", canvas.transform));
            Set(select, "SelectButtonPrefab", Prefabs.ListButton("SelectButton"));
            Set(dialog, "MultiSelect", Furnish(select));
            return Furnish(dialog);
        }

        // The camera rig: a view per mode, the cockpit audio filter, photo mode's overlay and the camera texts.
        internal static FalconCameraController BuildCameras(Canvas eventLog)
        {
            FalconCameraController cameras = Add<FalconCameraController>("Cameras", null);
            CockpitAudioFiltering filtering = cameras.gameObject.AddComponent<CockpitAudioFiltering>();
            filtering.cockpitIDName = "CockpitFiltering";
            Set(cameras, "CockpitAudio", filtering);

            // The cockpit view sees the world through its main camera and the cockpit through an overlay camera.
            FalconCockpitCamera cockpit = View<FalconCockpitCamera>("Cockpit", cameras.transform);
            Add<Camera>("CockpitCamera", cockpit.Camera.transform).tag = "CockpitCamera";
            // An aircraft whose data names no cockpit gets a blank one.
            cockpit.DefaultCockpit = Prefab(() => Add<Cockpit>("DefaultCockpit", null));
            FalconChaseCam chase = View<FalconChaseCam>("Chase", cameras.transform);
            FalconFlybyCamera flyby = View<FalconFlybyCamera>("Flyby", cameras.transform);
            flyby.Shake = flyby.Camera.gameObject.AddComponent<CameraShake>();
            FalconFreeCamera free = View<FalconFreeCamera>("FreeCam", cameras.transform);
            Set(cameras, "Cockpit", cockpit);
            Set(cameras, "Chase", chase);
            Set(cameras, "Flyby", flyby);
            Set(cameras, "FreeCam", free);

            // Photo mode's status sits under the part it hides; the shutter flash covers the screen beside it.
            PhotoModeUI photo = Hidden(Add<PhotoModeUI>("PhotoModeUI", Canvas("PhotoModeCanvas").transform));
            Set(photo, "Shutter", Add<Image>("Shutter", photo.transform));
            GameObject shown = Object("UIParent", photo.transform);
            Set(photo, "UIParent", shown);
            Set(cameras, "PhotoModeUI", Furnish(photo, shown.transform));
            Set(cameras, "EventLog", eventLog);
            return Furnish(cameras, Canvas("CameraTextCanvas", cameras.transform).transform);
        }

        // A view's object (off until its mode is chosen) with its camera and listener.
        static T View<T>(string name, Transform parent) where T : Component
        {
            T view = Hidden(Add<T>(name, parent));
            GameObject eye = Object("Camera", view.transform, typeof(Camera), typeof(FalconStudioListenerPro));
            eye.tag = "MainCamera";
            Set(view, "Camera", eye.GetComponent<Camera>());
            Set(view, "Listener", eye.GetComponent<FalconStudioListenerPro>());
            return view;
        }
    }
}
