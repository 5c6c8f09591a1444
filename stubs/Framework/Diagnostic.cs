// Stand-in for the maker's Framework library: the logging interfaces, the log entry and the
// event the event-logging service takes.

using System;

namespace Framework.Interfaces.Diagnostic
{
    /// <summary>
    /// The level of a log entry.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Error
    }

    /// <summary>
    /// Takes log entries from a LoggerClient.
    /// </summary>
    public interface ILogger
    {
        void Log(LogEntry entry);
    }

    /// <summary>
    /// Records events.
    /// </summary>
    public interface IEventLoggingService
    {
        void Log(LogEvent logEvent);
    }

    /// <summary>
    /// One entry written by a LoggerClient.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(DateTime time, LogLevel level, string source, string message)
        {
            Time = time;
            Level = level;
            Source = source;
            Message = message;
        }

        public DateTime Time { get; private set; }

        public LogLevel Level { get; private set; }

        public string Source { get; private set; }

        public string Message { get; private set; }

        public LogEvent ToLogEvent()
        {
            return new LogEvent { Time = Time, Level = Level, Source = Source, Message = Message };
        }
    }

    /// <summary>
    /// One event for the event-logging service.
    /// </summary>
    public class LogEvent
    {
        public DateTime Time { get; set; }

        public LogLevel Level { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }
    }
}
