/*
 * Provides a free-flying camera steered by movement and look input. Update buffers mouse deltas,
 * eases the FOV, adjusts speed and sets whether game input is blocked. MoveCamera runs in
 * FixedUpdate and also from Update while paused; it consumes the buffer, moves with smoothed
 * velocity kept above terrain, and turns toward a zero-roll pitch/yaw target. InitializePosition
 * seeds position and angles when the camera is placed.
 */
using System.Runtime.CompilerServices;
using Falcon.Audio;
using Falcon.Game2.Settings;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Cameras
{
    public class FalconFreeCamera : MonoBehaviour
    {
        public Vector3 Position { get; private set; } = Vector3.zero;
        public Vector3 Velocity { get; private set; } = Vector3.zero;
        /// <summary>
        /// Speed is kept within 1..1000 by Update; turbo doubles the velocity on top of it.
        /// </summary>
        public float Speed { get; private set; } = 100;

        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera                 Camera;

        [Header("Input")]
        public Vector3 Movement = Vector3.zero;

        public Vector2 LookInput = Vector2.zero;

        public float ZoomDelta;
        public float SpeedInput;
        public bool IsTurboOn;

        [Space]
        public float     MouseSensitivity   = 2;
        public float     DefaultFieldOfView = 30;
        private float    fieldOfView        = 40;
        /// <summary>
        /// Mouse deltas from every frame are summed here and cleared by MoveCamera, so motion
        /// between fixed steps is neither lost nor applied twice.
        /// </summary>
        private Vector3  mouseInputBuffer = Vector2.zero;
        /// <summary>
        /// Holds one-shot speed changes from AddSpeedRawInput, applied and cleared in the next
        /// Update.
        /// </summary>
        private float    speedRawBuffer = 0;
        private float    pitch;
        private float    yaw;
        
        private PlayerInput PlayerInput => SingletonMonobehaviour<FlightGame>.Instance.PlayerInput;

        private void OnDisable()
        {
            // The check avoids reading PlayerInput through a missing FlightGame instance.
            if (SingletonMonobehaviour<FlightGame>.Instance != null)
            {
                PlayerInput.IsInputBlockedFromCamera = false;
            }
        }

        private void Update()
        {
            if (SingletonMonobehaviour<FlightGame>.Instance != null && SingletonMonobehaviour<FlightGame>.Instance.IsPauseMenuOpen)
            {
                return;
            }

            if (GamePause.IsPaused)
            {
                MoveCamera(Time.unscaledDeltaTime);
            }

            Listener.Set3DAttributes(transform.position, Velocity, transform.forward, transform.up);

            mouseInputBuffer.x += Input.GetAxis("Mouse X") * MouseSensitivity;
            mouseInputBuffer.y += Input.GetAxis("Mouse Y") * MouseSensitivity;
            mouseInputBuffer.z += Input.mouseScrollDelta.y;

            fieldOfView += ZoomDelta * Time.unscaledDeltaTime;
            // The target FOV stays within 5..120 degrees; the camera eases toward it at rate 10
            // using unscaled time.
            fieldOfView = Mathf.Clamp(fieldOfView, 5, 120);
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, fieldOfView, 10.0f, Time.unscaledDeltaTime);

            // SpeedInput acts as a rate of 50 per second; for example, holding 1 for 2 s adds 100.
            Speed += SpeedInput * 50 * Time.unscaledDeltaTime;
            Speed += speedRawBuffer;
            Speed = Mathf.Clamp(Speed, 1, 1000);
            speedRawBuffer = 0;
            
            // The input block is refreshed from the setting every frame and released in OnDisable.
            PlayerInput.IsInputBlockedFromCamera = GameSettings.Camera.BlockInputFreeCam == BlockInputFreeCam.Enabled;
        }

        private void FixedUpdate()
        {
            MoveCamera(Time.fixedDeltaTime);
        }

        public void AddSpeedRawInput(float input)
        {
            speedRawBuffer += input;
        }

        private void MoveCamera(float deltaTime)
        {
            Vector3 velocity = transform.TransformDirection(Movement * Speed);
            velocity *= IsTurboOn ? 2 : 1;

            Velocity = SmoothDamp.Move(Velocity, velocity, 5f, deltaTime);
            Vector3 position = transform.position + Velocity * deltaTime;
            float terrainHeight = Falcon.Utilities.TerrainTools.GetTerrainHeightAtPosition(position) + 2;
            // The camera is kept at least 2 units above terrain.
            position.y = Mathf.Clamp(position.y, terrainHeight, float.MaxValue);
            transform.position = position;

            //Calculate FOV rotation scale based on current FOV
            float currentFieldOfView = Maths.Remap(5, 90, 0.055f, 1, Camera.fieldOfView);

            //Keep track of pitch and pin relative to horizon so that roll resets gradually
            pitch -= mouseInputBuffer.y * currentFieldOfView;
            // Look rates scale with the remapped FOV: about 0.055 at 5 degrees, 1 at 90 and about
            // 0.53 at 47.5, so zoomed-in views turn more slowly. Stick input is a rate of 180 per
            // second.
            pitch -= LookInput.y * 180 * deltaTime * currentFieldOfView;
            pitch = Mathf.Clamp(pitch, -70, 70);
            yaw += mouseInputBuffer.x * currentFieldOfView;
            yaw += LookInput.x * 180 * deltaTime * currentFieldOfView;
            // Clearing the buffer here means each mouse delta is applied once.
            mouseInputBuffer = Vector3.zero;

            // The target roll is zero, so any roll left from InitializePosition eases out at rate
            // 5.
            transform.rotation = SmoothDamp.Rotate(transform.rotation, Quaternion.Euler(pitch, yaw, 0), 5, deltaTime);
        }

        public void InitializePosition(Vector3 position, Quaternion rotation, bool zeroPitch = true)
        {
            Position = position;
            Velocity = Vector3.zero;

            transform.position = Position;
            transform.rotation = rotation;

            // Otherwise, pitch comes from the vertical part of the forward vector, negated because
            // positive Euler x tilts the view down.
            pitch = zeroPitch ? 0 : Mathf.Rad2Deg * -Mathf.Sin(transform.forward.y);
            yaw = rotation.eulerAngles.y;
        }

        public void ResetFieldOfView()
        {
            fieldOfView = DefaultFieldOfView;
            // The camera FOV snaps here rather than easing.
            Camera.fieldOfView = fieldOfView;
        }
    }
}
