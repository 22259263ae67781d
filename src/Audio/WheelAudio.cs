/*
 * Produces the sounds of one landing-gear wheel. Extend and retract one-shots follow the
 * FreeWheel's events, a touchdown one-shot plays on landing, and a rolling loop has GearState and
 * GearSpeed parameters that follow the surface and the wheel speed. Awake creates the events and
 * parameter IDs. Start records the grounded state and subscribes to the wheel's events. Update
 * compares the grounded state with the previous frame to detect touchdown. OnDestroy unsubscribes
 * and releases all three events.
 */
using Falcon.World;
using Falcon.Vehicles;
using UnityEngine;
using FMOD.Studio;
using Falcon.Constants;

namespace Falcon.Audio
{
    [RequireComponent(typeof(FreeWheel))]
    public class WheelAudio : MonoBehaviour
    {
        [SerializeField, FMODUnity.EventRef] string extendEvent = "";
        [SerializeField, FMODUnity.EventRef] string retractEvent = "";
        [SerializeField, FMODUnity.EventRef] string touchdownEvent = "";
        [SerializeField, Space, FMODUnity.EventRef] string gearRollingEvent = "";
        [SerializeField] MaterialLibrary materialLibrary;

        /// <summary>
        /// The numeric values are what FMOD receives as GearState: Road 0, Offroad 1, Skidding 2.
        /// </summary>
        enum GearState { Road = 0, Offroad = 1, Skidding = 2 };

        [Tooltip("Speed (knots) at which the wheel audio sounds its slowest.")]
        public float MinSpeedKnots;
        [Tooltip("Speed (knots) at which the wheel audio sounds its fastest.")]
        public float MaxSpeedKnots = 120;

        FMODSoundEvent extendSound;
        FMODSoundEvent retractSound;
        FMODSoundEvent rollingSound;

        FreeWheel wheel;
        bool wasGroundedLastFrame;
        PhysicMaterial lastGroundedMaterial;
        PARAMETER_ID gearStateID;
        PARAMETER_ID gearSpeedID;
    
        void Awake()
        {
            wheel = GetComponent<FreeWheel>();
            rollingSound = new FMODSoundEvent(gearRollingEvent, false, transform, null);

            InitializeExtend(extendEvent);
            InitializeRetract(retractEvent);

            gearStateID = rollingSound.GetParameterID("GearState");
            gearSpeedID = rollingSound.GetParameterID("GearSpeed");
        }

        void Start()
        {
            wasGroundedLastFrame = wheel.IsGrounded;

            if (wheel.IsGrounded)
                lastGroundedMaterial = wheel.GroundedMaterial;

            wheel.OnExtending += PlayExtendSound;
            wheel.OnRetracting += PlayRetractSound;
        }

        void Update()
        {
            var isGrounded = wheel.IsGrounded;
            var groundedMaterial = wheel.GroundedMaterial;

            // The rolling loop is stopped on every airborne frame, and it restarts below once the
            // wheel is grounded again.
            if (!isGrounded)
                rollingSound.Stop();

            // Play touchdown event if wheel has switched from air to grounded state
            if (isGrounded && isGrounded != wasGroundedLastFrame &&
                materialLibrary.IsHard(groundedMaterial) &&
                Mathf.Abs(wheel.RPM) < 15)
            {
                // The squared speed is compared with 625, which is 25 squared, so no square root
                // is needed.
                var wheelSpeed = wheel.WheelVelocity.sqrMagnitude;
                // Only play touchdown sound if wheel is traveling over 25 m/s
                if (wheelSpeed > 625)
                    FMODSoundEvent.PlayOneShotAttached(touchdownEvent, gameObject);
            }

            if (isGrounded)
            {
                // Surface priority: a skid sounds only on the road material; any hard surface
                // counts as Road before water is checked; water maps to Offroad; everything else
                // falls back to Road.
                if (wheel.IsWheelSlipping && groundedMaterial == materialLibrary.road) // Play skid sound
                    SetGearStateParameter(GearState.Skidding);
                else if (materialLibrary.IsHard(groundedMaterial)) // Play road rolling sound
                    SetGearStateParameter(GearState.Road);
                else if (materialLibrary.IsWater(groundedMaterial)) // Play offroad rolling sound
                    SetGearStateParameter(GearState.Offroad);
                else  // Play road rolling sound for any other surface
                    SetGearStateParameter(GearState.Road);

                // The loop is restarted only when it is stopped, so it plays again once per
                // touchdown instead of being retriggered on every frame.
                if (rollingSound.IsStopped)
                    rollingSound.Play();

                wasGroundedLastFrame = true;

                // Update rolling sound RPM/knots at all times
                var wheelSpeed = wheel.WheelVelocity.magnitude * Units.MetersPerSecondToKnots;
                // Example with a range of 0–120 knots: a wheel at 60 knots gives GearSpeed 0.5,
                // and any speed above 120 gives 1.
                var value = Mathf.InverseLerp(MinSpeedKnots, MaxSpeedKnots, wheelSpeed);
                rollingSound.SetParameterByID(gearSpeedID, value);
            }

            wasGroundedLastFrame = isGrounded;
            lastGroundedMaterial = groundedMaterial;
            // The rolling sound's position follows the wheel every frame, including frames where
            // it is stopped.
            rollingSound.UpdateSpatialAuto(transform, null);
        }

        void OnDestroy()
        {
            wheel.OnRetracting -= PlayRetractSound;
            wheel.OnExtending -= PlayExtendSound;

            if (rollingSound != null)
                rollingSound.Release();

            if (extendSound != null)
                extendSound.Release();

            if (retractSound != null)
                retractSound.Release();
        }

        public void InitializeExtend(string eventName) 
        {
            extendEvent = eventName;
            // Stores the name and creates the event at this wheel's transform; Awake calls this
            // with the serialized name.
            extendSound = new FMODSoundEvent(extendEvent, false, transform, null);
        }

        public void InitializeRetract(string eventName) 
        {
            retractEvent = eventName;
            retractSound = new FMODSoundEvent(retractEvent, false, transform, null);
        }

        void PlayExtendSound()
        {
            // The opposite sound is stopped first, so extend and retract never play over each
            // other.
            retractSound.Stop();
            extendSound.Play();
            // Attaching after Play makes the sound follow the wheel as it moves.
            extendSound.AttachToGameObject(transform, null);
        }

        void PlayRetractSound()
        {
            extendSound.Stop();
            retractSound.Play();
            retractSound.AttachToGameObject(transform, null);
        }

        void SetGearStateParameter(GearState state)
        {
            // Every case sends the enum's numeric value through GetValue; a value outside the
            // three cases sends nothing.
            switch (state)
            {
                case GearState.Road:
                    rollingSound.SetParameterByID(gearStateID, GetValue(GearState.Road));
                    break;
                case GearState.Offroad:
                    rollingSound.SetParameterByID(gearStateID, GetValue(GearState.Offroad));
                    break;
                case GearState.Skidding:
                    rollingSound.SetParameterByID(gearStateID, GetValue(GearState.Skidding));
                    break;
            }
        }

        float GetValue(GearState state)
        {
            return (float)state;
        }
    }
}
