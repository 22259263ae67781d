/*
 * Unit conversions and abbreviations. Every Convert method takes a metric value (meters, meters
 * per second, kilograms or kilograms per second) and multiplies or divides it by a constant
 * factor. It returns the input unchanged for the metric unit and for any unknown enum value.
 * Weight conversion is an extension on float, so weightKg.ConvertWeight(Units.Weight.Pounds) reads
 * left to right.
 */
namespace Falcon.Constants
{
    public static class Units
    {
        public enum Speed { Knots, KilometersPerHour, FeetPerSecond, FeetPerMinute, Ms }

        public enum Altitude { Feet, Meters }

        public enum Distance { NauticalMiles, Kilometers }

        public enum Weight { Pounds, Kilograms }

        public enum WeightRate { PoundsPerHour, KilogramsPerSecond }

        public const float NewtonsToKiloNewtons = 1 / 1000f;
        public const float KiloNewtonsToNewtons = 1000;

        /// <summary>
        /// Kilograms-force per kilonewton: 1000 / 9.80665.
        /// </summary>
        public const float KiloNewtonsToKilogramsForce = 101.972f;

        // Distance-Speed
        public const float KilometersToNauticalMiles = 0.539957f;
        public const float NauticalMilesToKilometers = 1.852f;
        public const float NauticalMilesToMeters = 1852f;
        public const float MetersToNauticalMiles = 0.000539957f;
        public const float MetersPerSecondToKnots = 1.94384f;
        public const float MetersPerSecondToKilometersPerHour = 3.6f;
        public const float KnotsToMetersSecond = 0.514444f;

        // Altitude
        public const float FeetToMeters = 0.3048f;
        /// <summary>
        /// About 3.28084 feet per meter, derived so the two altitude constants stay exact inverses.
        /// </summary>
        public const float MetersToFeet = 1f / FeetToMeters;

        // Weight
        public const float KilogramsToPounds = 2.20462f;
        public const float PoundsToKilograms = 0.453592f;
        /// <summary>
        /// 2.20462 pounds per kilogram times 3600 seconds per hour.
        /// </summary>
        public const float KilogramsPerSecondToPoundsPerHour = 7936.64f;

        /// <summary>
        /// Only this overload is an extension method; unknown values give an empty string, as in
        /// the other two.
        /// </summary>
        public static string GetAbbreviation(this Weight weight)
        {
            return weight switch
            {
                Weight.Pounds => "lb",
                Weight.Kilograms => "kg",
                _ => "",
            };
        }

        public static string GetAbbreviation(Distance distance)
        {
            return distance switch
            {
                Distance.NauticalMiles => "nm",
                Distance.Kilometers => "km",
                _ => "",
            };
        }
        
        public static string GetAbbreviation(Altitude altitude)
        {
            return altitude switch
            {
                Altitude.Feet => "ft",
                Altitude.Meters => "m",
                _ => "",
            };
        }

        // Accepts a unit vector in meters per second to convert to target speed unit
        public static float ConvertSpeed(float metersPerSecond, Speed unit)
        {
            // For example, 100 m/s gives 194.384 knots, 360 km/h, 328.084 ft/s or about 19685
            // ft/min, while Ms returns the input.
            return unit switch
            {
                Speed.Knots => metersPerSecond * MetersPerSecondToKnots,
                Speed.KilometersPerHour => metersPerSecond * MetersPerSecondToKilometersPerHour,
                Speed.FeetPerSecond => metersPerSecond * MetersToFeet,
                Speed.FeetPerMinute => metersPerSecond * MetersToFeet * 60f,
                _ => metersPerSecond
            };
        }

        public static float ConvertAltitude(float meters, Altitude unit)
        {
            return unit switch
            {
                Altitude.Meters => meters,
                Altitude.Feet => meters * MetersToFeet,
                _ => meters
            };
        }

        public static float ConvertDistance(float meters, Distance unit)
        {
            // Kilometers divides by 1000, the value held in KiloNewtonsToNewtons, so 5000 m gives
            // 5 km or about 2.70 nm.
            return unit switch
            {
                Distance.NauticalMiles => meters * MetersToNauticalMiles,
                Distance.Kilometers => meters / KiloNewtonsToNewtons,
                _ => meters
            };
        }

        /// <summary>
        /// An extension on float; 10 kg gives 22.0462 lb.
        /// </summary>
        public static float ConvertWeight(this float kilograms, Weight unit)
        {
            return unit switch
            {
                Weight.Kilograms => kilograms,
                Weight.Pounds => kilograms * KilogramsToPounds,
                _ => kilograms,
            };
        }

        /// <summary>
        /// For example, 0.1 kg/s becomes about 793.7 lb/hr.
        /// </summary>
        public static float ConvertWeightRate(float kilogramsPerSecond, WeightRate unit)
        {
            return unit switch
            {
                WeightRate.KilogramsPerSecond => kilogramsPerSecond,
                WeightRate.PoundsPerHour => kilogramsPerSecond * KilogramsPerSecondToPoundsPerHour,
                _ => kilogramsPerSecond
            };
        }
    }
}
