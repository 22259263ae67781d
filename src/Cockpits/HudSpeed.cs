/*
 * Shows a speed, given in meters per second, as a whole number in m/s, knots or km/h, optionally
 * clamped, refreshed at HudElement's rate.
 */
using Falcon.Constants;
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits

{
    /// <summary>
    /// A simple speedometer.
    /// </summary>
    public class HudSpeed : HudElement
    {
        [SerializeField]
        private TextMeshProUGUI speedText = null;
        [SerializeField]
        private TextMeshProUGUI units = null;
        [SerializeField]
        private Units.Speed speedUnits = Units.Speed.Knots;

        [Tooltip("Speed in meters per second.")]

        [Space]
        public float speed = 0f;

        [Space]
        public bool isClamped = false;

        public float clampMin = 0f, clampMax = 999f;

        protected override void UpdateDisplay()
        {
            // Clamping comes after conversion, so the default 0 to 999 limits are in display
            // units. Negative speeds pass through unless clamping is on.
            float value = isClamped ? Mathf.Clamp(Units.ConvertSpeed(speed, speedUnits), clampMin, clampMax) : Units.ConvertSpeed(speed, speedUnits);
            speedText.text = FastFormattedString.Build("{0:0.}", value);

            if (units != null)
            {
                // Only the three listed units set a label. Any other unit leaves it unchanged.
                switch (speedUnits)
                {
                    case Units.Speed.Ms:
                        units.text = "m/s";
                        break;
                    case Units.Speed.Knots:
                        units.text = "kt";
                        break;
                    case Units.Speed.KilometersPerHour:
                        units.text = "kph";
                        break;
                }
            }
        }
    }
}
