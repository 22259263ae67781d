/*
 * Shows weight and thrust-to-weight figures for an aircraft. Weights are summed in kilograms and
 * converted to WeightUnits only when formatted, and the thrust-to-weight ratio is built from each
 * engine's maximum thrust.
 */
using Falcon.Constants;
using Falcon.UniversalAircraft;
using TMPro;
using UnityEngine;

namespace Falcon.Hangar
{
    internal class HangarSummaryDisplay : MonoBehaviour
    {
        public Units.Weight WeightUnits;

        [SerializeField] private TextMeshProUGUI thrustToWeight;
        [SerializeField] private TextMeshProUGUI totalWeight;
        [SerializeField] private TextMeshProUGUI internalFuelWeight;
        [SerializeField] private TextMeshProUGUI externalFuelWeight;
        [SerializeField] private TextMeshProUGUI payloadWeight;

        public void UpdateDisplay(UniAircraft aircraft)
        {
            //Get weights
            //Fuel
            float internalFuel = aircraft.Fuel.CurrentFuelWeightKg;
            // Internal and external fuel are read separately so that each gets its own readout
            // while both still count toward the total.
            float externalFuel = aircraft.Fuel.GetExternalFuelWeightKg();

            float payload = 0;
            
            //Calc total weight
            float totalWeight = internalFuel + externalFuel + aircraft.EmptyWeightKg + payload;
            
            
            
            //Get thrust-to-weight
            float trust = 0;
            
            // Engines with an afterburner contribute their maximum afterburner thrust; the others
            // contribute their maximum military thrust.
            foreach (var engine in aircraft.Engines)
            {
                trust += engine.HasAfterburner ? engine.GetMaxTotalAfterburnerThrust() : engine.GetMaxTotalMilThrust();
            }

            trust /= 10;
            
            //Display
            thrustToWeight.text = (trust / totalWeight).ToString("0.00");
            this.totalWeight.text = GetWeightString(totalWeight, WeightUnits);
            internalFuelWeight.text = GetWeightString(internalFuel, WeightUnits);
            externalFuelWeight.text = GetWeightString(externalFuel, WeightUnits);
            payloadWeight.text = GetWeightString(payload, WeightUnits);
        }

        private string GetWeightString(float value, Units.Weight units)
        {
            // Rounds to whole units and appends the abbreviation with no space, so a converted
            // value of 1234.6 shows as "1235" followed directly by the abbreviation.
            return $"{value.ConvertWeight(units):0}{units.GetAbbreviation()}";
        }
    }
}
