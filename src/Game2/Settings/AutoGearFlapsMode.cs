/*
 * Automatic gear and flaps setting: disabled, lower only, raise only, or both.
 */
namespace Falcon.Game2.Settings
{
    public enum AutoGearFlapsMode
    {
        Disabled,
        Lower,
        Raise,
        Both
    }
}
