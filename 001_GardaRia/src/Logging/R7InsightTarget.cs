/*
 * A MetroLog synchronous target that forwards formatted entries to an InsightCore AsyncLogger when
 * the injected strategy approves them. The logger is configured once in the constructor from an
 * IAsyncLoggerConfig, so later changes to that config are not seen. The configuration provider and
 * privacy state are exposed for the strategy to consult.
 */
using System;
using GardaRia.Adapters;
using GardaRia.Services.Configurations;
using InsightCore.Net;
using MetroLog;
using MetroLog.Layouts;
using MetroLog.Targets;

namespace GardaRia.Logging
{
    public class R7InsightTarget : SyncTarget, IDynamicTarget
    {
        private readonly IConfigurationProvider _configProvider;
        private readonly IPrivacyState _privacyState;
        private readonly ILogLevelStrategy _strategy;
        private readonly AsyncLogger _r7Logger;

        public R7InsightTarget(
            Layout layout,
            ILogLevelStrategy strategy,
            IConfigurationProvider configProvider,
            IPrivacyState privacyState,
            IAsyncLoggerConfig r7Config)
            : base(layout)
        {
            // Every dependency besides the layout is required, unlike DebugTarget, whose provider
            // may be null.
            _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
            _privacyState = privacyState ?? throw new ArgumentNullException(nameof(privacyState));
            _strategy = strategy ?? throw new ArgumentNullException(nameof(strategy));

            if (r7Config == null)
            {
                throw new ArgumentNullException(nameof(r7Config));
            }

            // Each config value is read once and copied onto the logger. With R7InsightConfig as
            // the base, a Token that is not overridden throws here, before any other setter runs.
            _r7Logger = new AsyncLogger();
            _r7Logger.setToken(r7Config.Token);
            _r7Logger.setDebug(r7Config.Debug);
            _r7Logger.setUseSsl(r7Config.UseSsl);
            _r7Logger.setIsUsingDataHub(r7Config.IsUsingDataHub);
            _r7Logger.setDataHubAddr(r7Config.DataHubAddress);
            _r7Logger.setDataHubPort(r7Config.DataHubPort);
            _r7Logger.setUseHostName(r7Config.LogHostname);
            _r7Logger.setHostName(r7Config.HostName);
            _r7Logger.setLogID(r7Config.LogID);
            _r7Logger.setRegion(r7Config.Region);
        }

        public IPrivacyState PrivacyState => _privacyState;

        public IConfigurationProvider ConfigProvider => _configProvider;

        protected override void Write(LogWriteContext context, LogEventInfo entry)
        {
            // Only approved entries are formatted, so rejected ones cost no layout work.
            if (_strategy.ShouldWrite(this, entry))
            {
                var text = Layout.GetFormattedString(context, entry);
                _r7Logger.AddLine(text);
            }
        }
    }
}
