/*
 * Checks the standard atmosphere helpers against fixed reference values, then checks that air
 * density strictly falls from -1000 m to 25000 m and stops changing beyond the top of its table.
 */
using Falcon.Constants;
using Xunit;

namespace Falcon.Tests
{
    // The flight model, HUD speeds and audio read the standard atmosphere from these curves.
    public class AtmosphereTests
    {
        [Fact]
        public void StandardAtmosphereValuesAtTheirAltitudes()
        {
            Assert.Equal(1.225f, Atmosphere.kAirDensityAtSeaLevel, 3);
            Assert.Equal(0.7364f, Atmosphere.DensityAtAltitudeMeters(5000f), 3);
            Assert.Equal(1f, Atmosphere.GetMachAtAltitudeMeters(661f, 0f), 3);
            Assert.Equal(0.8515f, Atmosphere.TASToIASAtAltitudeFeet(10000f), 3);
        }

        [Fact]
        public void DensityFallsWithHeightAndClampsBeyondTheTable()
        {
            // Starting at float.MaxValue makes the first sample, at -1000 m, pass the strict
            // comparison, so every later sample must be below the one before it.
            float previous = float.MaxValue;
            for (float m = -1000f; m <= 25000f; m += 250f)
            {
                float density = Atmosphere.DensityAtAltitudeMeters(m);
                Assert.True(density < previous, $"density at {m} m");
                previous = density;
            }
            Assert.Equal(Atmosphere.DensityAtAltitudeMeters(25000f), Atmosphere.DensityAtAltitudeMeters(40000f));
        }
    }
}
