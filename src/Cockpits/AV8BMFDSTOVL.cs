/*
 * Drives a STOVL MFD each frame from the assigned ownship: ground and vertical speed, radar
 * altitude, fuel, a thrust-to-weight figure, and nozzle and flap angles. The nozzle and flap
 * angles are shown both as numbers and as rotated needles. Nothing updates until an ownship is
 * assigned.
 */
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// An example MFD.
    /// </summary>
    public class AV8BMFDSTOVL : FlightInstruments
    {
        [Header("AV8B Settings")]
        public HudSpeed groundSpeed;
        public HudSpeed verticalSpeed;

        public HudAltimeter radarAltitude;
        public HudFuelWeight fuel;

        public HudValue thrustWeight;

        [Space]
        public HudNozzleAngle nozzleAngle;
        public Transform nozzleNeedle;

        [Space]
        public TextMeshProUGUI flapState;
        public HudNozzleAngle flapAngle;
        public Transform flapNeedle;

        private int lastFlapIndex = -1;

        protected override void OnOwnShipAssigned()
        {

        }

        private void Update()
        {
            if (Ownship == null)
            {
                return;
            }

            groundSpeed.speed = Mathf.Max(0f, FlightStats.GroundSpeed);
            verticalSpeed.speed = FlightStats.Velocity.y;

            // Radar altitude blanks above 91.44 m, and while it is blanked the stored altitude is
            // left at its last value.
            radarAltitude.isBlanked = FlightStats.AltitudeAGL > 91.44f;
            if (!radarAltitude.isBlanked)
            {
                radarAltitude.altitude = FlightStats.AltitudeAGL;
            }

            fuel.weight = Ownship.Fuel.GetTotalFuelWeightKg();
            // Divides the first engine's maximum mil thrust by 10 and then by the rigidbody mass.
            // Only engine 0 is counted.
            thrustWeight.value = Ownship.Engines[0].GetMaxTotalMilThrust() / 10f / Ownship.Rigidbody.mass;

            nozzleAngle.angle = Ownship.GetNozzleAngle();
            // Needles turn about local Z by the negative angle, so a 30 degree reading rotates the
            // needle by -30 degrees.
            nozzleNeedle.localEulerAngles = new Vector3(0f, 0f, -nozzleAngle.angle);

            int index = Ownship.Flaps.GetActiveFlapIndex();
            // The flap label is rebuilt only when the active flap index changes. The index starts
            // at -1, so the first frame always sets the label.
            if (lastFlapIndex != index)
            {
                flapState.text = Ownship.Flaps.IsOnNeutralState ? "Cruise" : Ownship.Flaps.GetActiveFlapStateName();
            }
            lastFlapIndex = index;

            flapAngle.angle = Ownship.Flaps.Angle;
            flapNeedle.localEulerAngles = new Vector3(0f, 0f, -Ownship.Flaps.Angle);
        }
    }
}
