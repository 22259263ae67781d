/*
 * Shows a distance, given in meters, in the chosen units with a configurable format, refreshed at
 * HudElement's rate.
 */
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// Like a hud value, but for distance values.
    /// </summary>
    public class HudDistance : HudElement
    {
        [SerializeField]
        private TextMeshProUGUI distanceText = null;
        [SerializeField]
        private TextMeshProUGUI units = null;
        [SerializeField]
        private Constants.Units.Distance distanceUnits = Constants.Units.Distance.NauticalMiles;

        [Tooltip("Distance in meters.")]
        [Space]
        public float distance = 0f;

        [Tooltip("Format to display the values in.")]
        public string format = "{0:0.}";

        protected override void UpdateDisplay()
        {
            // The converted value goes through FastFormattedString, which puts a TextMeshPro
            // monospace tag in front of the formatted number.
            distanceText.text = FastFormattedString.Build(format, Constants.Units.ConvertDistance(distance, distanceUnits));

            if (units != null)
            {
                // Only kilometers and nautical miles set a label. Any other unit keeps whatever
                // the label already showed.
                switch (distanceUnits)
                {
                    case Constants.Units.Distance.Kilometers:
                        units.text = "km";
                        break;
                    case Constants.Units.Distance.NauticalMiles:
                        units.text = "nm";
                        break;
                }
            }
        }
    }
}
