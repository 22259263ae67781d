/*
 * Shows an altitude, given in meters, as a whole number in the chosen units, or a fixed string
 * while blanked. HudElement calls UpdateDisplay at its refresh rate.
 */
using Falcon.Constants;
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// A simple altimeter.
    /// </summary>
    public class HudAltimeter : HudElement
    {
        [SerializeField]
        private TextMeshProUGUI altimeter = null;
        [SerializeField]
        private TextMeshProUGUI units = null;
        [SerializeField]
        private Units.Altitude altitudeUnits = Units.Altitude.Feet;

        [Tooltip("Altitude in meters")]
        [Space]
        public float altitude = 0f;

        [Space]
        public bool isClamped = false;
        public float clampMin = 0f, clampMax = 99999f;

        public bool isBlanked = false;
        public string blankedString = "---";

        protected override void UpdateDisplay()
        {
            if (isBlanked)
            {
                // Blanking returns before the units label is touched.
                altimeter.text = blankedString;
                return;
            }

            float alt = Units.ConvertAltitude(altitude, altitudeUnits);
            // Clamping comes after unit conversion, so clampMin and clampMax are in display units.
            float value = isClamped ? Mathf.Clamp(alt, clampMin, clampMax) : alt;
            altimeter.text = FastFormattedString.Build("{0:0.}", value);

            if (units != null)
            {
                // Only meters and feet set the label. Any other unit leaves the label as it was.
                switch (altitudeUnits)
                {
                    case Units.Altitude.Meters:
                        units.text = "m";
                        break;
                    case Units.Altitude.Feet:
                        units.text = "ft";
                        break;
                }
            }
        }
    }
}
