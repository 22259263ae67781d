/*
 * Decides which of four camera rigs (cockpit, chase, flyby, free) is active. It turns input
 * actions into mode switches and into look, move and zoom commands, and keeps an on-screen caption
 * and a telemetry readout in step with the view. Every full mode switch runs in the same order:
 * ShutdownAllCameras deactivates every rig and sets Mode to None, EnableCameraForMode activates
 * one rig and records ActiveCamera, then Mode, cockpit audio and the caption are set. Photo mode
 * borrows the free-camera rig and saves the prior mode, view target and free-camera pose so
 * StopPhotoMode can restore them; while in Photo, every switch handler returns early. Input
 * bindings and the settings subscription exist only between OnEnable and OnDisable.
 */
using Falcon.Audio;
using Falcon.Factions;
using Falcon.UniversalAircraft;
using Falcon.Game2.UI;
using Falcon.Game2.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Falcon.Constants;

namespace Falcon.Game2.Cameras
{
    /// <summary>
    /// Camera controller, which handles setting stuff up and switching cameras.
    /// Also handles processing input for cameras.
    /// </summary>
    public class FalconCameraController : MonoBehaviour
    {
        /// <summary>
        /// Rig references set in the inspector. External and Chase modes share the Chase rig, and
        /// Photo and Free share FreeCam, as mapped in EnableCameraForMode.
        /// </summary>
        [Header("Cameras")]
        [SerializeField]
        private FalconCockpitCamera Cockpit = null;
        [SerializeField]
        private FalconChaseCam Chase = null;
        [SerializeField]
        private FalconFlybyCamera Flyby = null;
        [SerializeField]
        private FalconFreeCamera FreeCam = null;

        /// <summary>
        /// Told on each mode switch whether the view is inside the cockpit; only SwitchToCockpit
        /// passes true.
        /// </summary>
        [Header("Audio")]
        [SerializeField]
        private CockpitAudioFiltering CockpitAudio = null;

        /// <summary>
        /// Shown only while photo mode runs, and the event log canvas is disabled for the same
        /// span.
        /// </summary>
        [Header("Photo Mode UI")]
        [SerializeField]
        private PhotoModeUI PhotoModeUI = null;
        [SerializeField]
        private Canvas EventLog = null;

        /// <summary>
        /// The stats text color doubles as a visibility flag: black means hidden, and
        /// UpdateStatsText does no work while the heading text is black.
        /// </summary>
        [Header("Camera Text")]
        [SerializeField]
        private TextMeshProUGUI CameraText = null;
        [SerializeField]
        private TextMeshProUGUI StatsHeadingText = null;
        [SerializeField]
        private TextMeshProUGUI StatsAirspeedText = null;
        [SerializeField]
        private TextMeshProUGUI StatsGText = null;
        [SerializeField]
        private TextMeshProUGUI StatsAltitudeText = null;

        /// <summary>
        /// Rewired input action delegator.
        /// </summary>
        private RewiredInputActionList inputActionList = new RewiredInputActionList();

        /// <summary>
        /// The thing being viewed by the camera.
        /// </summary>
        public Viewable ViewTarget { get; private set; } = null;

        /// <summary>
        /// Camera mode. Determines which camera and behavior is used.
        /// </summary>
        public CameraMode Mode { get; private set; } = CameraMode.None;

        /// <summary>
        /// Set only by EnableCameraForMode. ShutdownAllCameras leaves it as it was, so it keeps
        /// naming the previous camera until another rig is enabled.
        /// </summary>
        public Camera ActiveCamera { get; private set; } = null;

        /// <summary>
        /// Both flags are mirrored into the cockpit and chase rigs whenever they change, by
        /// ApplyCameraSettings and by the free-look and quick-zoom handlers.
        /// </summary>
        public bool IsMouseLookActive { get; private set; } = false;
        public bool IsQuickZoomActive { get; private set; } = false;

        /// <summary>
        /// Store camera mode when photo mode is activated.
        /// </summary>
        private CameraMode cameraModeBeforePhotoMode = CameraMode.Cockpit;

        /// <summary>
        /// Store freecam position and rotation when photo mode
        /// is activated.
        /// </summary>
        private Vector3 freeCamPositionBeforePhotoMode = Vector3.zero;
        /// <summary>
        /// Applied again by StopPhotoMode only when the mode before photo mode was Free.
        /// </summary>
        private Quaternion freeCamRotationBeforePhotoMode = Quaternion.identity;

        /// <summary>
        /// I think updating the camera telemetry every frame is a waste, so it gets
        /// updated less frequently.
        /// </summary>
        private float textUpdateCooldown = StatsUpdateDelay;
        /// <summary>
        /// Seconds between telemetry refreshes. Update counts textUpdateCooldown down to zero and
        /// resets it to this value after a refresh, so 0.1 gives about ten refreshes per second.
        /// </summary>
        private const float StatsUpdateDelay = 0.1f;

        /// <summary>
        /// Copy of view target before photo mode.
        /// </summary>
        private Viewable viewTargetBeforePhotoMode = null;

        /// <summary>
        /// Step added to or subtracted from a rig's ZoomDelta on each zoom-button press; the
        /// free-camera zoom-in uses half of it, 15.
        /// </summary>
        private const float CameraZoomSpeed = 30.0f;

        /// <summary>
        /// Photo uses the free-camera rig; External and Chase both use the chase rig and differ
        /// only in the relative flag the switch methods set on it.
        /// </summary>
        public enum CameraMode
        {
            None,
            Cockpit,
            External,
            Chase,
            Flyby,
            Photo,
            Free
        }

        /// <summary>
        /// True while a FlightGame singleton instance exists; GetFreeCamStartingLocation checks it
        /// before falling back to the player aircraft.
        /// </summary>
        public bool IsGameValid => SingletonMonobehaviour<FlightGame>.Instance != null;

        public UniAircraft PlayerAircraft => UniAircraft.Player;

        /// <summary>
        /// Pushes the current camera settings into the rigs once; later changes arrive through
        /// GameSettings.OnCameraSettingsChanged, subscribed in OnEnable.
        /// </summary>
        private void Start()
        {
            ApplyCameraSettings();
        }

        private void Update()
        {
            // MoveTowards never goes below zero, so the method keeps returning until the cooldown
            // reaches exactly zero.
            textUpdateCooldown = Mathf.MoveTowards(textUpdateCooldown, 0.0f, Time.fixedUnscaledDeltaTime);

            if (textUpdateCooldown > 0.0f)
            {
                return;
            }

            // Altitude adds the floating-origin offset back so it reads world height, converted to
            // feet. Returning here skips the cooldown reset below, so in photo mode the cooldown
            // stays at zero and these stats are pushed every frame.
            if (Mode == CameraMode.Photo)
            {
                PhotoModeUI.UpdateStats(FreeCam.Camera.fieldOfView, Mathf.RoundToInt(FreeCam.Speed), Mathf.RoundToInt((FreeCam.Camera.transform.position.y + World.FloatingOrigin.TotalOffset.y) * Units.MetersToFeet), Mathf.RoundToInt(FreeCam.Camera.transform.rotation.eulerAngles.y));
                return;
            }
            else
            {
                // Padlock follows the radar's current lock. SetPadlockTarget is only called with a
                // non-null lock, so when the lock is lost the previous padlock target is kept.
                if (Cockpit.UsePadlockMode)
                {
                    if (PlayerAircraft.Radar.LockedTarget != null)
                    {
                        Cockpit.SetPadlockTarget(PlayerAircraft.Radar.LockedTarget);
                    }

                    UpdateCameraTextPadlock();
                }

                UpdateStatsText();
            }

            textUpdateCooldown = StatsUpdateDelay;
        }

        private void OnEnable()
        {
            // Handlers are bound to numeric action ids. JustPressed handlers fire on press only,
            // while Changed handlers fire on press and release, which is why zoom, turbo, free
            // look and quick zoom read the button state themselves.
            inputActionList.RegisterButtonJustPressed(SwitchToCockpit, 12);
            inputActionList.RegisterButtonJustPressed(SwitchToPadlockCockpit, 103);
            inputActionList.RegisterButtonJustPressed(SwitchToExternal, 13);
            inputActionList.RegisterButtonJustPressed(SwitchToExternalBack, 98);
            inputActionList.RegisterButtonJustPressed(SwitchToChase, 14);
            inputActionList.RegisterButtonJustPressed(SwitchToChaseBack, 90);
            inputActionList.RegisterButtonJustPressed(SwitchToFlybyStatic, 15);
            inputActionList.RegisterButtonJustPressed(SwitchToFlybyFollow, 99);
            inputActionList.RegisterButtonJustPressed(SwitchToFreeCamera, 16);

            inputActionList.RegisterAxis(OnCameraForward, 93);
            inputActionList.RegisterAxis(OnCameraRight, 94);
            inputActionList.RegisterAxis(OnCameraUp, 95);
            inputActionList.RegisterAxis(OnCameraSpeed, 97);
            inputActionList.RegisterButtonChanged(OnCameraTurbo, 96);
            inputActionList.RegisterButtonChanged(OnCameraZoomIn, 112);
            inputActionList.RegisterButtonChanged(OnCameraZoomOut, 113);
            inputActionList.RegisterAxis(OnCameraZoomAxis, 114);
            inputActionList.RegisterAxis(OnCameraPitch, 81);
            inputActionList.RegisterAxis(OnCameraYaw, 82);

            inputActionList.RegisterButtonJustPressed(OnCameraReset, 84);
            inputActionList.RegisterButtonChanged(OnCameraFreeLook, 89);
            inputActionList.RegisterButtonChanged(OnCameraQuickZoom, 116);

            // Starting at None means the first SwitchToCockpit does a full activation instead of
            // taking its already-in-cockpit recenter branch.
            Mode = CameraMode.None;
            GameSettings.OnCameraSettingsChanged += ApplyCameraSettings;
        }

        private void OnDisable()
        {
            // Mirrors OnEnable, dropping every binding and the settings subscription it added.
            inputActionList.UnregisterAllActions();
            GameSettings.OnCameraSettingsChanged -= ApplyCameraSettings;
        }

        /// <summary>
        /// The cockpit rig gets the aircraft and its cockpit data before the switch, because
        /// SwitchToCockpit returns early without a valid cockpit. SwitchToCockpit targets
        /// PlayerAircraft, not this argument, and only recenters if Mode is already Cockpit.
        /// </summary>
        public void SetNewOwnship(UniAircraft aircraft)
        {
            SetNewViewTarget(aircraft.Viewable);

            var cockpitProperties = aircraft.Data.Cockpit;

            Cockpit.SetOwnship(aircraft, cockpitProperties);
            SwitchToCockpit(default);
        }
        
        /// <summary>
        /// Sets the current object the camera is focused on.
        /// </summary>
        public void SetNewViewTarget(Viewable viewTarget)
        {
            // The reference check skips chase retargeting and the stats refresh when the target
            // has not changed, including null replacing null.
            if (ViewTarget == viewTarget)
            {
                return;
            }

            ViewTarget = viewTarget;
            Chase.SetChaseTarget(ViewTarget);
            UpdateStatsText();
        }

        public void SetFreeCameraPosition(Vector3 position, Quaternion rotation)
        {
            // Passes false as the third argument, where photo and free mode entry pass true.
            FreeCam.InitializePosition(position, rotation, false);
        }

        public void StartPhotoMode()
        {
            // The mode, view target and free-camera pose are saved so StopPhotoMode can put them
            // back.
            cameraModeBeforePhotoMode = Mode;
            viewTargetBeforePhotoMode = ViewTarget;

            freeCamPositionBeforePhotoMode = FreeCam.transform.position;
            freeCamRotationBeforePhotoMode = FreeCam.transform.rotation;

            (Vector3 position, Quaternion rotation) = GetFreeCamStartingLocation();

            // The starting location above is read while Mode still names the old rig; after
            // ShutdownAllCameras sets Mode to None, GetFreeCamStartingLocation would skip the
            // active camera and fall back.
            ShutdownAllCameras();
            FreeCam.InitializePosition(position, rotation, true);
            FreeCam.ResetFieldOfView();
            EnableCameraForMode(CameraMode.Photo);
            // Cleared directly rather than through SetNewViewTarget, so the chase rig keeps its
            // previous target.
            ViewTarget = null;
            UpdateStatsText();
            HideCameraText();
            Mode = CameraMode.Photo;
            PhotoModeUI.gameObject.SetActive(true);
            EventLog.enabled = false;
        }

        public void StopPhotoMode()
        {
            PhotoModeUI.gameObject.SetActive(false);
            EventLog.enabled = true;
            SetNewViewTarget(viewTargetBeforePhotoMode);
            // Forced to None because every switch method returns early while Mode is Photo, and
            // None also keeps them out of their already-active branches.
            Mode = CameraMode.None;

            switch (cameraModeBeforePhotoMode)
            {
                case CameraMode.Cockpit:
                    SwitchToCockpit(default);
                    break;
                case CameraMode.Chase:
                    // With Mode at None these take the full-activation branch, so no view-target
                    // cycling happens.
                    SwitchToChase(true);
                    break;
                case CameraMode.External:
                    SwitchToExternal(true);
                    break;
                case CameraMode.Free:
                    SwitchToFreeCamera(default);
                    // SwitchToFreeCamera places the camera from the restored view target or the
                    // player aircraft, so the saved pose is applied afterwards to return it to
                    // where it was before photo mode.
                    FreeCam.InitializePosition(freeCamPositionBeforePhotoMode, freeCamRotationBeforePhotoMode, true);
                    break;
                // Flyby, None and any other saved mode all come back as the cockpit view.
                default:
                    SwitchToCockpit(default);
                    break;
            }
        }

        private void ApplyCameraSettings()
        {
            float defaultCockpitFOV = GameSettings.Camera.DefaultCockpitFOV;
            Cockpit.SetFOV(defaultCockpitFOV, true);

            float defaultExternalFOV = GameSettings.Camera.DefaultExternalFOV;
            Chase.SetFOV(defaultExternalFOV, true);

            // Only Always forces mouse look on here; Hold and Toggle start off and are then driven
            // by OnCameraFreeLook, and Disabled stays off.
            IsMouseLookActive = GameSettings.Camera.MouseLookMode switch
            {
                MouseLookMode.Disabled => false,
                MouseLookMode.Hold => false,
                MouseLookMode.Toggle => false,
                MouseLookMode.Always => true,
                _ => false
            };

            Cockpit.IsMouseLookActive = IsMouseLookActive;
            Chase.IsMouseLookActive = IsMouseLookActive;

            // Quick-zoom state is pushed again unchanged, since the settings only decide how the
            // button drives it.
            Cockpit.IsQuickZoomActive = IsQuickZoomActive;
            Chase.IsQuickZoomActive = IsQuickZoomActive;
        }

        /// <summary>
        /// Pushes the player's aircraft view target to the chase target, 
        /// toggles all cameras off other than the cockpit camera, and pushes
        /// state to enable cockpit camera.
        /// </summary>
        private void SwitchToCockpit(InputActionEventData _)
        {
            // Photo mode owns the camera until StopPhotoMode, so cockpit switching is ignored.
            if (Mode == CameraMode.Photo)
            {
                return;
            }

            if (PlayerAircraft == null) // May happen for FOV setting
            {
                return;
            }

            if (!Cockpit.HasValidCockpit) // Do not reset viewpoint if player is not yet in a cockpit
            {
                return;
            }

            // Pressing cockpit again leaves padlock and recenters both the cockpit and chase rigs
            // instead of switching again.
            if (Mode == CameraMode.Cockpit) // If already active, recenter
            {
                if (Cockpit.UsePadlockMode)
                {
                    Cockpit.UsePadlockMode = false;
                    HideCameraText();
                }

                OnCameraReset(_);

                return;
            }

            // Always the player aircraft, whatever was being viewed externally before.
            SetNewViewTarget(PlayerAircraft.Viewable);

            ShutdownAllCameras();
            // Entering the cockpit starts in the normal view; SwitchToPadlockCockpit turns padlock
            // on again after calling this.
            Cockpit.UsePadlockMode = false;
            EnableCameraForMode(CameraMode.Cockpit);
            Mode = CameraMode.Cockpit;
            CockpitAudio.SetInCockpit(true);
            HideCameraText();
        }

        /// <summary>
        /// Works as a toggle. In padlock cockpit it hands over to SwitchToCockpit, which turns
        /// padlock off and recenters; otherwise it enters the cockpit if needed and turns padlock
        /// on.
        /// </summary>
        private void SwitchToPadlockCockpit(InputActionEventData _)
        {
            if (Mode == CameraMode.Photo)
            {
                return;
            }

            if (PlayerAircraft == null) // May happen for FOV setting
            {
                return;
            }

            if (Mode == CameraMode.Cockpit && Cockpit.UsePadlockMode)
            {
                SwitchToCockpit(_);
                return;
            }

            if (Mode != CameraMode.Cockpit)
            {
                SwitchToCockpit(_);
            }

            Cockpit.UsePadlockMode = true;
            // The radar lock may be null here; UpdateCameraTextPadlock then shows "Padlock: No
            // Target".
            Cockpit.SetPadlockTarget(PlayerAircraft.Radar.LockedTarget);

            // false colors the stats texts black, which hides them and stops UpdateStatsText from
            // filling them.
            ShowCameraText(false);
            UpdateCameraTextPadlock();
        }

        /// <summary>
        /// Public so other code can enter the free camera directly. The starting pose is taken
        /// before ShutdownAllCameras for the same reason as in StartPhotoMode.
        /// </summary>
        public void SwitchToFreeCamera(InputActionEventData _)
        {
            if (Mode == CameraMode.Photo)
            {
                return;
            }

            (Vector3 position, Quaternion rotation) = GetFreeCamStartingLocation();
            ShutdownAllCameras();
            FreeCam.InitializePosition(position, rotation, true);
            FreeCam.ResetFieldOfView();
            EnableCameraForMode(CameraMode.Free);
            // The free camera has no view target; UpdateStatsText still sees the None mode here,
            // so it clears the stats rather than showing free-camera readings.
            ViewTarget = null;
            UpdateStatsText();
            CockpitAudio.SetInCockpit(false);
            Mode = CameraMode.Free;
            ShowCameraText(true);
        }

        /// <summary>
        /// Falls back in order: the active rig's camera pose (only Cockpit, Chase and Free report
        /// one), then local offset (0, 5, -20) from the view target, then the same offset from the
        /// player aircraft, and finally 1000 units straight up with no rotation.
        /// </summary>
        private (Vector3 position, Quaternion rotation) GetFreeCamStartingLocation()
        {
            // Free camera starts matching where you were at
            Transform cameraTransform = GetActiveCameraTransform();

            if (cameraTransform != null)
            {
                return (cameraTransform.position, cameraTransform.rotation);
            }
            else if (ViewTarget != null)
            {
                return (ViewTarget.Transform.TransformPoint(new Vector3(0, 5, -20)), ViewTarget.transform.rotation);
            }
            else if (IsGameValid && PlayerAircraft != null)
            {
                return (PlayerAircraft.transform.TransformPoint(new Vector3(0, 5, -20)), PlayerAircraft.transform.rotation);
            }
            else
            {
                return (Vector3.up * 1000.0f, Quaternion.identity);
            }
        }

        /// <summary>
        /// Switches to the external camera, or cycles the view target when
        /// the external camera is already active.
        /// </summary>
        private void SwitchToExternal(InputActionEventData _)
        {
            // true cycles to the next viewable when the external view is already active.
            SwitchToExternal(true);
        }

        private void SwitchToExternalBack(InputActionEventData _)
        {
            SwitchToExternal(false);
        }

        /// <summary>
        /// From Chase it only turns the shared rig non-relative. While already External it cycles
        /// targets of the current target's type, or picks the first aircraft if there is none. From
        /// any other mode it activates the rig fully.
        /// </summary>
        private void SwitchToExternal(bool isForward)
        {
            if (Mode == CameraMode.Photo)
            {
                return;
            }

            if (Mode == CameraMode.Chase)
            {
                // Chase and External share the rig, so no shutdown is needed; only the relative
                // flag changes.
                Chase.SetIsRelative(false);
            }
            else if (Mode == CameraMode.External)
            {
                if (ViewTarget != null)
                {
                    // Direction picks the next or previous viewable of the same ViewType, with the
                    // current target as the anchor.
                    var next = isForward ? Viewable.GetNextAvailableOfType(ViewTarget.ViewType, ViewTarget) : Viewable.GetPreviousAvailableOfType(ViewTarget.ViewType, ViewTarget);
                    SetNewViewTarget(next);
                }
                else
                {
                    var first = Viewable.GetFirstAvailableOfType(ViewType.Aircraft);
                    SetNewViewTarget(first);
                }
            }
            else
            {
                ShutdownAllCameras();
                EnableCameraForMode(CameraMode.External);
                Chase.SetIsRelative(false);

                if (ViewTarget == null)
                {
                    var first = Viewable.GetFirstAvailableOfType(ViewType.Aircraft);
                    SetNewViewTarget(first);
                }
            }

            // Runs after every branch, so mode, audio and caption are refreshed even when only
            // cycling targets.
            Mode = CameraMode.External;
            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        private void SwitchToFlybyStatic(InputActionEventData _)
        {
            SwitchToFlyby(false);
        }

        private void SwitchToFlybyFollow(InputActionEventData _)
        {
            SwitchToFlyby(true);
        }

        /// <summary>
        /// The flyby rig takes whatever ViewTarget is current, which may be null; unlike chase and
        /// external there is no fallback to the first aircraft. isFollowing picks the variant the
        /// caption shows as "Flyby Follow" or "Flyby Static".
        /// </summary>
        private void SwitchToFlyby(bool isFollowing)
        {
            if (Mode == CameraMode.Photo)
            {
                return;
            }

            ShutdownAllCameras();
            EnableCameraForMode(CameraMode.Flyby);
            Flyby.SetFollowTarget(ViewTarget);
            Flyby.SetIsFollowing(isFollowing);
            Mode = CameraMode.Flyby;
            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        private void SwitchToChase(InputActionEventData _)
        {
            SwitchToChase(true);
        }

        private void SwitchToChaseBack(InputActionEventData _)
        {
            SwitchToChase(false);
        }

        private Transform GetActiveCameraTransform()
        {
            // External shares the chase rig but returns null here, as does Flyby, so a free camera
            // started from those modes is placed by offset instead.
            return Mode switch
            {
                CameraMode.Cockpit => Cockpit.Camera.transform,
                CameraMode.Chase => Chase.Camera.transform,
                CameraMode.Free => FreeCam.Camera.transform,
                _ => null
            };
        }

        /// <summary>
        /// Mirrors SwitchToExternal with the relative flag set true. When already in Chase with no
        /// target it does nothing, where External would pick the first aircraft.
        /// </summary>
        private void SwitchToChase(bool isForward)
        {
            if (Mode == CameraMode.Photo)
            {
                return;
            }

            if (Mode == CameraMode.External)
            {
                Chase.SetIsRelative(true);
            }
            else if (Mode == CameraMode.Chase)
            {
                if (ViewTarget != null)
                {
                    var next = isForward ? Viewable.GetNextAvailableOfType(ViewTarget.ViewType, ViewTarget) : Viewable.GetPreviousAvailableOfType(ViewTarget.ViewType, ViewTarget);
                    SetNewViewTarget(next);
                }
            }
            else
            {
                ShutdownAllCameras();
                EnableCameraForMode(CameraMode.Chase);
                Chase.SetIsRelative(true);

                if (ViewTarget == null)
                {
                    var first = Viewable.GetFirstAvailableOfType(ViewType.Aircraft);
                    SetNewViewTarget(first);
                }
            }

            Mode = CameraMode.Chase;
            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        /// <summary>
        /// With showStats false the caption stays white while the four stats texts turn black and
        /// therefore hidden.
        /// </summary>
        private void ShowCameraText(bool showStats)
        {
            CameraText.color = Color.white;
            SetStatsTextColor(showStats ? Color.white : Color.black);
            UpdateCameraText();
        }

        private void HideCameraText()
        {
            // Black color plus empty text; the black stats color also stops UpdateStatsText from
            // refilling them.
            CameraText.color = Color.black;
            CameraText.text = "";
            HideStatsText();
        }

        private void HideStatsText()
        {
            SetStatsTextColor(Color.black);
            ClearAllStatsText();
        }

        private void SetStatsTextColor(Color color)
        {
            StatsAirspeedText.color = color;
            StatsAltitudeText.color = color;
            StatsGText.color = color;
            StatsHeadingText.color = color;
        }

        private void ClearAllStatsText()
        {
            StatsAirspeedText.text = "";
            StatsAltitudeText.text = "";
            StatsGText.text = "";
            StatsHeadingText.text = "";
        }

        /// <summary>
        /// Builds "Padlock: [faction] name" with the bracketed part colored by the faction's color,
        /// or "Padlock: No Target" when no padlock target is set.
        /// </summary>
        private void UpdateCameraTextPadlock()
        {
            if (Cockpit.PadlockTarget != null)
            {
                string faction = Cockpit.PadlockTarget.Faction;
                // Like UpdateCameraText, the faction lookup falls back to white when the faction
                // is unknown.
                string htmlColor = ColorUtility.ToHtmlStringRGB(FactionLoader.HasFaction(faction) ? FactionLoader.FactionsByName[faction].Color : Color.white);
                CameraText.text = $"Padlock: <color=#{htmlColor}>[{faction}] {Cockpit.PadlockTarget.name}</color>";
            }
            else
            {
                CameraText.text = "Padlock: No Target";
            }
        }

        /// <summary>
        /// Builds "Mode: [faction] name", such as "Chase: [faction] name", in the faction's color;
        /// Flyby names its variant. Without a target it shows "Free Camera" in free mode, otherwise
        /// just the mode name.
        /// </summary>
        private void UpdateCameraText()
        {
            if (ViewTarget != null)
            {
                string faction = ViewTarget.Target.Faction;
                string htmlColor = ColorUtility.ToHtmlStringRGB(FactionLoader.HasFaction(faction) ? FactionLoader.FactionsByName[faction].Color : Color.white);

                string cameraMode;

                if (Mode == CameraMode.Flyby)
                {
                    cameraMode = Flyby.IsFollowing ? "Flyby Follow" : "Flyby Static";
                }
                else
                {
                    cameraMode = Mode.ToString();
                }

                CameraText.text = $"{cameraMode}: <color=#{htmlColor}>[{faction}] {ViewTarget.name}</color>";
            }
            else if (Mode == CameraMode.Free)
            {
                CameraText.text = $"Free Camera";
            }
            else
            {
                CameraText.text = $"{Mode.ToString()}";
            }
        }

        private void UpdateStatsText()
        {
            // The heading text stands for all four, since SetStatsTextColor always colors them
            // together.
            if (StatsHeadingText.color == Color.black)
            {
                return;
            }

            if (Mode == CameraMode.Free)
            {
                // The format 000. rounds and pads to three digits, so a heading of 7.4 shows 007.
                // Speed goes from meters per second to knots, and altitude to feet with the
                // floating-origin offset added. The G line is hidden because the free camera has
                // none.
                StatsHeadingText.text = $"Heading: {FreeCam.Camera.transform.eulerAngles.y:000.}";
                StatsAirspeedText.text = $"Set Speed: {FreeCam.Speed * Units.MetersPerSecondToKnots:0.}";
                StatsAltitudeText.text = $"Altitude: {(FreeCam.transform.position.y + World.FloatingOrigin.TotalOffset.y) * Units.MetersToFeet:0.}";
                StatsGText.gameObject.SetActive(false);
            }
            else if (ViewTarget != null && (ViewTarget.ViewType == ViewType.Aircraft || ViewTarget.ViewType == ViewType.Munition))
            {
                StatsHeadingText.text = $"Heading: {ViewTarget.Transform.eulerAngles.y:000.}";
                StatsAirspeedText.text = $"Airspeed: {ViewTarget.Speed * Units.MetersPerSecondToKnots:0.}";
                StatsGText.text = $"G: {ViewTarget.G:0.00}";
                StatsAltitudeText.text = $"Altitude: {(ViewTarget.Position.y + World.FloatingOrigin.TotalOffset.y) * Units.MetersToFeet:0.}";
                StatsGText.gameObject.SetActive(true);
            }
            else
            {
                ClearAllStatsText();
            }
        }

        /// <summary>
        /// Sets all camera objects to fully inactive
        /// and resets the camera mode to none, which will cause nothing to be output.
        /// </summary>
        private void ShutdownAllCameras()
        {
            // ActiveCamera is not cleared here; callers follow with EnableCameraForMode and then
            // set Mode.
            Cockpit.gameObject.SetActive(false);
            Chase.gameObject.SetActive(false);
            FreeCam.gameObject.SetActive(false);
            Flyby.gameObject.SetActive(false);
            Mode = CameraMode.None;
        }

        /// <summary>
        /// Toggles the camera object relevant to the curent mode as well as the state of the controller.
        /// </summary>
        private void EnableCameraForMode(CameraMode mode)
        {
            // None and any unlisted mode return without activating a rig or changing ActiveCamera.
            switch (mode)
            {
                case CameraMode.Cockpit:
                    Cockpit.gameObject.SetActive(true);
                    ActiveCamera = Cockpit.Camera;
                    break;
                case CameraMode.External:
                case CameraMode.Chase:
                    Chase.gameObject.SetActive(true);
                    ActiveCamera = Chase.Camera;
                    break;
                case CameraMode.Flyby:
                    Flyby.gameObject.SetActive(true);
                    ActiveCamera = Flyby.Camera;
                    break;
                case CameraMode.Photo:
                case CameraMode.Free:
                    FreeCam.gameObject.SetActive(true);
                    ActiveCamera = FreeCam.Camera;
                    break;
                default:
                    return;
            }
        }

        private void OnCameraPitch(InputActionEventData data)
        {
            // Written into the cockpit, chase and free rigs whatever the mode; the flyby rig gets
            // no look input.
            Cockpit.LookInput.y = data.GetAxis();
            Chase.LookInput.y = data.GetAxis();
            FreeCam.LookInput.y = data.GetAxis();
        }

        private void OnCameraYaw(InputActionEventData data)
        {
            Cockpit.LookInput.x = data.GetAxis();
            Chase.LookInput.x = data.GetAxis();
            FreeCam.LookInput.x = data.GetAxis();
        }

        private void OnCameraForward(InputActionEventData data)
        {
            FreeCam.Movement.z = data.GetAxis();
        }

        private void OnCameraRight(InputActionEventData data)
        {
            FreeCam.Movement.x = data.GetAxis();
        }

        private void OnCameraUp(InputActionEventData data)
        {
            FreeCam.Movement.y = data.GetAxis();
        }

        private void OnCameraSpeed(InputActionEventData data)
        {
            // Each current input source is checked: mouse input is added to the speed raw, while
            // any other controller sets the smoothed speed input.
            foreach (var source in data.GetCurrentInputSources())
            {
                if (source.controllerType == ControllerType.Mouse)
                {
                    // Raw input, because I don't want to adjust input manager
                    FreeCam.AddSpeedRawInput(data.GetAxis());
                }
                else
                {
                    // Smoothed input, because gamepad...
                    FreeCam.SpeedInput = data.GetAxis();
                }
            }
        }

        private void OnCameraTurbo(InputActionEventData data)
        {
            FreeCam.IsTurboOn = data.GetButton();
        }

        /// <summary>
        /// Bound as a changed-button action, so it fires on both press and release. A press adds
        /// one step to the active rig's ZoomDelta, for example cockpit 0 to -30 or free camera 0 to
        /// -15; release zeroes all three rigs. Flyby and None ignore it.
        /// </summary>
        private void OnCameraZoomIn(InputActionEventData data)
        {
            bool isDown = data.GetButton();

            if (isDown)
            {
                switch (Mode)
                {
                    case CameraMode.Cockpit:
                        Cockpit.ZoomDelta -= CameraZoomSpeed;
                        break;
                    case CameraMode.External:
                    case CameraMode.Chase:
                        Chase.ZoomDelta -= CameraZoomSpeed;
                        break;
                    case CameraMode.Photo:
                    case CameraMode.Free:
                        FreeCam.ZoomDelta -= CameraZoomSpeed / 2.0f;
                        break;
                    default:
                        return;
                }
            }
            else
            {
                Cockpit.ZoomDelta = 0;
                Chase.ZoomDelta = 0;
                FreeCam.ZoomDelta = 0;
            }
        }

        /// <summary>
        /// Same pattern as zoom in with the opposite sign; here the free camera gets the full 30
        /// per press.
        /// </summary>
        private void OnCameraZoomOut(InputActionEventData data)
        {
            bool isDown = data.GetButton();

            if (isDown)
            {
                switch (Mode)
                {
                    case CameraMode.Cockpit:
                        Cockpit.ZoomDelta += CameraZoomSpeed;
                        break;
                    case CameraMode.External:
                    case CameraMode.Chase:
                        Chase.ZoomDelta += CameraZoomSpeed;
                        break;
                    case CameraMode.Photo:
                    case CameraMode.Free:
                        FreeCam.ZoomDelta += CameraZoomSpeed;
                        break;
                    default:
                        return;
                }
            }
            else
            {
                Cockpit.ZoomDelta = 0;
                Chase.ZoomDelta = 0;
                FreeCam.ZoomDelta = 0;
            }
        }

        /// <summary>
        /// The axis sets a normalized FOV directly rather than a delta; free, photo and flyby modes
        /// ignore it.
        /// </summary>
        private void OnCameraZoomAxis(InputActionEventData data)
        {
            if (!Application.isFocused)
            {
                // To prevent scroll wheel input while tabbed out
                return;
            }

            switch (Mode)
            {
                case CameraMode.Cockpit:
                    Cockpit.SetFOVNormalized(data.GetAxis());
                    break;
                case CameraMode.External:
                case CameraMode.Chase:
                    Chase.SetFOVNormalized(data.GetAxis());
                    break;
            }
        }

        /// <summary>
        /// Recenters both the cockpit and chase rigs whatever the current mode.
        /// </summary>
        private void OnCameraReset(InputActionEventData data)
        {
            Cockpit.RecenterCamera();
            Chase.RecenterCamera();
        }

        /// <summary>
        /// Hold follows the button state, and Toggle flips only on the press, since this handler
        /// also fires on release. Disabled and Always force the value. The result is mirrored into
        /// the cockpit and chase rigs.
        /// </summary>
        private void OnCameraFreeLook(InputActionEventData data)
        {
            switch (GameSettings.Camera.MouseLookMode)
            {
                case MouseLookMode.Disabled:
                    IsMouseLookActive = false;
                    break;
                case MouseLookMode.Hold:
                    IsMouseLookActive = data.GetButton();
                    break;
                case MouseLookMode.Toggle:
                    if (data.GetButtonDown())
                    {
                        IsMouseLookActive = !IsMouseLookActive;
                    }
                    break;
                case MouseLookMode.Always:
                    IsMouseLookActive = true;
                    break;
            }

            Cockpit.IsMouseLookActive = IsMouseLookActive;
            Chase.IsMouseLookActive = IsMouseLookActive;
        }

        /// <summary>
        /// Same pattern as free look with only Hold and Toggle; any other setting leaves the state
        /// as it was, but it is still pushed to both rigs.
        /// </summary>
        private void OnCameraQuickZoom(InputActionEventData data)
        {
            switch (GameSettings.Camera.QuickZoomMode)
            {
                case HoldToggle.Hold:
                    IsQuickZoomActive = data.GetButton();
                    break;
                case HoldToggle.Toggle:
                    if (data.GetButtonDown())
                    {
                        IsQuickZoomActive = !IsQuickZoomActive;
                    }
                    break;
            }

            Cockpit.IsQuickZoomActive = IsQuickZoomActive;
            Chase.IsQuickZoomActive = IsQuickZoomActive;
        }
    }
}
