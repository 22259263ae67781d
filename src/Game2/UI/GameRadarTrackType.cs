/*
 * Three radar track kinds: aircraft, vehicle, and anti-air.
 */
namespace Falcon.Game2.UI
{
    public enum GameRadarTrackType
    {
        Aircraft,
        Vehicle,
        AntiAir
    }
}
