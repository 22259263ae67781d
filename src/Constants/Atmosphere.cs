/*
 * Atmospheric lookups by altitude, built from three fixed AnimationCurve tables: speed of sound
 * keyed by feet, air density keyed by meters, and a true-to-indicated airspeed ratio keyed by
 * feet. The static constructor smooths every key's tangents once, before any lookup, and then
 * samples the density table at zero to fix the sea-level density used for normalizing. Metric and
 * imperial entry points convert the altitude to the table's own unit before evaluating it.
 */
using UnityEngine;

namespace Falcon.Constants
{
    public static class Atmosphere
    {
        // https://en.wikipedia.org/wiki/U.S._Standard_Atmosphere#Overview
        // https://en.wikipedia.org/wiki/Atmospheric_pressure#Altitude_variation

        public const float kSpeedOfSound = 343; // m/s
        /// <summary>
        /// 343 / 0.5, which is 686.
        /// </summary>
        public const float kSpeedOfSoundAudio = kSpeedOfSound / 0.5f;

        /// <summary>
        /// Knot speeds are divided by these values to give Mach, so they act as the speed of sound
        /// in knots, 661 at sea level.
        /// </summary>
        static AnimationCurve machAtAltitudeCurve = new(new Keyframe[]
        {
            new Keyframe(-15000f, 694f),
            new Keyframe(-10000f, 683f),
            new Keyframe(-5000f, 672f),
            new Keyframe(0f, 661f),
            new Keyframe(5000f, 650f),
            new Keyframe(10000f, 638f),
            new Keyframe(15000f, 626f),
            new Keyframe(20000f, 614f),
            new Keyframe(25000f, 602f),
            new Keyframe(30000f, 589f),
            new Keyframe(35000f, 574f),
            new Keyframe(40000f, 573f),
        });

        /// <summary>
        /// Keys are meters of altitude and values are densities, 1.225 at zero.
        /// </summary>
        static AnimationCurve densityAtAltitude = new(new Keyframe[]
        {
            new Keyframe(-1000f, 1.347f),
            new Keyframe(0f, 1.225f),
            new Keyframe(1000f, 1.112f),
            new Keyframe(2000f, 1.007f),
            new Keyframe(3000f, 0.9093f),
            new Keyframe(4000f, 0.8194f),
            new Keyframe(5000f, 0.7364f),
            new Keyframe(6000f, 0.6601f),
            new Keyframe(7000f, 0.59f),
            new Keyframe(8000f, 0.5258f),
            new Keyframe(9000f, 0.4671f),
            new Keyframe(10000f, 0.4135f),
            new Keyframe(15000f, 0.1948f),
            new Keyframe(20000f, 0.08891f),
            new Keyframe(25000f, 0.04008f)
        });

        // The IAS is what an aircraft's airspeed indicator indicates based on pitot pressure. A TAS correction is made to get the TAS
        // at decreasing densities to a more accurate approximation. Since density is inversely proportional to IAS, we will use 1 / how
        // much TAS is to IAS.
        static AnimationCurve trueToIndicatedAtAltitudeCurve = new(new Keyframe[]
        {
            new Keyframe(-3280f, 1.0996f),
            new Keyframe(0f, 1f),
            new Keyframe(5000f, 0.9138f),
            new Keyframe(10000f, 0.8515f),
            new Keyframe(15000f, 0.7865f),
            new Keyframe(20000f, 0.7231f),
            new Keyframe(25000f, 0.6603f),
            new Keyframe(30000f, 0.6065f),
            new Keyframe(35000f, 0.5494f),
            new Keyframe(40000f, 0.4888f),
            new Keyframe(45000f, 0.432f),
            new Keyframe(50000f, 0.3783f),
            new Keyframe(55000f, 0.3249f),
        });

        static Atmosphere()
        {
            SmoothCurve(ref machAtAltitudeCurve);
            SmoothCurve(ref densityAtAltitude);
            SmoothCurve(ref trueToIndicatedAtAltitudeCurve);

            // Set standard air density value at sea level
            kAirDensityAtSeaLevel = densityAtAltitude.Evaluate(0);
        }

        private static void SmoothCurve(ref AnimationCurve curve)
        {
            for (int i = 0; i < curve.length; i++)
            {
                // Without this the keys keep the zero tangents of the two-argument Keyframe
                // constructor, which flattens the curve at every key.
                curve.SmoothTangents(i, 0);
            }
        }

        public static float SpeedOfSoundKtAtAltitudeFt(float altitudeFeet)
        {
            return machAtAltitudeCurve.Evaluate(altitudeFeet);
        }

        public static float SpeedOfSoundKtAtAltitudeMeters(float altitudeMeters)
        {
            return machAtAltitudeCurve.Evaluate(altitudeMeters * Units.MetersToFeet);
        }

        /// <summary>
        /// For example, 500 kt at sea level is 500 / 661, about Mach 0.756.
        /// </summary>
        public static float GetMachAtAltitudeMeters(float speedKnots, float altitudeMeters)
        {
            // 1 knot = 0.514444 m/s
            return speedKnots / machAtAltitudeCurve.Evaluate(altitudeMeters * Units.MetersToFeet);
        }

        //https://en.wikipedia.org/wiki/U.S._Standard_Atmosphere#Overview
        public static float DensityAtAltitudeFeet(float feet)
        {
            // 1 ft = 0.3048 m
            return densityAtAltitude.Evaluate(feet * Units.FeetToMeters);
        }

        public static float DensityAtAltitudeMeters(float meters)
        {
            return densityAtAltitude.Evaluate(meters);
        }
        
        public static readonly float kAirDensityAtSeaLevel;

        /// <summary>
        /// Ratio to sea-level density; 5000 ft is about 1524 m, which gives roughly 0.86.
        /// </summary>
        public static float DensityAtAltitudeFeetNormalized(float feet)
        {
            return DensityAtAltitudeFeet(feet) / kAirDensityAtSeaLevel;
        }

        public static float DensityAtAltitudeMetersNormalized(float meters)
        {
            return DensityAtAltitudeMeters(meters) / kAirDensityAtSeaLevel;
        }

        /// <summary>
        /// Returns the table factor directly, for example 0.8515 at 10000 ft.
        /// </summary>
        public static float TASToIASAtAltitudeMeters(float meters)
        {
            return trueToIndicatedAtAltitudeCurve.Evaluate(meters * Units.MetersToFeet);
        }

        public static float TASToIASAtAltitudeFeet(float feet)
        {
            return trueToIndicatedAtAltitudeCurve.Evaluate(feet);
        }

        /// <summary>
        /// Reciprocal of the same table, so at 3048 m (10000 ft) indicated speed is multiplied by
        /// about 1.174 to get true speed.
        /// </summary>
        public static float IASToTASAtAltitudeMeters(float meters)
        {
            return 1 / trueToIndicatedAtAltitudeCurve.Evaluate(meters * Units.MetersToFeet);
        }
    }
}
