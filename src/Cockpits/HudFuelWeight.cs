/*
 * Shows a fuel weight, given in kilograms, as a whole number in kilograms or pounds, refreshed at
 * HudElement's rate.
 */
using Falcon.Constants;
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// Like a hud value, but for fuel in KG.
    /// </summary>
    public class HudFuelWeight : HudElement
    {
        [SerializeField]
        private TextMeshProUGUI weightText = null;
        [SerializeField]
        private TextMeshProUGUI units = null;

        [SerializeField]
        private Units.Weight weightUnits = Units.Weight.Kilograms;

        [Tooltip("Fuel measured with weight.")]
        [Space]
        public float weight = 0f;

        protected override void UpdateDisplay()
        {
            // The weight is converted first and then formatted with no decimals, so a converted
            // 1234.6 shows as 1235.
            weightText.text = FastFormattedString.Build("{0:0.}", Units.ConvertWeight(weight, weightUnits));

            if (units != null)
            {
                // Any unit other than these two leaves the label unchanged.
                switch (weightUnits)
                {
                    case Units.Weight.Kilograms:
                        units.text = "kg";
                        break;
                    case Units.Weight.Pounds:
                        units.text = "lbs";
                        break;
                }
            }
        }
    }
}
