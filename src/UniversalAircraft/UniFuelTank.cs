/*
 * Tracks an internal fuel tank plus a list of external tanks built from the same class. Each
 * Update removes FuelDrainRateKgps × deltaTime, split evenly across the external tanks that still
 * report fuel, and takes from the internal amount only once none of them do. The totals and the
 * seconds-left estimate add internal and external contents.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class UniFuelTank
    {
        public float FuelDrainRateKgps;
        /// <summary>
        /// Still true at exactly 0, so a tank can be drawn one step below zero before it reports
        /// empty.
        /// </summary>
        public bool HasFuel => CurrentFuelWeightKg >= 0;

        public float MaxFuelWeightKg = 3000f;

        /// <summary>
        /// For internal fuel, this is the internal <br />
        /// For external, see <see cref="ExternalTanks"/>
        /// </summary>
        public float CurrentFuelWeightKg = 3000f;
        public List<UniFuelTank> ExternalTanks = new List<UniFuelTank>();

        public UniFuelTank(float maxWeight, float filledProportion)
        {
            MaxFuelWeightKg = maxWeight;
            // For example, a maximum of 2000 with a proportion of 0.5 starts at 1000.
            CurrentFuelWeightKg = maxWeight * filledProportion;
        }

        public void AddExternalTank(float externalFuelWeight, float filledProportion)
        {
            ExternalTanks.Add(new UniFuelTank(externalFuelWeight, filledProportion));
        }

        public void Update(float deltaTime)
        {
            var DeltaFuel = FuelDrainRateKgps * deltaTime;
            int tanksWithFuel = 0;
            if (ExternalTanks.Count > 0)
            {
                foreach (var tank in ExternalTanks)
                {
                    tanksWithFuel += tank.HasFuel ? 1 : 0;
                }
            }
            if (tanksWithFuel > 0)
            {
                // For example, a drain of 0.6 kg/s over 1 s with two fuelled external tanks takes
                // 0.3 from each. The internal tank is untouched during that step.
                var fuelTaken = tanksWithFuel > 0 ? DeltaFuel * (1f/tanksWithFuel) : DeltaFuel;
                foreach (var tank in ExternalTanks)
                {
                    if (tank.HasFuel) tank.CurrentFuelWeightKg -= fuelTaken;
                }
            }
            else
            {
                CurrentFuelWeightKg -= DeltaFuel;
            }
        }

        public void SetNormalizedFuel(float normalizedFuel)
        {
            CurrentFuelWeightKg = MaxFuelWeightKg * normalizedFuel;
        }

        public float GetNormalizedFuel()
        {
            // Covers the internal amount only; external tanks are not included.
            return CurrentFuelWeightKg / MaxFuelWeightKg;
        }

        public float GetTotalFuelWeightKg()
        {
            return CurrentFuelWeightKg + GetExternalFuelWeightKg();
        }

        public float GetExternalFuelWeightKg()
        {
            if (ExternalTanks.Count == 0) return 0;
            float weight = 0;
            foreach (var tank in ExternalTanks)
            {
                weight += tank.CurrentFuelWeightKg;
            }
            return weight;
        }

        public float GetSecondsOfFuelLeft()
        {
            // Rounds down to whole seconds. For example, 1000 kg at 0.3 kg/s gives 3333.
            return FuelDrainRateKgps > 0 ? Mathf.FloorToInt(GetTotalFuelWeightKg() / FuelDrainRateKgps) : 3600; //3600 = 1hr if the fuel drain is zero
        }
    }
}
