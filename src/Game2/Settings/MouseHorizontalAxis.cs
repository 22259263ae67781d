/*
 * Chooses which axis horizontal mouse movement drives: roll or yaw.
 */
namespace Falcon.Game2.Settings
{
    public enum MouseHorizontalAxis
    {
        Roll,
        Yaw
    }
}
