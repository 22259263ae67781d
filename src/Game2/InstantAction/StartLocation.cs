/*
 * Three start locations: in the air, on the runway, or on the ramp.
 */
namespace Falcon.Game2.InstantAction
{
    public enum StartLocation
    {
        Air,
        Runway,
        Ramp
    }
}
