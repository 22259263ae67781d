/*
 * Fills a cruise MFD each frame from the assigned ownship: indicated, true and ground speed,
 * altitude, heading, fuel weight, fuel time left and range. Nothing updates until an ownship is
 * assigned.
 */
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// An example MFD.
    /// </summary>
    public class AV8BMFDCruise : FlightInstruments
    {
        [Header("AV8B Settings")]
        public HudSpeed airspeedIndicated;
        public HudSpeed airspeedTrue;
        public HudSpeed airspeedGround;

        [Space]
        public HudAltimeter altitude;

        public HudValue heading;

        [Space]
        public HudFuelWeight fuel;
        public HudTimer fuelRemainingTime;
        public HudDistance range;

        protected override void OnOwnShipAssigned()
        {
            // Heading shows three zero-padded whole digits, so 5.4 degrees reads 005.
            heading.format = "{0:000.}";
        }

        private void Update()
        {
            if (Ownship == null)
            {
                return;
            }

            airspeedIndicated.speed = Mathf.Max(0f, FlightStats.IndicatedAirspeed);
            airspeedTrue.speed = Mathf.Max(0f, FlightStats.TrueAirspeed);
            airspeedGround.speed = Mathf.Max(0f, FlightStats.GroundSpeed);

            altitude.altitude = FlightStats.Altitude;
            heading.value = FlightStats.EulerAngles.y;

            fuel.weight = Ownship.Fuel.GetTotalFuelWeightKg();
            fuelRemainingTime.time = Mathf.FloorToInt(Ownship.Fuel.GetSecondsOfFuelLeft());
            // Range is true airspeed times seconds of fuel left, clamped at zero: 200 m/s for 600
            // s gives 120000 m, which HudDistance then converts for display.
            range.distance = Mathf.Max(0f, FlightStats.TrueAirspeed * Ownship.Fuel.GetSecondsOfFuelLeft());
        }
    }
}
