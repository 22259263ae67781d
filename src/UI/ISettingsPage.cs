/*
 * Settings pages implement ResetToDefaults to restore their default values.
 */
namespace Falcon.UI
{
    public interface ISettingsPage
    {
        void ResetToDefaults();
    }
}
