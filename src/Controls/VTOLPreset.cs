/*
 * Four VTOL presets, Horizontal through Reverse, with values 0 to 3.
 */
namespace Falcon.Controls
{
    public enum VTOLPreset
    {
        Horizontal,
        Half,
        Full,
        Reverse
    }
}
