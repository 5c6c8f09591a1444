// Stand-in for the maker's Framework library: the client that applications log through; it
// hands each entry to the ILogger that ServiceFactory resolves.

using System;
using System.Globalization;
using Framework.Common.Factory;
using Framework.Interfaces.Diagnostic;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Writes log entries of one source to the resolved ILogger.
    /// </summary>
    public class LoggerClient
    {
        private readonly string _source;

        public LoggerClient(string source)
        {
            _source = source;
        }

        public void LogDebug(object sender, string message)
        {
            Log(LogLevel.Debug, message);
        }

        public void LogError(object sender, string format, params object[] args)
        {
            Log(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        private void Log(LogLevel level, string message)
        {
            new ServiceFactory().ResolveService<ILogger>().Log(new LogEntry(DateTime.Now, level, _source, message));
        }
    }
}
