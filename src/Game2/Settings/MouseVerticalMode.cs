/*
 * Vertical mouse input mode: Momentary or Continuous; Momentary is value 0.
 */
namespace Falcon.Game2.Settings
{
    public enum MouseVerticalMode
    {
        Momentary,
        Continuous
    }
}
