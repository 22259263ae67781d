/*
 * Fuel setting with three values: Disabled, Half, and Full.
 */
namespace Falcon.Game2.Settings
{
    public enum Fuel
    {
        Disabled,
        Half,
        Full
    }
}
