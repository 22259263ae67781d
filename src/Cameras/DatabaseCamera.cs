/*
 * Orbit camera rig for viewing a tracked object. This transform follows Track and turns by
 * elevation and azimuth, and the child Camera sits at the zoom distance along its local back axis.
 * Each frame, right-mouse drag, the scroll wheel and two Rewired axes move the target angles and
 * zoom. Shown values ease toward those targets, and the FMOD listener is placed at the camera.
 * FixedUpdate eases the rig toward Track, but jumps and resets the bearing when Track is farther
 * away than SnapDistance.
 */
using Falcon.World;
using Rewired;
using UnityEngine;
using Falcon.Utilities;
using Falcon.Audio;

namespace Falcon.Cameras
{
    public class DatabaseCamera : MonoBehaviour
    {
        [Header("Tracking")]
        public Transform Track;
        [Header("Camera")]
        public Transform Camera;
        [Header("Speeds")]
        public float RotateSpeed = 30;
        public float ZoomSpeed = 5;

        public FalconStudioListenerPro Listener;
        public float SnapDistance = 50;
        [Header("Rotations")]
        public float TargetAzimuth = 120; //Also known as compass bearing, φ.
        public float TargetElevation = 30; //Also known as altitude, θ.
        public float TargetZoom = 20;

        /// <summary>
        /// Smoothed values that are actually applied to the transforms. Update eases them toward
        /// the Target fields.
        /// </summary>
        private float finalAzimuth = 120; //Also known as compass bearing, φ.
        private float finalElevation = 30; //Also known as altitude, θ.
        private float finalZoom = 20;
        private float zoomMin = 15;
        private float zoomMax = 45;
        private float pitchInput = 0;
        private float yawInput = 0;
        /// <summary>
        /// Mouse deltas gathered in one frame, applied once and then cleared.
        /// </summary>
        private float azimuthBuffer = 0;
        private float elevationBuffer = 0;
        private float zoomBuffer = 0;
        private RewiredInputActionList inputActionList = new RewiredInputActionList();

        void Awake()
        {
            // These feed pitchInput and yawInput through the callbacks below. They are
            // unregistered in OnDestroy.
            inputActionList.RegisterAxis(OnRotateViewPitch, 81);
            inputActionList.RegisterAxis(OnRotateViewYaw, 82);
        }

        void Start()
        {
            Environment.Instance.SetTimeOfDayHours(9);
        }

        void Update()
        {
            //Rotate while holding the right mouse button.
            if (ReInput.controllers.Mouse.GetButton(1))
            {
                azimuthBuffer += ReInput.controllers.Mouse.GetAxis(0) * 0.35f;
                elevationBuffer -= ReInput.controllers.Mouse.GetAxis(1) * 0.2f;
            }

            // Scroll input scales with the current zoom, so a wheel step moves further when zoomed
            // out. ZoomSpeed is applied here and again below, so its effect is squared. For
            // example, axis 1 at zoom 20 and speed 5 gives a buffer of -100, and at 60 fps
            // TargetZoom drops by about 8.3.
            zoomBuffer -= ReInput.controllers.Mouse.GetAxis(2) * finalZoom * ZoomSpeed;

            TargetElevation += pitchInput * RotateSpeed * Time.deltaTime;
            TargetElevation += elevationBuffer;
            // Elevation is held between 15 and 60 degrees. Azimuth is not bounded.
            TargetElevation = Mathf.Clamp(TargetElevation, 15, 60);
            elevationBuffer = 0;

            TargetAzimuth += yawInput * RotateSpeed * Time.deltaTime;
            TargetAzimuth += azimuthBuffer;
            azimuthBuffer = 0;

            TargetZoom += zoomBuffer * ZoomSpeed * Time.deltaTime;
            TargetZoom = Mathf.Clamp(TargetZoom, zoomMin, zoomMax);
            zoomBuffer = 0;

            finalElevation = SmoothDamp.Move(finalElevation, TargetElevation, 5, Time.deltaTime);
            finalAzimuth = SmoothDamp.Move(finalAzimuth, TargetAzimuth, 5, Time.deltaTime);
            finalZoom = SmoothDamp.Move(finalZoom, TargetZoom, 5, Time.deltaTime);
            // Negative forward places the camera behind the pivot at the zoom distance.
            Camera.localPosition = -Vector3.forward * finalZoom;

            // Z is 0, so the rig never rolls. The listener below is given zero velocity.
            transform.localEulerAngles = new Vector3(finalElevation, finalAzimuth);
            Listener.Set3DAttributes(Camera.position, Vector3.zero, Camera.forward, Camera.up);
        }

        public void SetTrackWithAngle(Transform track, float angle = 135)
        {
            Track = track;
            // The bearing is measured from the track's heading. The default of 135 matches the
            // value FixedUpdate uses when it jumps.
            TargetAzimuth = track.eulerAngles.y + angle;
        }

        public void InstantlyMoveToTarget()
        {
            if (Track != null)
                gameObject.transform.position = Track.position;
        }

        /// <summary>
        /// Clamps both the target and the current zoom and moves the camera immediately, so a new
        /// range takes effect without easing.
        /// </summary>
        public void SetCameraZoomLimits(float min, float max)
        {
            zoomMin = min;
            zoomMax = max;
            TargetZoom = Mathf.Clamp(TargetZoom, zoomMin, zoomMax);
            finalZoom = Mathf.Clamp(finalZoom, zoomMin, zoomMax);
            Camera.localPosition = -Vector3.forward * finalZoom;
        }

        private void FixedUpdate()
        {
            if (Track == null)
                return;

            // Within SnapDistance the rig eases toward the track. Beyond it, the rig jumps to the
            // track and the bearing is set to heading plus 135 with no easing, for example after
            // switching to a distant track.
            if (Vector3.Distance(Track.position, transform.position) < SnapDistance)
            {
                transform.position = SmoothDamp.Move(transform.position, Track.position, 5, Time.fixedDeltaTime);
            }
            else
            {
                transform.position = Track.position;
                TargetAzimuth = Track.eulerAngles.y + 135;
                finalAzimuth = TargetAzimuth;
            }
        }

        void OnDestroy()
        {
            inputActionList.UnregisterAllActions();
        }

        /// <summary>
        /// Rewired callbacks only store the latest axis value. Update scales it by RotateSpeed and
        /// the frame time.
        /// </summary>
        private void OnRotateViewPitch(InputActionEventData data)
        {
            pitchInput = data.GetAxis();
        }

        private void OnRotateViewYaw(InputActionEventData data)
        {
            yawInput = data.GetAxis();
        }
    }
}
