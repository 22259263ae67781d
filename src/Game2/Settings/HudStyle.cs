/*
 * HUD style setting with two values; default(HudStyle) is HMD, not Fixed.
 */
namespace Falcon.Game2.Settings
{
    public enum HudStyle
    {
        HMD,
        Fixed
    }
}
