/*
 * Plain data classes that give default values for audio, system, one-time prompt, gameplay,
 * control, camera and player settings. Apart from one computed property they contain no logic. The
 * field initializers are the values a new instance starts with, and a Newtonsoft.Json
 * deserialization into a new instance keeps those values for any field the input leaves out.
 */
using UnityEngine;
using Newtonsoft.Json;

using Falcon.Utilities;
using Falcon.Constants;

using Falcon.Targeting;
using Falcon.World;
using Falcon.Audio;
using Falcon.Game2.Settings;

namespace Falcon.Game2
{
    public class AudioSettings
    {
        public float MasterVolume = 1f;
        public float CockpitFiltering = 0.5f;
        public float Explosions = 1f;
        public float SoundEffects = 1f;
        public float Weapons = 1f;
        public float JetEngines = 0.5f;
        public float VehicleEngines = 0.5f;
    }

    public class SystemSettings
    {
        public int AntiAliasing = 0;
        public bool VSync = false;
        public bool UseLockedFPS = true;
        public int LockedFPS = 120;
        public bool UseHeadTracking = true;
    }

    public class OneTimeSettingsLocal
    {
        public string Version = "0.0.0.0";
        /// <summary>
        /// The flags point in different directions: dontShowStandaloneWarning starts false, while
        /// the show flags start true.
        /// </summary>
        public bool dontShowStandaloneWarning = false;
        public bool showLowPilotWarning = true;
        public bool wasFirstTimeControlsSet = false;
        public bool showHeadTrackingSetup = true;
    }

    public class GameplaySettings
    {
        public PlayerDamage Damage2 = PlayerDamage.Full;
        public Fuel Fuel2 = Fuel.Full;
        public GunAmmo GunAmmo2 = GunAmmo.Limited;
        public StoresWeight StoresWeight2 = StoresWeight.Weighted;
        public GForcesPilot GForcesPilot2 = GForcesPilot.Full;
        public float HudScale = 1f;
        /// <summary>
        /// HudStyle has no initializer, so it starts at its enum's zero value; ChaseRoll in
        /// CameraSettings does the same.
        /// </summary>
        public HudStyle HudStyle;
    }

    public class ControlSettings
    {
        public MouseControlMode MouseControlMode = MouseControlMode.Enabled;
        public bool InvertMouse = true;
        public float VerticalSensitivity = 4;
        public float HorizontalSensitivity = 1.5f;
        public float HorizontalSensitivityCont = 1f;
        public float VerticalSensitivityCont = 1f;
        public AutoGearFlapsMode AutoGearFlapsMode = AutoGearFlapsMode.Both;
        public ThrottleShortcutMode ThrottleShortcutMode = ThrottleShortcutMode.Both;
        public float ThrottleSpeed = 1;
        public float StickCurve = 2f;
        public float RudderCurve = 1f;
        public float MouseCurve = 1.2f;
        public bool MousePitchFreeLookHold = true;

        /// <summary>
        /// These three enum fields have no initializer and start at the zero value of their enums.
        /// </summary>
        public MouseHorizontalMode HorizontalMode;
        public MouseVerticalMode VerticalMode;
        public MouseHorizontalAxis HorizontalAxis;
    }

    public class CameraSettings
    {
        public bool InvertCockpitMouseY = false;
        public bool InvertExternalMouseY = false;
        public bool AutoCenterCockpit = false;
        public bool AutoCenterChase = false;
        public ChaseRoll ChaseRoll;
        public float DefaultCockpitFOV = 58.7f;
        public float DefaultExternalFOV = 46.6f;
        public float LookSpeed = 135f;
        public MouseLookMode MouseLookMode = MouseLookMode.Hold;
        public float MouseLookSensitivity = 2f;
        public HoldToggle QuickZoomMode = HoldToggle.Toggle;
        public float QuickZoomFOV = 29.4f;
        public bool EnableSmoothing = true;
        public float SmoothingSpeed = 10f;
        public BlockInputFreeCam BlockInputFreeCam = BlockInputFreeCam.Enabled;
        public float CameraShake = 1f;
    }

    public class PlayerSettings
    {
        public string Callsign = "Miko";
        public string WingName = "Kestrel";
        /// <summary>
        /// Computed by SteamStuff.GetPlayerName on every access rather than stored. As a public
        /// getter, Newtonsoft.Json writes it out when this class is serialized, but it has no
        /// setter and so is not read back.
        /// </summary>
        public string SteamName { get { return SteamStuff.GetPlayerName(); } }

    }
}
