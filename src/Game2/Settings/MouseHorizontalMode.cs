/*
 * Horizontal mouse input mode: Momentary or Continuous; Momentary is value 0.
 */
namespace Falcon.Game2.Settings
{
    public enum MouseHorizontalMode
    {
        Momentary,
        Continuous
    }
}
