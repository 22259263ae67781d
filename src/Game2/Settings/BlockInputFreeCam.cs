/*
 * Two-state setting, Disabled (0) or Enabled (1), for blocking input in free camera.
 */
namespace Falcon.Game2.Settings
{
    public enum BlockInputFreeCam
    {
        Disabled,
        Enabled
    }
}
