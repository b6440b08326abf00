/*
 * Formats a log entry as one pipe-separated line: local time, upper-case level, app version,
 * thread, optional user and session, and logger name. Then come the message and, after an arrow,
 * any exception.
 */
using System;
using System.Text;
using GardaRia.Adapters;
using GardaRia.Services.Configurations;
using MetroLog;
using MetroLog.Layouts;

namespace GardaRia.Logging
{
    public class SinglelineMetroLogLayout : Layout
    {
        private const char LogSeparator = '|';

        /// <summary>
        /// HH is the 24-hour clock; the quoted UTC is literal text placed before the zzz offset,
        /// giving for example UTC+02:00.
        /// </summary>
        public static readonly string DateTimeFormatter = "yyyy-MM-dd HH:mm:ss \"UTC\"zzz";
        private readonly IConfigurationProvider _configProvider;
        private readonly ISettingsAdapter _settingsAdapter;
        private string _appVersion;

        public SinglelineMetroLogLayout(
            IConfigurationProvider configProvider,
            IAppInfoAdapter appInfoAdapter,
            ISettingsAdapter settingsAdapter)
        {
            _configProvider = configProvider;
            // Built once, as "<Version> (<VersionCode>)"; the adapter itself is not kept.
            _appVersion = $"{appInfoAdapter.Version} ({appInfoAdapter.VersionCode})";
            _settingsAdapter = settingsAdapter;
        }

        public override string GetFormattedString(LogWriteContext context, LogEventInfo info)
        {
            var builder = new StringBuilder();

            builder.Append(info.TimeStamp.LocalDateTime.ToString(DateTimeFormatter)).Append(LogSeparator);
            // An Error entry, for example, gives "ERROR".
            builder.Append(info.Level.ToString().ToUpper()).Append(LogSeparator);
            builder.Append("App=").Append(_appVersion).Append(LogSeparator);
            builder.Append("Thread=").Append(Environment.CurrentManagedThreadId).Append(LogSeparator);

            // UserId and SessionCode are read on every entry, so changes show up at once; a null
            // value omits the whole field along with its separator.
            var userId = _configProvider.UserId;
            if (userId != null)
            {
                builder.Append("UserId=").Append(userId).Append(LogSeparator);
            }

            var sessionCode = _settingsAdapter.SessionCode;
            if (sessionCode != null)
            {
                builder.Append("Session=").Append(sessionCode).Append(LogSeparator);
            }

            builder.Append(info.Logger).Append(LogSeparator);
            builder.Append(info.Message);

            if (info.Exception != null)
            {
                builder.Append(" --> ");
                builder.Append(info.Exception);
            }

            return builder.ToString();
        }
    }
}
