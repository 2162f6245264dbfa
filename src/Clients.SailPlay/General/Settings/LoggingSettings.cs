/*
 * Chooses how RestClientExtensions.Log formats successes and ranks failures.
 */
using Clients.General.Enums;

namespace Clients.General.Settings
{
    public class LoggingSettings
    {
        public LoggingType LoggingFormat { get; set; }

        public HandlingType SentryHandling { get; set; }
    }
}
