/*
 * Mouse control setting with Disabled and Enabled; the default value is Disabled.
 */
namespace Falcon.Game2.Settings
{
    public enum MouseControlMode
    {
        Disabled,
        Enabled
    }
}
