using MetroLog;

namespace GardaRia.Logging
{
    /// <summary>
    /// Decides per target whether an entry is logged. Holds state, so one instance shared between
    /// targets shares that state.
    /// </summary>
    public class DefaultLogLevelStrategy : ILogLevelStrategy
    {
        private bool _logAllLevels;

        public bool ShouldWrite(IDynamicTarget target, LogEventInfo entry)
        {
            // Nothing is written unless tracking is allowed or logging is enabled in the
            // configuration.
            if (target?.PrivacyState?.TrackingAllowed == true
                || target?.ConfigProvider?.IsLoggingEnabled == true)
            {
                // Once any Error or higher entry passes the gate, every later entry of any level
                // is written, for the life of this instance.
                _logAllLevels = _logAllLevels || entry.Level >= LogLevel.Error;
                // Before that, only entries between LogLevelMin and LogLevelMax, both inclusive,
                // are written; a target without a configuration has no bounds.
                return _logAllLevels
                    || target.ConfigProvider == null
                    || (entry.Level >= target.ConfigProvider.LogLevelMin
                    && entry.Level <= target.ConfigProvider.LogLevelMax);
            }

            return false;
        }
    }
}
