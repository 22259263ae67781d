/*
 * Plain serializable input structs. FlightInput carries stick, rudder, throttle, afterburner,
 * nozzle, flaps, brakes and engine switch values, with clamped read-only copies for callers that
 * need bounded ranges. StickAndRudder converts implicitly to and from Vector3, so the axes can be
 * set or read as one vector.
 */
using System;
using UnityEngine;

namespace Falcon.Controls
{
    [Serializable]
    public struct VTOLState
    {
        public VTOLPreset Position;
        public float Angle;

        public VTOLState(VTOLPreset position, float angle)
        {
            Position = position;
            Angle = angle;
        }
    }

    [Serializable]
    public struct StickAndRudder
    {
        public float Pitch;
        public float Yaw;
        public float Roll;

        /// <summary>
        /// The mapping is x = Pitch, y = Yaw, z = Roll in both directions.
        /// </summary>
        public static implicit operator Vector3(StickAndRudder s)
        {
            return new Vector3(s.Pitch, s.Yaw, s.Roll);
        }

        public static implicit operator StickAndRudder(Vector3 v)
        {
            return new StickAndRudder()
            {
                Pitch = v.x,
                Yaw = v.y,
                Roll = v.z
            };
        }
    }

    [Serializable]
    public struct FlightInput
    {
        public StickAndRudder StickAndRudder;

        public float Pitch
        {
            get => StickAndRudder.Pitch;
            set => StickAndRudder.Pitch = value;
        }
        public float Yaw
        {
            get => StickAndRudder.Yaw;
            set => StickAndRudder.Yaw = value;
        }
        public float Roll
        {
            get => StickAndRudder.Roll;
            set => StickAndRudder.Roll = value;
        }
        /// <summary>
        /// These clamp on read only; the stored axis can still exceed -1..1, so Pitch 1.4 reads
        /// back as 1 here.
        /// </summary>
        public float PitchSafe => Mathf.Clamp(StickAndRudder.Pitch, -1, 1);
        public float YawSafe => Mathf.Clamp(StickAndRudder.Yaw, -1, 1);
        public float RollSafe => Mathf.Clamp(StickAndRudder.Roll, -1, 1);

        public float Throttle, Afterburner;
        public float ThrottleSafe => Mathf.Clamp01(Throttle);
        public float AfterburnerSafe => Mathf.Clamp01(Afterburner);
        /// <summary>
        /// Uses the raw value, so any positive amount counts, even above 1.
        /// </summary>
        public bool IsAfterburning => Afterburner > 0;

        public float NozzleAnalog;
        public bool AreFlapsRequested;
        public float Brakes;
        public bool IsEngineOn;

        /// <summary>
        /// Leaves throttle at 0 and the engine as given, unlike Reset, which sets throttle to 0.5
        /// and switches the engine on.
        /// </summary>
        public FlightInput(bool isEngineOn)
        {
            StickAndRudder = new();
            Throttle = 0;
            Afterburner = 0;
            NozzleAnalog = 0;
            AreFlapsRequested = false;
            Brakes = 0;
            IsEngineOn = isEngineOn;
        }

        public void Reset()
        {
            // Vector3.zero converts through the implicit operator, zeroing all three axes.
            StickAndRudder = Vector3.zero;
            Throttle = 0.5f;
            Afterburner = 0;
            NozzleAnalog = 0;
            IsEngineOn = true;
            AreFlapsRequested = false;
            Brakes = 0;
        }
    }
}
