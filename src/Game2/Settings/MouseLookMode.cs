/*
 * Four mouse look modes: Disabled, Hold, Toggle, and Always.
 */
namespace Falcon.Game2.Settings
{
    public enum MouseLookMode
    {
        Disabled,
        Hold,
        Toggle,
        Always
    }
}
