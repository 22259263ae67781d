/*
 * Player damage setting: Disabled, Reduced, or Full; default is Disabled.
 */
namespace Falcon.Game2.Settings
{
    public enum PlayerDamage
    {
        Disabled,
        Reduced,
        Full
    }
}
