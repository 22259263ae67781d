/*
 * Builds a rich-text statistics sheet for a store, a vehicle or an aircraft, reading it by name
 * from the loaded data tables. It writes the sheet to one text block and then starts that block's
 * reveal effect. All three Show methods share one StringBuilder, clear it first and then append
 * sections in a fixed order, skipping any section the data does not have. Each value sits after a
 * <pos=9.5em> tag, which moves the text to a fixed horizontal offset so the values line up in a
 * column.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;
using Falcon.UniversalAircraft;
using Falcon.Constants;
using Falcon.Vehicles;
using Falcon.Stores;
using Cysharp.Threading.Tasks;

namespace Falcon.Database.UI
{
    public class DatabaseStatistics : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI statsTextBlock;
        /// <summary>
        /// Reused across calls; each Show method clears it before writing, so a sheet never carries
        /// lines from the last one.
        /// </summary>
        private StringBuilder builder = new StringBuilder();

        public void ShowStatsForStore(string storeName)
        {
            StoreData missile = StoresLoader.Stores[storeName];

            builder.Clear();
            AppendHeaderLine("Statistics");
            // The format 0. rounds to a whole number with no decimal point, so 85.6 kg shows as
            // "86 kg".
            builder.AppendFormat("Mass: <pos=9.5em>{0:0.} kg\n", missile.Store.Mass);
            builder.AppendFormat("Length: <pos=9.5em>{0:0.00} m\n", missile.Store.Length);
            builder.AppendFormat("Diameter: <pos=9.5em>{0:0.000} m\n", missile.Store.Diameter);
            builder.AppendFormat("Drag: <pos=9.5em>{0:0.00}\n", missile.Store.Drag);
            builder.AppendLine();

            if (missile.HasGuidance)
            {
                AppendHeaderLine("Guidance");
                builder.AppendFormat("Guidance: <pos=9.5em>{0}\n", missile.Guidance.GuideType);
                // Divides by 1000 so the km label fits; an EffectiveRange of 12500 shows as "12.5
                // km".
                builder.AppendFormat("Effective Range: <pos=9.5em>{0:0.0} km\n", missile.Guidance.EffectiveRange / Mathf.Pow(10, 3));
                builder.AppendFormat("Maximum Range: <pos=9.5em>{0:0.0} km\n", missile.Guidance.MaxRange / Mathf.Pow(10, 3));
                builder.AppendFormat("Max G: <pos=9.5em>{0:0.0} G\n", missile.Guidance.MaxG);
                builder.AppendFormat("Seeker FOV: <pos=9.5em>{0:0.} deg\n", missile.Guidance.SeekerFOV);
                builder.AppendFormat("Turn Rate: <pos=9.5em>{0:0.} deg/s\n", missile.Guidance.MaxTurnRate);
                // Prediction is scaled by 100 and rounded up, so 0.823 becomes 82.3 and then 83,
                // shown as "83%".
                builder.AppendFormat("Prediction Quality: <pos=9.5em>{0:0.}%\n", Mathf.CeilToInt(missile.Guidance.Prediction * 100f));
                builder.AppendLine();
            }
            if (missile.HasWarhead)
            {
                // Warhead
                AppendHeaderLine("Warhead");
                builder.AppendFormat("Fuze: <pos=9.5em>{0}\n", missile.Warhead.Fuze.ToString());
                // Only cluster munitions list a bomblet count, and the next two lines add a figure
                // only for their matching fuze type.
                if (missile.Warhead.IsClusterMunition) builder.AppendFormat("Bomblet Count: <pos=9.5em>{0}\n", missile.Warhead.BombletCount);
                if (missile.Warhead.Fuze == FuzeType.Airburst) builder.AppendFormat("Burst altitude: <pos=9.5em>{0} m\n", missile.Warhead.BurstHeight);
                if (missile.Warhead.Fuze == FuzeType.Proximity) builder.AppendFormat("Proximity Trigger: <pos=9.5em>{0} m\n", missile.Warhead.ProximityDistance);
                builder.AppendFormat("Arming Delay: <pos=9.5em>{0:0.0} s\n", missile.Warhead.ArmTime);
                builder.AppendFormat("Blast Radius: <pos=9.5em>{0:0.0} m\n", missile.Warhead.BlastRadius);
                builder.AppendFormat("Impact Damage: <pos=9.5em>{0}\n", missile.Warhead.ImpactDamage);
                builder.AppendFormat("Splash Damage: <pos=9.5em>{0}\n", missile.Warhead.SplashDamage);
                builder.AppendLine();
            }
            // Exactly one stage gives a plain "Motor" section, more than one gives numbered
            // stages, and zero stages writes no motor section at all.
            if (missile.MotorStages.Count == 1)
            {
                // Motor
                AppendHeaderLine("Motor");
                builder.AppendFormat("Thrust: <pos=9.5em>{0:0.} kN\n", missile.MotorStages[0].Thrust);
                // Thrust in kN is turned into kilogram-force and divided by the store's full mass
                // in kg, which gives the thrust-to-weight ratio.
                builder.AppendFormat("Thrust/Weight: <pos=9.5em>{0:0.0}\n", missile.MotorStages[0].Thrust * Units.KiloNewtonsToKilogramsForce / missile.Store.Mass);
                builder.AppendFormat("Burn Time: <pos=9.5em>{0:0.0} s\n", missile.MotorStages[0].Duration);
                builder.AppendLine();
            }
            else if (missile.MotorStages.Count > 1)
            {
                AppendHeaderLine($"{missile.MotorStages.Count} Stage Motor");

                if (missile.MotorStages.Count > 1)
                {
                    // Stages are numbered from 1, so the first line reads "[1] Thrust: ...".
                    int counter = 1;
                    foreach (MotorStageProperties stageData in missile.MotorStages)
                    {
                        builder.AppendFormat("[{0}] Thrust: <pos=9.5em>{1:0.} kN\n", counter, stageData.Thrust);
                        builder.AppendFormat("Thrust/Weight: <pos=9.5em>{0:0.0}\n", stageData.Thrust * Units.KiloNewtonsToKilogramsForce / missile.Store.Mass);
                        builder.AppendFormat("Burn Time: <pos=9.5em>{0:0.0} s\n", stageData.Duration);
                        counter++;
                    }
                }
                builder.AppendLine();
            }
            if (missile.HasFuel)
            {
                // Fuel
                AppendHeaderLine("Fuel");
                builder.AppendFormat("Fuel Weight: <pos=9.5em>{0:0.} kg\n", missile.Fuel.FuelWeight);
                builder.AppendLine();
            }

            statsTextBlock.text = builder.ToString();
            // The reveal is started and not awaited, so this method returns while the text is
            // still being revealed.
            statsTextBlock.RevealTextWithDelay(5).Forget();
        }

        public void ShowStatsForVehicle(string vehicleName)
        {
            // This local function writes into the shared builder. The weapon block is written only
            // when the turret names a weapon, and the launcher block only when it names a
            // munition.
            void BuildTurretDescription(VehicleTurretData turret)
            {
                if (turret.Weapon.Length > 0)
                {
                    Weapons.GunData gun = Weapons.GunLoader.GunData[turret.Weapon];
                    builder.AppendFormat("Weapon: <pos=9.5em>{0}\n", gun.DisplayName);
                    // 1 / (FireDelay / 60) equals 60 / FireDelay, so a FireDelay of 0.1 shows as
                    // 600 rnd/min.
                    builder.AppendFormat("Rate of Fire: <pos=9.5em>{0} rnd/min\n", Mathf.RoundToInt(1 / (gun.Gun.FireDelay / 60f)));
                    builder.AppendFormat("Max Range: <pos=9.5em>{0} m\n", turret.Firing.MaxRange);
                    // Effective range is listed only when both the minimum and maximum error are
                    // above 0.1.
                    if (turret.Error.MinError > 0.1f && turret.Error.MaxError > 0.1f)
                        builder.AppendFormat("Effective Range: <pos=9.5em>{0} m\n", turret.Error.EffectiveRange);
                    builder.AppendFormat("Aim Time: <pos=9.5em>{0:0.}-{1:0.} s\n", turret.Firing.AimTimeMin, turret.Firing.AimTimeMax);
                }
                if (turret.Munition.Length > 0)
                {
                    builder.AppendFormat("Munition: <pos=9.5em>{0}\n", turret.Munition);
                    builder.AppendFormat("Cycle Time: <pos=9.5em>{0} s\n", turret.Launcher.FireDelay);
                    if (turret.Launcher.ReloadCount > 0)
                    {
                        builder.AppendFormat("Ammo: <pos=9.5em>{0}\n", turret.Launcher.ReloadCount);
                        builder.AppendFormat("Reload time: <pos=9.5em>{0} s\n", turret.Launcher.ReloadTime);
                    }
                }
                builder.AppendFormat("Elevation: <pos=9.5em>{0} deg\n", turret.Motion.Elevation);
                // Traverse limits are listed only when traverse is limited and the turret can
                // actually turn faster than 0.1 deg/s.
                if (turret.Motion.IsTraverseLimited && turret.Motion.TraverseSpeed > 0.1f)
                {
                    builder.AppendFormat("Traverse Left: <pos=9.5em>{0:0.} deg\n", turret.Motion.LeftLimit);
                    builder.AppendFormat("Traverse Right: <pos=9.5em>{0:0.} deg\n", turret.Motion.RightLimit);
                }
                if (turret.Motion.TraverseSpeed > 0.1f)
                    builder.AppendFormat("Traverse Speed: <pos=9.5em>{0} deg/s\n", turret.Motion.TraverseSpeed);
            }

            // Cleared before the lookup, so the builder is empty before any section is written.
            builder.Clear();
            VehicleData vdata = VehicleLoader.Vehicles[vehicleName];
            AppendHeaderLine("Statistics");
            builder.AppendFormat("HP: <pos=9.5em>{0}\n", vdata.HP);
            builder.AppendFormat("Length: <pos=9.5em>{0:0.0}\n", vdata.Size.Length);
            builder.AppendFormat("Width: <pos=9.5em>{0:0.0}\n", vdata.Size.Width);
            builder.AppendFormat("Height: <pos=9.5em>{0:0.0}\n", vdata.Size.Height);
            builder.AppendLine();

            // Movement Stats
            if (!vdata.IsStatic)
            {
                // Vehicles marked static get no movement section.
                AppendHeaderLine("Movement");
                // MaxSpeed is passed through Units.ConvertSpeed to match the kph label.
                builder.AppendFormat("Max Speed: <pos=9.5em>{0:0.} kph\n", Units.ConvertSpeed(vdata.Movement.MaxSpeed, Units.Speed.KilometersPerHour));
                builder.AppendFormat("Turn Rate: <pos=9.5em>{0:0.} deg/s\n", vdata.Movement.TurnRate);
                builder.AppendLine();
            }

            // Targeting Stats
            if (vdata.Targeting.Enabled)
            {
                AppendHeaderLine("Targeting");
                builder.AppendFormat("Priority: <pos=9.5em>{0}\n", vdata.Targeting.PriorityType);
                builder.AppendFormat("Max Range: <pos=9.5em>{0:0.} m\n", vdata.Targeting.MaxRange);
                builder.AppendLine();
            }

            // Turret Stats
            if (vdata.Turrets.Count == 1)
            {
                // A single turret is written under a singular header with no numbering.
                AppendHeaderLine("Turret");
                VehicleTurretData turret = vdata.Turrets[0];
                BuildTurretDescription(turret);
                builder.AppendLine();
            }
            else if (vdata.Turrets.Count > 1)
            {
                AppendHeaderLine("Turrets");
                int counter = 1;
                foreach (VehicleTurretData turret in vdata.Turrets)
                {
                    // The label has no line break, so it shares a line with that turret's first
                    // entry.
                    builder.AppendFormat("<i>Turret {0}:</i>", counter);
                    BuildTurretDescription(turret);
                    counter++;
                }
                builder.AppendLine();
            }

            // A second blank line closes the sheet after the turret section.
            builder.AppendLine();

            statsTextBlock.text = builder.ToString();
            statsTextBlock.RevealTextWithDelay(5).Forget();
        }

        public void ShowStatsForAircraft(string aircraftName)
        {
            builder.Clear();

            UniAircraftData aircraft = UniAircraftLoader.GetAircraftData(aircraftName);

            // Returns after the builder is cleared but before the text block is set, so the last
            // sheet stays on screen.
            if (aircraft == null) return;

            AppendHeaderLine("Statistics");
            builder.AppendFormat("Empty Weight: <pos=9.5em>{0} kg\n", aircraft.Physics.EmptyWeightKg);
            builder.AppendFormat("Max Fuel: <pos=9.5em>{0} kg\n", aircraft.Physics.InternalFuelWeightKg);

            List<UniAircraftEngineProperties> engines = aircraft.Engines;
            float totalMilThrust = 0f;
            float totalABThrust = 0f;

            foreach (UniAircraftEngineProperties engine in engines)
            {
                // Each engine entry can stand for several mounted instances, so its thrust counts
                // once per instance.
                totalMilThrust += engine.MilThrust * engine.Instances.Count;
                if (engine.HasAfterburner)
                {
                    totalABThrust += engine.ABThrust * engine.Instances.Count;
                }
            }

            // Total thrust is divided by 10 and then by empty weight plus full internal fuel. With
            // 100000 thrust, 8000 kg empty and 2000 kg fuel, that is 10000 / 10000, shown as
            // "1.00".
            builder.AppendFormat("Thrust/Weight (Mil): <pos=9.5em>{0:0.00}\n",  totalMilThrust / 10f / (aircraft.Physics.EmptyWeightKg + aircraft.Physics.InternalFuelWeightKg));
            // The afterburner ratio appears only when at least one engine added afterburner
            // thrust.
            if (totalABThrust > 0f)
            {
                builder.AppendFormat("Thrust/Weight (AB): <pos=9.5em>{0:0.00}\n", totalABThrust / 10f / (aircraft.Physics.EmptyWeightKg + aircraft.Physics.InternalFuelWeightKg));
            }

            builder.AppendLine();

            // One engine gets a singular header. Several engines are listed one after another,
            // each followed by a blank line.
            if (aircraft.Engines.Count == 1)
            {
                UniAircraftEngineProperties engineData = aircraft.Engines[0];
                AppendHeaderLine("Engine");
                BuildEngineDescription(engineData);
                builder.AppendLine();
            }
            else if (aircraft.Engines.Count > 1)
            {
                AppendHeaderLine("Engines");
                foreach (UniAircraftEngineProperties engine in aircraft.Engines)
                {
                    BuildEngineDescription(engine);
                    builder.AppendLine();
                }
            }

            statsTextBlock.text = builder.ToString();
            statsTextBlock.RevealTextWithDelay(5).Forget();
        }

        private void BuildEngineDescription(UniAircraftEngineProperties engine)
        {
            int engineCount = engine.Instances.Count;
            // Any count other than 1, including 0, adds an "(xN)" suffix after the name.
            if (engineCount == 1) builder.AppendFormat("Name: <pos=9.5em>{0}\n", engine.DisplayName);
            else builder.AppendFormat("Name: <pos=9.5em>{0} (x{1})\n", engine.DisplayName, engineCount);
            // MilThrust is scaled by Units.NewtonsToKiloNewtons for the kN label, and the AB
            // figure below is scaled the same way.
            builder.AppendFormat("Thrust (Mil): <pos=9.5em>{0:0.} kN\n", engine.MilThrust * Units.NewtonsToKiloNewtons);
            if (engine.HasAfterburner) builder.AppendFormat("Thrust (AB): <pos=9.5em>{0:0.} kN\n", engine.ABThrust * Units.NewtonsToKiloNewtons);
            builder.AppendFormat("Fuel Efficency (Mil): <pos=9.5em>{0}\n", engine.FuelEfficiency);
            if (engine.HasAfterburner) builder.AppendFormat("Fuel Efficency (AB): <pos=9.5em>{0}\n", engine.FuelEfficiencyAB);
            // The nozzle angle is listed only when it is above 0.1 deg.
            if (engine.VTOLNozzleMax > 0.1f) builder.AppendFormat("Max Nozzle Angle: <pos=9.5em>{0} deg\n", engine.VTOLNozzleMax);
        }

        private void AppendHeaderLine(string header)
        {
            // Headers are bold at size 20 and end with a newline, so the first value starts on the
            // next line.
            builder.AppendFormat("<size=20><b>{0}</b></size>\n", header);
        }
    }
}
