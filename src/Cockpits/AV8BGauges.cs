/*
 * Drives the AV8B cockpit displays: Update writes the radar-locked target's name and type into two
 * text fields, while FixedUpdate refreshes the engine, flight and fuel gauges from the ownship and
 * FlightStats. OnOwnShipAssigned caches the first engine and forces one refresh. The engine and
 * fuel panels return early while that engine is null, so they stay untouched until assignment. The
 * flight stack has no such guard and reads FlightStats on every physics step.
 */
using Falcon.Constants;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    public class AV8BGauges : FlightInstruments
    {
        [Header("Engine Panel")]
        [SerializeField] private GaugeDigitalDrum engineRPM;
        [SerializeField] private GaugeDigitalDrum engineTemp;
        [SerializeField] private GaugeDigitalDrum engineFlow;
        [SerializeField] private GaugeNeedle engineNozzle;

        [Header("Flight Stack")]
        [SerializeField] private GaugeNeedle flightAirspeed;
        [SerializeField] private GaugeNeedle angleOfAttack;
        [SerializeField] private GaugeNeedle verticalVelocity;
        [SerializeField] private GaugeNeedle altimeter;
        [SerializeField] private GaugeDigitalDrum altimeterDigits;
        [SerializeField] private GaugeArtificialHorizon artificialHorizon;

        [Header("Fuel Panel")]
        [SerializeField] private GaugeDigitalDrum fuelTotal;
        [SerializeField] private GaugeDigitalDrum fuelLeft;
        [SerializeField] private GaugeDigitalDrum fuelRight;

        [Header("Miscellaneous")]
        [SerializeField] private TextMeshPro targetName;
        [SerializeField] private TextMeshPro targetType;

        private UniEngine engine;

        /// <summary>
        /// Shown at Start and whenever there is no live locked target.
        /// </summary>
        const string NoTargetName = "No Target";
        const string NoTargetType = "- - - ";

        private void Start()
        {
            targetName.text = NoTargetName;
            targetType.text = NoTargetType;
        }

        /// <summary>
        /// Target shown last frame; the text is rebuilt only when the locked target differs from
        /// it, so an unchanged lock costs no string work each frame.
        /// </summary>
        private Falcon.Targeting.Target lastTarget = null;
        private void Update()
        {
            // A missing radar is treated the same as having no lock.
            var hasTarget = Ownship.Radar != null ? Ownship.Radar.LockedTarget : null;
            if (hasTarget != null && hasTarget.IsDestroyed == false)
            {
                if (hasTarget != lastTarget)
                {
                    // Piloted targets must carry a UniAircraft, whose pilot skill and display name
                    // are shown; other targets show their name and TargetType.
                    if (hasTarget.HasPilot)
                    {
                        var uniAircraft = hasTarget.GetComponent<UniAircraft>();
                        targetName.text = $"{hasTarget.name} ({uniAircraft.UniPilot.Skill})";
                        targetType.text = uniAircraft.Data.DisplayName;
                    }
                    else
                    {
                        targetName.text = $"{hasTarget.name}";
                        targetType.text = $"{hasTarget.TargetType}";
                    }
                }
            }
            else
            {
                // A destroyed locked target also lands here, so its text is cleared even while the
                // lock object remains.
                targetName.text = NoTargetName;
                targetType.text = NoTargetType;
            }

            // Stored even when destroyed or null, so a target that is lost and then locked again
            // is written afresh.
            lastTarget = hasTarget;
        }

        private void FixedUpdate()
        {
            // Update the gauges
            UpdateEnginePanel();
            UpdateFlightStack();
            UpdateFuelPanel();
        }

        protected override void OnOwnShipAssigned()
        {
            // Assume we're using the first engine for the gauges. In the future, there could be ability to switch which
            // engine to view details about, which would end up involving some of the internal things in swapping engines.
            engine = Ownship.Engines[0];

            // Force an update on Ownship panel if we dont update in the first frame, which could be when the cockpit spawns but not initialized yet
            UpdateEnginePanel();
            UpdateFlightStack();
            UpdateFuelPanel();
            artificialHorizon.UpdateOwnshipStatus(FlightStats.EulerAngles, FlightStats.PitchGSmooth);
        }

        private void UpdateFuelPanel()
        {
            if (engine is null)
            {
                return;
            }
            // The total drum shows all fuel in pounds, and CurrentFuelWeightKg is halved so each
            // side drum shows an equal share: 1000 kg gives 2204.62 lb, or 1102.31 lb per side.
            var internalFuel = Units.ConvertWeight(Ownship.Fuel.GetTotalFuelWeightKg(), Units.Weight.Pounds);
            var leftRight = Units.ConvertWeight(Ownship.Fuel.CurrentFuelWeightKg, Units.Weight.Pounds);

            var left = internalFuel;
            var right = leftRight / 2;

            fuelTotal.Value = left;
            fuelLeft.Value = right;
            fuelRight.Value = right;
        }

        private void UpdateEnginePanel()
        {
            if (engine is null)
            {
                return;
            }
            float value;
            // While starting, RPM follows StartupState up to 30.3; once running, throttle spans
            // 30.3 to 113, so throttle 0.5 gives 71.65. A stopped engine targets 0, and
            // SmoothDamp.Move eases the drum toward the target instead of jumping.
            if (engine.Instances[0].IsSpooling)
            {
                value = Mathf.Lerp(0, 30.3f, engine.Instances[0].StartupState);
            }
            else if (engine.Instances[0].IsRunning)
            {
                value = Mathf.Lerp(30.3f, 113, engine.Throttle);
            }
            else
            {
                value = 0;
            }
            engineRPM.Value = SmoothDamp.Move(engineRPM.Value, value, 1.0f, Time.fixedDeltaTime);

            // Temperature follows the same three states with 386 as the idle point and 768 at full
            // throttle; throttle 0.5 gives 577.
            if (engine.Instances[0].IsSpooling)
            {
                value = Mathf.Lerp(0, 386, engine.Instances[0].StartupState);
            }
            else if (engine.Instances[0].IsRunning)
            {
                value = Mathf.Lerp(386, 768, engine.Throttle);
            }
            else
            {
                value = 0;
            }
            engineTemp.Value = SmoothDamp.Move(engineTemp.Value, value, 1.0f, Time.fixedDeltaTime);

            // Fuel Flow Units to lbs/hr (kg1000 per hour)
            value = Units.ConvertWeightRate(Ownship.FuelDrainRateKgps, Units.WeightRate.PoundsPerHour);
            // Dividing by 1000 makes the drum read thousands of pounds per hour: 1 kg/s becomes
            // 7936.64 lb/hr and shows about 7.94.
            engineFlow.Value = SmoothDamp.Move(engineFlow.Value, value / 1000f, 1, Time.fixedDeltaTime);

            engineNozzle.Value = Ownship.GetNozzleAngle();
        }

        private void UpdateFlightStack()
        {
            flightAirspeed.Value = FlightStats.IndicatedAirspeedKnots;
            // Vector3.Angle is unsigned, so positive and negative angle of attack read the same,
            // and the value is 0 only when the airflow runs straight along forward.
            angleOfAttack.Value = Vector3.Angle(FlightStats.LocalVelocityRelativeToWind, Vector3.forward);
            // Vertical speed in ft/min, so a climb of 10 m/s shows about 1968.5.
            verticalVelocity.Value = Units.ConvertSpeed(FlightStats.Velocity.y, Units.Speed.FeetPerMinute);
            altimeter.Value = FlightStats.AltitudeFeet;
            altimeterDigits.Value = FlightStats.AltitudeFeet;
            artificialHorizon.UpdateOwnshipStatus(FlightStats.EulerAngles, FlightStats.PitchGSmooth);
        }
    }
}
