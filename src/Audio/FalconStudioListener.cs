using UnityEngine;
using FMODUnity;
using Falcon.World;
using Cinemachine;

namespace Falcon.Audio
{
    /// <summary>
    /// Feeds FMOD listener attributes from the active Cinemachine virtual camera. Velocity comes
    /// from the camera's nearest Rigidbody if one is found, otherwise from how far the camera moved
    /// since the last step.
    /// </summary>
    [AddComponentMenu("FMOD Studio/Falcon FMOD Studio Listener")]
    public class FalconStudioListener : MonoBehaviour
    {
        public Vector3 Position { get; private set; } = Vector3.zero;
        public Vector3 Velocity { get; private set; } = Vector3.zero;

    public CinemachineBrain mainCameraBrain;

        [Tooltip("This cannot overlap with other listeners.")]
        public int ListenerNumber;

        [Tooltip("Expensive!")]
        public bool ForceRigidbodyUpdates = true;

    private Rigidbody rigidBody;
    private Rigidbody lastCameraRigidbody;

    /// <summary>
    /// Searches the active virtual camera object and then its parents. Returns null when no virtual
    /// camera is active.
    /// </summary>
    private Rigidbody VirtualCameraRigidbody
    {
        get
        {
            if (!HasVirtualCamera)
                return null;

            return mainCameraBrain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponentInParent<Rigidbody>();
        }
    }

    private GameObject VirtualCamera
    {
        get
        {
            if (!HasVirtualCamera)
                return null;

            return mainCameraBrain.ActiveVirtualCamera.VirtualCameraGameObject;
        }
    }

    private bool HasVirtualCamera
    {
        get
        {
            // mainCameraBrain must be assigned, because every camera property reads through it.
            return mainCameraBrain.ActiveVirtualCamera != null;
        }
    }

    void OnEnable()
    {
        RuntimeUtils.EnforceLibraryOrder();

        // Seeds Position so the first derived velocity is measured from the camera, not from the
        // world origin. With a camera 100 m out and a 0.02 s step, an unseeded start would report
        // 5000 m/s.
        if (HasVirtualCamera)
        {
            Position = VirtualCamera.transform.position;
            lastCameraRigidbody = VirtualCameraRigidbody;
        }

        FloatingOrigin.OnOriginShiftFinished += ShiftListenerInstantly;
    }

    void OnDisable()
    {
        FloatingOrigin.OnOriginShiftFinished -= ShiftListenerInstantly;
    }

    //Since the velocity of the camera rigidbody changes even without direct inputs and control
    //has to be updated in FixedUpdate, the FMOD listener update goes here.
    void FixedUpdate()
    {
        // Numbers outside 0 to 7 skip the update entirely, so the FMOD listener is never moved.
        if (ListenerNumber >= 0 && ListenerNumber < 8) //Can only put values 0-8, exclusively.
            SetListenerLocation();
    }

    /// <summary>
    /// Keeps the stored position in the shifted frame. Otherwise the next derived velocity would
    /// spike: a 10000 m shift over 0.02 s reads as 500000 m/s.
    /// </summary>
    void ShiftListenerInstantly(Vector3 offset)
    {
        Position += offset;
    }

    void SetListenerLocation()
    {
        // With no active virtual camera, FMOD keeps the last location it was given.
        if (!HasVirtualCamera)
            return;

        // If the current Rigidbody is destroyed, the Rigidbody needs to get refreshed.
        if (ForceRigidbodyUpdates)
            rigidBody = VirtualCameraRigidbody;

        // The bool cast uses Unity's lifetime check, so a destroyed Rigidbody takes the manual
        // path.
        if ((bool)rigidBody)
        {
            RuntimeManager.SetListenerLocation(ListenerNumber, VirtualCamera, rigidBody);
            Velocity = rigidBody.velocity;
            Position = VirtualCamera.transform.position;
        }
        else // Get the velocity manually
        {
            var pos = VirtualCamera.transform.position;
            // Displacement over the fixed step. Moving 2 m in 0.02 s gives 100 m/s. Position is
            // refreshed on both branches.
            var velocity = ((pos - Position) / Time.fixedDeltaTime);
            RuntimeManager.SetListenerLocationAndVelocity(ListenerNumber, VirtualCamera.transform, velocity);

            Position = pos;
            Velocity = velocity;
        }
    }
    }
}
