/*
 * Sends log entries to a remote event logging service, which is resolved on first use.
 */
using Framework.Common.ClientServices;
using Framework.Interfaces.Diagnostic;
using Framework.Common.Factory;

namespace Reporting.Utilities
{
    [FactoryProductionTarget(typeof(ILogger), Lifetime = FactoryTargetLifetime.Singleton)]
    public class RemoteLogger : ILogger
    {
        private static IEventLoggingService _logger;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public void Log(LogEntry entry)
        {
            // Resolved on the first call and cached in the static field, which all instances
            // share.
            _logger = _logger ?? new ServiceFactory().ResolveService<IEventLoggingService>();

            // Null entries are silently ignored, but only after the service has been resolved.
            if (entry != null)
                _logger.Log(entry.ToLogEvent());
        }
    }
}
