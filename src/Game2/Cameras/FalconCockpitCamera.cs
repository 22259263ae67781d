/*
 * Runs a first-person camera attached to an aircraft's cockpit camera anchor and manages the
 * cockpit model instance that goes with it. Update reads zoom and look input every frame into
 * elevation and azimuth, limited by the Motion properties. FixedUpdate, and Update while paused,
 * smooth these into rotations, add a sideways shoulder offset at large yaw, and compose the result
 * on top of a smoothed copy of the anchor rotation. LateUpdate then places the camera at the
 * anchor plus that offset and moves the cockpit model to the aircraft. Every update returns early
 * until SetOwnship provides an aircraft.
 */
using System.Runtime.CompilerServices;
using Falcon.Audio;
using Falcon.Cockpits;
using Falcon.Game2.Settings;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Cameras
{
    public class FalconCockpitCamera : MonoBehaviour
    {
        public Falcon.UniversalAircraft.UniAircraft Ownship { get; private set; }
        /// <summary>
        /// This throws if Ownship is not set, so FixedUpdate and LateUpdate check Ownship before
        /// it.
        /// </summary>
        public Transform OwnshipCameraDummy => Ownship.CockpitCameraLocation;
        public Target PadlockTarget { get; private set; }
        /// <summary>
        /// This is false when neither the aircraft's cockpit prefab nor DefaultCockpit could be
        /// loaded. The camera still works, but without the pitch-down offset or model syncing.
        /// </summary>
        public bool HasValidCockpit =>activeCockpit != null;

        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera                 Camera;
        public Cockpit                DefaultCockpit;

        [Header("Motion")]
        public bool                       UsePadlockMode;

        [Header("Input")]
        public Vector2 LookInput = Vector2.zero;

        public bool IsMouseLookActive;
        public bool IsQuickZoomActive;
        public float ZoomDelta;

        /// <summary>
        /// Supplies the yaw and pitch limits, ShoulderPeek and PitchDownOffset; SetOwnship replaces
        /// it.
        /// </summary>
        public UniCockpitProperties Motion;

        //Cached  rotations for this frame
        private Quaternion cockpitRotation = Quaternion.identity;
        /// <summary>
        /// cockpitRotation trails the anchor's world rotation. The other two are offsets about the
        /// anchor's current axes.
        /// </summary>
        private Quaternion azimuthRotation = Quaternion.identity;
        private Quaternion elevationRotation = Quaternion.identity;
        /// <summary>
        /// This is an anchor-local offset applied in LateUpdate. Only x changes, leaning sideways
        /// when looking far left or right.
        /// </summary>
        private Vector3 shoulderOffset = Vector3.zero;

        private float normalFOV = 50;
        public static float MinFOV = 25;
        public static float MaxFOV = 120;

        private Cockpit activeCockpit;

        /// <summary>
        /// Angles are in degrees. Negative elevation is the pitch-up side, since the clamp range is
        /// -MaxPitchUp..MaxPitchDown.
        /// </summary>
        private float elevation;
        private float azimuth;

        private void OnEnable()
        {
            if (Ownship != null)
            {
                // Snapping to the anchor means re-enabling doesn't sweep in from a stale
                // orientation.
                ResetRotation();
            }

            if (activeCockpit != null)
            {
                // Cockpit displays are shown only while this camera is enabled.
                activeCockpit.ShowDisplays(true);
            }
        }

        private void OnDisable()
        {
            if (activeCockpit != null)
            {
                activeCockpit.ShowDisplays(false);
            }
        }

        private void ResetRotation()
        {
            azimuth = 0;
            azimuthRotation = Quaternion.identity;
            elevation = 0;
            elevationRotation = Quaternion.identity;
            // cockpitRotation snaps here, whereas RotateCameraAuto smooths it.
            cockpitRotation = OwnshipCameraDummy.rotation;
        }

        private void Update()
        {
            if (Ownship == null)
            {
                return;
            }

            if (SingletonMonobehaviour<FlightGame>.Instance != null && SingletonMonobehaviour<FlightGame>.Instance.IsPauseMenuOpen)
            {
                return;
            }

            if (!IsQuickZoomActive)
            {
                float newFOV = normalFOV + ZoomDelta * Time.unscaledDeltaTime;
                SetFOV(newFOV, false);
            }

            ApplyCameraFOV(IsQuickZoomActive ? GameSettings.Camera.QuickZoomFOV : normalFOV);

            // Input is read every frame while rotation steps in FixedUpdate, so mouse deltas from
            // every frame go into the angles.
            ProcessCameraInput(Time.unscaledDeltaTime);

            // While paused, the whole motion chain runs here with unscaled time.
            if (GamePause.IsPaused)
            {
                TranslateCamera(Time.unscaledDeltaTime);
                RotateCameraAuto(Time.unscaledDeltaTime);
                ApplyCameraMovement();
            }

            // The aircraft rigidbody velocity is reported as the listener velocity.
            Listener.Set3DAttributes(Camera.transform.position, Ownship.Rigidbody.velocity, Camera.transform.forward, Camera.transform.up);
        }

        private void FixedUpdate()
        {
            if (Ownship == null || OwnshipCameraDummy == null)
            {
                return;
            }

            TranslateCamera(Time.fixedDeltaTime);
            RotateCameraAuto(Time.fixedDeltaTime);
            ApplyCameraMovement();
        }

        private void LateUpdate()
        {
            if (Ownship == null || OwnshipCameraDummy == null)
            {
                return;
            }

            // The camera position is taken directly from the anchor rather than smoothed, so the
            // eye stays fixed to the aircraft. The shoulder offset is in anchor-local space.
            transform.position = OwnshipCameraDummy.TransformPoint(shoulderOffset);

            if (HasValidCockpit)
            {
                // The cockpit model follows the aircraft position here; its rotation is set in
                // ApplyCameraMovement.
                activeCockpit.transform.position = Ownship.transform.position;
            }
        }

        private void TranslateCamera(float deltaTime)
        {
            // Peeking starts at half the yaw limit. For example, with MaxYaw 120 and azimuth 90,
            // the normalised value is 0.75 and the fraction 0.5, so x eases toward half of
            // ShoulderPeek on the side of the look.
            float azimuthNormalized = azimuth / Motion.MaxYaw;
            float offsetFraction = Mathf.InverseLerp(0.5f, 1, Mathf.Abs(azimuthNormalized));
            shoulderOffset.x = SmoothDamp.Move(shoulderOffset.x, Motion.ShoulderPeek * offsetFraction * Mathf.Sign(azimuthNormalized), 7, deltaTime);
        }

        private void RotateCameraAuto(float deltaTime)
        {
            if (UsePadlockMode)
            {
                if (PadlockTarget != null)
                {
                    // Padlock mode overwrites the input-derived angles every step while a target
                    // is set.
                    PadlockToTarget(deltaTime);
                }
                else
                {
                    elevation = 0;
                    azimuth = 0;
                }
            }

            RotateCamera(deltaTime);

            // The base rotation trails the anchor at a fixed rate of 30.
            cockpitRotation = SmoothDamp.Rotate(cockpitRotation, OwnshipCameraDummy.rotation, 30, deltaTime);
        }

        private void ProcessCameraInput(float deltaTime)
        {
            if (GameSettings.Camera.AutoCenterCockpit && !IsMouseLookActive)
            {
                // With auto-centre, stick position sets the angles directly, so they return to
                // zero when released. Up and down use separate limits: for example, LookInput.y
                // 0.5 with MaxPitchUp 60 gives -30, and -0.5 with MaxPitchDown 40 gives 20.
                elevation = LookInput.y > 0
                    ? Mathf.Lerp(0, -Motion.MaxPitchUp, LookInput.y)
                    : Mathf.Lerp(0, Motion.MaxPitchDown, Mathf.Abs(LookInput.y));

                azimuth = Maths.Remap(-1,1, -Motion.MaxYaw, Motion.MaxYaw, LookInput.x);
            }
            else
            {
                int   yAxisInvert        = GameSettings.Camera.InvertCockpitMouseY ? -1 : 1;

                float activeMouseLook      = IsMouseLookActive ? 1 : 0;
                float mouseLookSensitivity = GameSettings.Camera.MouseLookSensitivity;

                float mouseX = Input.GetAxis("Mouse X") * activeMouseLook * mouseLookSensitivity;
                float mouseY = Input.GetAxis("Mouse Y") * yAxisInvert * activeMouseLook * mouseLookSensitivity;

                // The stick acts as a rate scaled by LookSpeed and time. Mouse values are added
                // without deltaTime because Input.GetAxis already returns per-frame mouse
                // movement.
                elevation -= LookInput.y * GameSettings.Camera.LookSpeed * deltaTime;
                elevation -= mouseY;
                elevation = Mathf.Clamp(elevation, -Motion.MaxPitchUp, Motion.MaxPitchDown);

                azimuth += LookInput.x * GameSettings.Camera.LookSpeed * deltaTime;
                azimuth += mouseX;
                azimuth = Mathf.Clamp(azimuth, -Motion.MaxYaw, Motion.MaxYaw);
            }
        }

        private void RotateCamera(float deltaTime)
        {
            if (GameSettings.Camera.EnableSmoothing)
            {
                // The axes are read from the anchor's current world right and up on each step.
                elevationRotation = SmoothDamp.Rotate(
                    elevationRotation,
                    Quaternion.AngleAxis(elevation, OwnshipCameraDummy.right),
                    GameSettings.Camera.SmoothingSpeed,
                    deltaTime);
                azimuthRotation = SmoothDamp.Rotate(
                    azimuthRotation,
                    Quaternion.AngleAxis(azimuth, OwnshipCameraDummy.up),
                    GameSettings.Camera.SmoothingSpeed,
                    deltaTime);
            }
            else
            {
                elevationRotation = Quaternion.AngleAxis(elevation, OwnshipCameraDummy.right);
                azimuthRotation   = Quaternion.AngleAxis(azimuth, OwnshipCameraDummy.up);
            }
        }

        private void PadlockToTarget(float deltaTime)
        {
            // The direction to the target is converted into anchor-local space. The Euler angles
            // of the resulting LookRotation are then pitch (x) and yaw (y) relative to the
            // aircraft.
            Quaternion targetRotation = Quaternion.LookRotation(
                OwnshipCameraDummy.InverseTransformDirection(PadlockTarget.Position - OwnshipCameraDummy.position),
                Vector3.up);
            Vector3 targetEuler = targetRotation.eulerAngles;

            elevation = targetEuler.x;
            // eulerAngles returns 0..360, so values over 180 are wrapped to negative, e.g. 350
            // becomes -10, before clamping.
            if (elevation > 180)
            {
                elevation -= 360;
            }

            elevation = Mathf.Clamp(elevation, -Motion.MaxPitchUp, Motion.MaxPitchDown);
            // Padlock uses a fixed rate of 5. RotateCamera runs afterwards in the same step with
            // these clamped angles; with smoothing off, its direct assignment replaces this
            // result.
            elevationRotation = SmoothDamp.Rotate(elevationRotation, Quaternion.AngleAxis(elevation, OwnshipCameraDummy.right), 5, deltaTime);

            azimuth = targetEuler.y;
            if (azimuth > 180)
            {
                azimuth -= 360;
            }

            azimuth = Mathf.Clamp(azimuth, -Motion.MaxYaw, Motion.MaxYaw);
            azimuthRotation = SmoothDamp.Rotate(azimuthRotation, Quaternion.AngleAxis(azimuth, OwnshipCameraDummy.up), 5, deltaTime);
        }

        private void ApplyCameraMovement()
        {
            // PitchDownOffset tilts about the cockpit model's right axis. It is skipped in padlock
            // mode or when there is no cockpit.
            Quaternion rotationOffset =
                UsePadlockMode || !HasValidCockpit ? Quaternion.identity : Quaternion.AngleAxis(Motion.PitchDownOffset, activeCockpit.transform.right);
            // Quaternion products apply right to left: the smoothed anchor rotation first, then
            // the pitch offset, elevation and finally azimuth, all about world-space axes.
            transform.rotation = azimuthRotation * elevationRotation * rotationOffset * cockpitRotation;
            if (HasValidCockpit)
            {
                // The model rotation is copied unsmoothed, so it stays rigidly on the aircraft
                // while the camera rotation lags.
                activeCockpit.transform.rotation = Ownship.transform.rotation;
            }
        }

        public void SetFOV(float verticalFOV, bool applyImmediately)
        {
            normalFOV = Mathf.Clamp(verticalFOV, MinFOV, MaxFOV);
            if (applyImmediately)
            {
                Camera.fieldOfView = normalFOV;
            }
        }

        private void ApplyCameraFOV(float verticalFOV)
        {
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, verticalFOV, 10, Time.unscaledDeltaTime);
        }

        public void SetFOVNormalized(float normalizedFOV)
        {
            normalFOV = Maths.Remap(-1, 1, MinFOV, MaxFOV, normalizedFOV);
        }

        public void SetOwnship(UniAircraft aircraft, UniCockpitProperties cockpitData)
        {
            // Any previous cockpit is destroyed first, so only one model instance exists at a
            // time.
            if (HasValidCockpit)
            {
                activeCockpit.DestroyCockpit();
                activeCockpit = null;
            }

            Ownship = aircraft;
            Motion = cockpitData;

            // The path comes from the aircraft data. A missing resource falls back to
            // DefaultCockpit; if that is also unset, no cockpit is created.
            Cockpit prefab = Resources.Load<Cockpit>(aircraft.Data.Cockpit.PrefabPath);
            if (prefab == null)
            {
                prefab = DefaultCockpit;
            }

            if (prefab != null)
            {
                activeCockpit = Instantiate(prefab);
                activeCockpit.SetOwnShip(Ownship);
            }

            // The angles reset but cockpitRotation does not, so it eases toward the new anchor
            // through RotateCameraAuto.
            azimuth = 0;
            azimuthRotation = Quaternion.identity;
            elevation = 0;
            elevationRotation = Quaternion.identity;
        }

        public void SetPadlockTarget(Target target)
        {
            // The target is only stored here; it is used each step while UsePadlockMode is on.
            PadlockTarget = target;
        }

        public void RecenterCamera()
        {
            // With auto-centre active and no mouse look, ProcessCameraInput sets the angles from
            // input on the next frame, so this has no lasting effect there.
            elevation = 0;
            azimuth = 0;
        }
    }
}
