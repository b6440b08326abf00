/*
 * A MetroLog synchronous target that prints formatted entries to the console when its injected
 * strategy approves them. It exposes its configuration and a privacy state to that strategy
 * through IDynamicTarget.
 */
using System;
using GardaRia.Adapters;
using GardaRia.Services.Configurations;
using MetroLog;
using MetroLog.Layouts;
using MetroLog.Targets;

namespace GardaRia.Logging
{
    public class DebugTarget : SyncTarget, IDynamicTarget
    {
        private readonly IConfigurationProvider _configProvider;
        private readonly IPrivacyState _privacyState;
        private readonly ILogLevelStrategy _strategy;

        public IConfigurationProvider ConfigProvider => _configProvider;

        public IPrivacyState PrivacyState => _privacyState;

        public DebugTarget(Layout layout, ILogLevelStrategy strategy, IConfigurationProvider configProvider)
            : base(layout)
        {
            // configProvider is not null-checked, so the strategy may see a null ConfigProvider.
            _configProvider = configProvider;
            // Always a DebugPrivacyState, so the strategy sees tracking as allowed.
            _privacyState = new DebugPrivacyState();
            _strategy = strategy ?? throw new ArgumentNullException(nameof(strategy));
        }

        protected override void Write(LogWriteContext context, LogEventInfo entry)
        {
            if (_strategy.ShouldWrite(this, entry))
            {
                var text = Layout.GetFormattedString(context, entry);
                Console.WriteLine(text);
            }
        }

        public class DebugPrivacyState : IPrivacyState
        {
            public bool TrackingAllowed
            {
                get => true;
                // Writes are ignored, so TrackingAllowed stays true.
                set { }
            }
        }
    }
}
