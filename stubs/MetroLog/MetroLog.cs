// Stand-in for MetroLog, which no package registry serves here: loggers hand each entry to the
// targets configured for its level. The format overloads take (string, object, params object[])
// so that Error("...", null) binds to the Exception overload.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MetroLog.Layouts;
using MetroLog.Targets;
using Newtonsoft.Json;

namespace MetroLog
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    /// <summary>
    /// MetroLog's ILogger also has Trace and Fatal methods, format overloads for every level and
    /// level-check properties; this stub declares only these seven members, so calls to the others
    /// will not compile against it.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message, Exception ex = null);
        void Debug(string message, object arg0, params object[] ps);
        void Info(string message, Exception ex = null);
        void Warn(string message, Exception ex = null);
        void Warn(string message, object arg0, params object[] ps);
        void Error(string message, Exception ex = null);
        void Error(string message, object arg0, params object[] ps);
    }

    public interface ILogManager
    {
        ILogger GetLogger<T>();
    }

    public class LogEventInfo
    {
        public LogEventInfo(LogLevel level, string logger, string message, Exception exception)
        {
            Level = level;
            Logger = logger;
            Message = message;
            Exception = exception;
            TimeStamp = DateTimeOffset.Now;
        }

        public LogLevel Level { get; }
        public DateTimeOffset TimeStamp { get; }
        public string Logger { get; }
        public string Message { get; }
        public Exception Exception { get; }
    }

    public class LoggingEnvironment
    {
        public Guid SessionId { get; } = Guid.NewGuid();
        public DateTimeOffset SessionStartUtc { get; } = DateTimeOffset.UtcNow;
        public string MachineName { get; } = System.Environment.MachineName;

        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    public class LogWriteContext
    {
        internal LogWriteContext(LoggingEnvironment environment)
        {
            Environment = environment;
        }

        public LoggingEnvironment Environment { get; }
    }

    /// <summary>
    /// The targets and the level range each one takes.
    /// </summary>
    public class LoggingConfiguration
    {
        private readonly List<(LogLevel Min, LogLevel Max, Target Target)> _bindings = new List<(LogLevel, LogLevel, Target)>();

        public void AddTarget(LogLevel minLevel, LogLevel maxLevel, Target target)
        {
            lock (_bindings)
            {
                _bindings.Add((minLevel, maxLevel, target));
            }
        }

        /// <summary>
        /// Not MetroLog's: the phone program starts each app process without the last one's targets.
        /// </summary>
        public void RemoveAllTargets()
        {
            lock (_bindings)
            {
                _bindings.Clear();
            }
        }

        internal IReadOnlyList<Target> GetTargets(LogLevel level)
        {
            lock (_bindings)
            {
                return _bindings.Where(b => level >= b.Min && level <= b.Max).Select(b => b.Target).ToList();
            }
        }
    }

    public static class LogManagerFactory
    {
        public static LoggingConfiguration DefaultConfiguration { get; } = new LoggingConfiguration();

        public static ILogManager DefaultLogManager { get; } = new LogManager(DefaultConfiguration);
    }

    internal class LogManager : ILogManager
    {
        private readonly LoggingConfiguration _configuration;
        private readonly LogWriteContext _context = new LogWriteContext(new LoggingEnvironment());

        public LogManager(LoggingConfiguration configuration)
        {
            _configuration = configuration;
        }

        public ILogger GetLogger<T>() => new Logger(typeof(T).Name, this);

        internal void Write(LogEventInfo entry)
        {
            foreach (var target in _configuration.GetTargets(entry.Level))
            {
                try
                {
                    target.WriteEntry(_context, entry);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"MetroLog target {target.GetType().Name} failed: {ex.Message}");
                }
            }
        }
    }

    internal class Logger : ILogger
    {
        private readonly LogManager _manager;

        public Logger(string name, LogManager manager)
        {
            Name = name;
            _manager = manager;
        }

        public string Name { get; }

        public void Debug(string message, Exception ex = null) => Log(LogLevel.Debug, message, ex);
        public void Debug(string message, object arg0, params object[] ps) => LogFormat(LogLevel.Debug, message, arg0, ps);
        public void Info(string message, Exception ex = null) => Log(LogLevel.Info, message, ex);
        public void Warn(string message, Exception ex = null) => Log(LogLevel.Warn, message, ex);
        public void Warn(string message, object arg0, params object[] ps) => LogFormat(LogLevel.Warn, message, arg0, ps);
        public void Error(string message, Exception ex = null) => Log(LogLevel.Error, message, ex);
        public void Error(string message, object arg0, params object[] ps) => LogFormat(LogLevel.Error, message, arg0, ps);

        private void Log(LogLevel level, string message, Exception ex)
        {
            _manager.Write(new LogEventInfo(level, Name, message, ex));
        }

        private void LogFormat(LogLevel level, string message, object arg0, object[] ps)
        {
            var args = new[] { arg0 }.Concat(ps ?? new object[] { null }).ToArray();
            string text;

            try
            {
                text = string.Format(CultureInfo.InvariantCulture, message ?? string.Empty, args);
            }
            catch (FormatException)
            {
                text = message;
            }

            Log(level, text, args.OfType<Exception>().FirstOrDefault());
        }
    }
}

namespace MetroLog.Layouts
{
    public abstract class Layout
    {
        public abstract string GetFormattedString(LogWriteContext context, LogEventInfo info);
    }
}

namespace MetroLog.Targets
{
    public abstract class Target
    {
        protected Target(Layout layout)
        {
            Layout = layout;
        }

        public Layout Layout { get; }

        internal abstract void WriteEntry(LogWriteContext context, LogEventInfo entry);
    }

    /// <summary>
    /// A target that writes each entry on the logging thread.
    /// </summary>
    public abstract class SyncTarget : Target
    {
        protected SyncTarget(Layout layout)
            : base(layout)
        {
        }

        internal override void WriteEntry(LogWriteContext context, LogEventInfo entry)
        {
            lock (this)
            {
                Write(context, entry);
            }
        }

        protected abstract void Write(LogWriteContext context, LogEventInfo entry);
    }
}
