/*
 * Input behavior choice: act while held, or toggle on each press.
 */
namespace Falcon.Game2.Settings
{
    public enum HoldToggle
    {
        Hold,
        Toggle
    }
}
