/*
 * Plays a vehicle engine event and feeds the vehicle's normalized speed into the event's
 * VehicleSpeed parameter. Initialize creates the event and caches the parameter ID; it runs from
 * Awake when autoInitialize is set, or is called by another component. Update does nothing until
 * Initialize has run.
 */
using Falcon.Vehicles;
using Falcon.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Falcon.Audio
{
    public class VehicleEngineAudio : MonoBehaviour
    {
        [FMODUnity.EventRef, FormerlySerializedAs("engineSoundName")] public string EngineSoundName = "";
        [SerializeField] bool autoInitialize = true;
        [SerializeField, Space] JVehicle vehicle;

        FMODSoundEvent engineSound;
        FMOD.Studio.PARAMETER_ID vehicleSpeedID;
        float oldSpeed;
        bool isReady;

        void Awake()
        {
            if (autoInitialize)
                Initialize(EngineSoundName);
        }

        void Update()
        {
            if (!isReady)
                return;

            var speed = vehicle.NormalizedSpeed;
            // The parameter is sent only when IsNotEqual reports a change from the last sent
            // speed, so a steady speed causes no FMOD calls.
            if (speed.IsNotEqual(oldSpeed))
            {
                engineSound.SetParameterByID(vehicleSpeedID, speed);
                oldSpeed = speed;
            }
        }

        void OnDestroy()
        {
            if (engineSound != null)
                engineSound.Release();
        }

        public void Initialize(string effectPath)
        {
            engineSound = new FMODSoundEvent(effectPath, true, transform, null);
            vehicleSpeedID = engineSound.GetParameterID("VehicleSpeed");
            // isReady is set only after the event and the parameter ID exist, so Update never uses
            // them half-built.
            isReady = true;
        }
    }
}
