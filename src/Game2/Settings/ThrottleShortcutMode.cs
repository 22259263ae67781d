/*
 * Throttle shortcut setting: disabled, idle only, max only, or both.
 */
namespace Falcon.Game2.Settings
{
    public enum ThrottleShortcutMode
    {
        Disabled,
        IdleOnly,
        MaxOnly,
        Both
    }
}
