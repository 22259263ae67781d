/*
 * Drives a third-person camera that trails a Viewable target. FixedUpdate, and Update while
 * GamePause reports a pause, first turn stick and mouse input into elevation and azimuth angles.
 * MoveCamera then smooths three rotations and the position toward the target. In relative mode the
 * base heading follows a blend of the target's forward and velocity vectors; otherwise it points
 * at world forward and azimuth wraps freely. Update also eases the vertical FOV toward normalFOV
 * or the quick-zoom value, and passes the camera pose to the audio listener.
 */
using System.Runtime.CompilerServices;
using Falcon.Audio;
using Falcon.Game2.Settings;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Cameras
{
    public class FalconChaseCam : MonoBehaviour
    {
        public Viewable ChaseTarget { get; private set; }
        /// <summary>
        /// When true, the base heading follows the target and chaseAzimuth is an offset from it.
        /// When false, the base heading is world forward and externalAzimuth is used instead, so
        /// each mode keeps its own azimuth.
        /// </summary>
        public bool IsRelative { get; private set; } = true;

        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera Camera;

        [Header("Motion")]

        public float LookSpeed = 90;
        public float ChaseSpeed = 20;

        public bool IsMouseLookActive;
        public bool IsQuickZoomActive;
        [Header("Input")]
        public Vector2 LookInput = Vector2.zero;
        public float ZoomDelta = 0;

        //Cached rotations for this frame
        private Quaternion lookRotation = Quaternion.identity;
        /// <summary>
        /// These are smoothed state kept between steps. MoveCamera eases each one toward a fresh
        /// target and multiplies them together, so resetting one snaps only that part of the view.
        /// </summary>
        private Quaternion azimuthRotation = Quaternion.identity;
        private Quaternion elevationRotation = Quaternion.identity;

        /// <summary>
        /// This is the zoom level the camera eases back to when quick zoom is off. SetFOV stores it
        /// clamped to MinFOV..MaxFOV.
        /// </summary>
        private float normalFOV = 50;

        public static float MinFOV = 25;
        public static float MaxFOV = 120;

        /// <summary>
        /// Elevation is clamped to ±75 degrees. chaseAzimuth is never wrapped, while
        /// externalAzimuth is wrapped by Maths.ClampAngle.
        /// </summary>
        private float elevation;
        private float chaseAzimuth;
        private float externalAzimuth;

        private void OnEnable()
        {
            // Re-applying the current target snaps position and heading to it, instead of
            // smoothing from wherever the camera was left while disabled.
            if (ChaseTarget != null)
            {
                SetChaseTarget(ChaseTarget);
            }
        }

        private void Update()
        {
            if (ChaseTarget == null)
            {
                return;
            }

            // While the pause menu is open, no zoom or look input is taken and the listener is not
            // updated.
            if (SingletonMonobehaviour<FlightGame>.Instance != null && SingletonMonobehaviour<FlightGame>.Instance.IsPauseMenuOpen)
            {
                return;
            }

            if (!IsQuickZoomActive)
            {
                // ZoomDelta is a rate per second, taken with unscaled time so zoom works at any
                // time scale. For example, 20 × 0.05 s adds 1 degree.
                float newFOV = normalFOV + ZoomDelta * Time.unscaledDeltaTime;
                SetFOV(newFOV, false);
            }

            // Quick zoom changes only what is shown. normalFOV is left alone, so releasing quick
            // zoom eases back to it.
            ApplyCameraFOV(IsQuickZoomActive ? GameSettings.Camera.QuickZoomFOV : normalFOV);

            // While paused, Update applies look input and rotation with unscaled time. MoveCamera
            // skips the position move in that state, so the view can orbit a frozen target.
            if (GamePause.IsPaused)
            {
                ApplyRotateInput(Time.unscaledDeltaTime);
                MoveCamera(Time.unscaledDeltaTime);
            }

            // The target's velocity, not the camera's, is reported as the listener velocity.
            Listener.Set3DAttributes(Camera.transform.position, ChaseTarget.Velocity, Camera.transform.forward, Camera.transform.up);
        }

        private void FixedUpdate()
        {
            if (ChaseTarget == null)
            {
                return;
            }

            ApplyRotateInput(Time.fixedDeltaTime);
            MoveCamera(Time.fixedDeltaTime);
        }

        private Vector3 GetUpVector()
        {
            if (!IsRelative)
            {
                return Vector3.up;
            }

            return GameSettings.Camera.ChaseRoll switch
            {
                ChaseRoll.Horizon  => Vector3.up,
                ChaseRoll.Aircraft => ChaseTarget.Up,
                _                  => Vector3.up
            };
        }

        private void ApplyRotateInput(float deltaTime)
        {
            float yAxisInvert = GameSettings.Camera.InvertExternalMouseY ? -1 : 1;

            // The mouse axes are multiplied by zero unless mouse look is held, so mouse motion is
            // otherwise ignored.
            float activeMouseLook    = IsMouseLookActive ? 1 : 0;
            float mouseLookSensitivity = GameSettings.Camera.MouseLookSensitivity;

            float mouseX = Input.GetAxis("Mouse X") * activeMouseLook * mouseLookSensitivity;
            float mouseY = Input.GetAxis("Mouse Y") * activeMouseLook * yAxisInvert * mouseLookSensitivity;

            if (IsRelative)
            {
                // With auto-centre on and no mouse look, elevation is set directly from stick
                // position rather than integrated, so releasing the stick returns it to zero. The
                // input range is given as 1 to -1, the reverse of the azimuth call, which matches
                // the subtraction in the integrating branch.
                if (GameSettings.Camera.AutoCenterChase && !IsMouseLookActive)
                {
                    elevation = Maths.Remap(1, -1, -75, 75, LookInput.y + mouseY);
                }
                else
                {
                    // This is the integrating branch. For example, full input 1 at LookSpeed 90
                    // over 0.02 s lowers elevation by 1.8 degrees.
                    elevation -= (LookInput.y + mouseY) * LookSpeed * deltaTime;
                }

                elevation = Mathf.Clamp(elevation, -75, 75);

                if (GameSettings.Camera.AutoCenterChase && !IsMouseLookActive)
                {
                    // Stick x spans ±160 degrees, so the camera can swing nearly behind the
                    // target.
                    chaseAzimuth = Maths.Remap(-1, 1, -160, 160, LookInput.x + mouseX);
                }
                else
                {
                    chaseAzimuth += (LookInput.x + mouseX) * LookSpeed * deltaTime;
                }
            }
            else
            {
                elevation -= (LookInput.y + mouseY) * LookSpeed * deltaTime;
                elevation = Mathf.Clamp(elevation, -75, 75);
                externalAzimuth += (LookInput.x + mouseX) * LookSpeed * deltaTime;
                externalAzimuth = Maths.ClampAngle(externalAzimuth);
            }
        }

        private void MoveCamera(float deltaTime)
        {
            Vector3    upVector       = GetUpVector();
            // This is the blend weight for the heading: 0 at or below speed 25 and 1 at 75 or
            // above. At 50 it is 0.5, making velocityBias half Forward plus half Velocity.
            // Velocity is not normalised, so it dominates at speed, and LookRotation only uses the
            // direction.
            float      cameraBiasDirection = Mathf.InverseLerp(25f, 75f, ChaseTarget.Velocity.magnitude);
            Vector3    velocityBias        = Vector3.Lerp(ChaseTarget.Forward, ChaseTarget.Velocity, cameraBiasDirection);
            Quaternion lookRotTarget       = Quaternion.LookRotation(IsRelative ? velocityBias : Vector3.forward, upVector);

            // The base heading uses a fixed rate of 2.5, independent of the smoothing setting.
            lookRotation = SmoothDamp.Rotate(lookRotation, lookRotTarget, 2.5f, deltaTime);

            if (GameSettings.Camera.EnableSmoothing)
            {
                // Elevation pivots about the axis perpendicular to both the base heading and the
                // up vector, so it tilts the view in either roll mode.
                Quaternion elevationTarget =
                    Quaternion.AngleAxis(-elevation, Vector3.Cross(IsRelative ? velocityBias : Vector3.forward, upVector));

                elevationRotation = SmoothDamp.Rotate(
                    elevationRotation,
                    elevationTarget,
                    GameSettings.Camera.SmoothingSpeed,
                    deltaTime);

                float      azimuth = IsRelative ? chaseAzimuth : externalAzimuth;
                Quaternion azimuthTarget =
                    Quaternion.AngleAxis(azimuth, upVector);
                // Azimuth smoothing uses a fixed rate of 10 rather than SmoothingSpeed.
                azimuthRotation = SmoothDamp.Rotate(
                    azimuthRotation,
                    azimuthTarget,
                    10,
                    deltaTime);
            }
            else
            {
                elevationRotation = Quaternion.AngleAxis(-elevation,
                    Vector3.Cross(IsRelative ? velocityBias : Vector3.forward, upVector));

                float azimuth = IsRelative ? chaseAzimuth : externalAzimuth;
                azimuthRotation = Quaternion.AngleAxis(azimuth, upVector);
            }

            // This is the local chase cam rotation
            transform.rotation = azimuthRotation * elevationRotation * lookRotation;

            // The position aims two fixed steps ahead along the target's velocity, e.g. 200
            // units/s × 0.02 s × 2 = 8 units. It is left untouched while paused.
            if (!GamePause.IsPaused)
            {
                transform.position = SmoothDamp.Move(transform.position,
                    ChaseTarget.Position + ChaseTarget.Velocity * Time.fixedDeltaTime * 2,
                    ChaseSpeed,
                    deltaTime);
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
            // The FOV is eased at rate 10 with unscaled time, so it still moves while paused.
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, verticalFOV, 10, Time.unscaledDeltaTime);
        }

        public void SetFOVNormalized(float normalizedFOV)
        {
            // This maps -1..1 onto MinFOV..MaxFOV without clamping and without touching the
            // camera; Update eases toward the result.
            normalFOV = Maths.Remap(-1, 1, MinFOV, MaxFOV, normalizedFOV);
        }

        public void SetChaseTarget(Viewable viewable)
        {
            ChaseTarget = viewable;
            // Position always snaps to the target. In relative mode, azimuth resets and heading
            // and rotation snap to the target's forward, while elevation and elevationRotation
            // keep their values.
            transform.position = viewable.Position;

            if (IsRelative)
            {
                Vector3 upVector = GetUpVector();
                chaseAzimuth = 0;
                azimuthRotation = Quaternion.AngleAxis(chaseAzimuth, upVector);
                Vector3 velocityBias = IsRelative ? ChaseTarget.Forward : Vector3.forward;
                lookRotation = Quaternion.LookRotation(velocityBias, upVector);
                transform.rotation = Quaternion.LookRotation(viewable.Forward, upVector);
            }
        }

        public void SetIsRelative(bool isRelative)
        {
            IsRelative = isRelative;
            if (isRelative)
            {
                // Entering relative mode starts from a centred view.
                RecenterCamera();
            }
        }

        public void RecenterCamera()
        {
            // Only the angles reset; the smoothed rotations ease back over the following steps.
            chaseAzimuth = 0;
            elevation = 0;
        }
    }
}
