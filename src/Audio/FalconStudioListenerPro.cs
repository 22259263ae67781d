/*
 * Stores the listener position, velocity and orientation handed to Set3DAttributes and forwards
 * them to FMOD's RuntimeManager under ListenerNumber. Enabling the component makes it the static
 * Instance and subscribes it to floating-origin shift notifications. On a shift, the offset is
 * added to the stored position and the same attributes are sent again, so the listener stays in
 * place relative to the moved world.
 */
using Falcon.World;
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    /// <summary>
    /// Passes the supplied listener attributes to FMOD and keeps them in step with floating origin shifts.
    /// </summary>
    [AddComponentMenu("FMOD Studio/Falcon FMOD Studio Listener Pro")]
    public class FalconStudioListenerPro : MonoBehaviour
    {
        public static bool IsActive => Instance != null;
        public static FalconStudioListenerPro Instance { get; private set; }

        /// <summary>
        /// This is the transform's own position, which can differ from ListenPosition, the value
        /// actually sent to FMOD; FlybyAudio reads this one.
        /// </summary>
        public Vector3 Position => transform.position;
        public bool UseFixed = true;
        [Tooltip("This cannot overlap with other listeners.")]
        public int ListenerNumber;

        public Vector3 ListenPosition { get; private set; } = Vector3.zero;
        public Vector3 ListenVelocity { get; private set; } = Vector3.zero;
        public Vector3 ListenForward { get; private set; } = Vector3.forward;
        Vector3 listenUp = Vector3.up;

        void OnEnable()
        {
            RuntimeUtils.EnforceLibraryOrder();

            Instance = this;
            FloatingOrigin.OnOriginShiftFinished += ShiftOrigin;
        }

        void OnDisable()
        {
            FloatingOrigin.OnOriginShiftFinished -= ShiftOrigin;
        }

        public void ShiftOrigin(Vector3 offset)
        {
            ListenPosition += offset;
            RuntimeManager.SetListenerLocationAndVelocity(ListenerNumber, ListenPosition, ListenVelocity, ListenForward, listenUp);
        }

        public void Set3DAttributes(Vector3 position, Vector3 velocity, Vector3 forward, Vector3 up)
        {
            // The sent position is moved ahead by one fixed step of velocity: at 200 m/s with a
            // 0.02 s step, the listener is placed 4 m ahead of the given position.
            ListenPosition = position + velocity * Time.fixedDeltaTime;
            ListenVelocity = velocity;
            ListenForward = forward;
            listenUp = up;

            RuntimeManager.SetListenerLocationAndVelocity(ListenerNumber, ListenPosition, ListenVelocity, ListenForward, listenUp);
        }
    }
}
