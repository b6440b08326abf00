/*
 * Gives logging code a target's privacy state and configuration provider, both read-only.
 */
using GardaRia.Adapters;
using GardaRia.Services.Configurations;

namespace GardaRia.Logging
{
    public interface IDynamicTarget
    {
        IPrivacyState PrivacyState { get; }
        IConfigurationProvider ConfigProvider { get; }
    }
}
