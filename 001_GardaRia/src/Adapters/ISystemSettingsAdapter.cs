/*
 * Opens the app's settings, returning a bool for the outcome.
 */
namespace GardaRia.Adapters
{
    public interface ISystemSettingsAdapter
    {
        bool OpenAppSettings();
    }
}
