/*
 * Pilot G-force setting: Disabled, Reduced, or Full; default is Disabled.
 */
namespace Falcon.Game2.Settings
{
    public enum GForcesPilot
    {
        Disabled,
        Reduced,
        Full
    }
}
