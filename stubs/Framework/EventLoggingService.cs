// Stand-in for the maker's event-logging server: records each event as one line through
// System.Diagnostics.Trace, so the host's configured trace listeners decide where it goes.

using System.Diagnostics;
using System.Globalization;
using Framework.Common.Factory;
using Framework.Interfaces.Diagnostic;

namespace Framework.Common.Diagnostic
{
    /// <summary>
    /// Writes each event with its time, level, source and text to Trace.
    /// </summary>
    [FactoryProductionTarget(typeof(IEventLoggingService), Lifetime = FactoryTargetLifetime.Singleton)]
    public class EventLoggingService : IEventLoggingService
    {
        public void Log(LogEvent logEvent)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", logEvent.Time, logEvent.Level, logEvent.Source, logEvent.Message));
            Trace.Flush();
        }
    }
}
