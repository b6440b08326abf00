using GardaRia.Adapters;
using GardaRia.Services.Configurations;
using InsightCore.Net;
using MetroLog;

namespace GardaRia.Logging
{
    public static class LoggingConfigurator
    {
        /// <summary>
        /// Puts the console and the hosted log service targets to work with the single-line
        /// layout, whose session code is the support ID users quote. Each target gets its own
        /// strategy, since a strategy keeps state; the strategies do the level filtering.
        /// </summary>
        public static void Configure(
            IConfigurationProvider configProvider,
            IPrivacyState privacyState,
            IAppInfoAdapter appInfoAdapter,
            ISettingsAdapter settingsAdapter,
            IAsyncLoggerConfig r7Config)
        {
            var layout = new SinglelineMetroLogLayout(configProvider, appInfoAdapter, settingsAdapter);
            var configuration = LogManagerFactory.DefaultConfiguration;

            configuration.AddTarget(LogLevel.Trace, LogLevel.Fatal,
                new DebugTarget(layout, new DefaultLogLevelStrategy(), configProvider));
            configuration.AddTarget(LogLevel.Trace, LogLevel.Fatal,
                new R7InsightTarget(layout, new DefaultLogLevelStrategy(), configProvider, privacyState, r7Config));
        }
    }
}
