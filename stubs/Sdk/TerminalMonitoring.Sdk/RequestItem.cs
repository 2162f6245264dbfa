// Stand-in for TerminalMonitoring.Sdk, the maker's monitoring SDK (not served by any registry):
// the request item that MonitoringMessageHandler hands on for each request.
using System;

namespace TerminalMonitoring.Sdk.Models
{
    public class RequestItem
    {
        public Guid Id { get; set; }

        public Guid TerminalId { get; set; }

        public string Host { get; set; }

        public string RequestMethod { get; set; }

        public string RequestPath { get; set; }

        public DateTimeOffset RequestDate { get; set; }

        public DateTimeOffset ResponseDate { get; set; }

        public double TotalSeconds { get; set; }

        public string ResponseStatusCode { get; set; }

        public string ResponseExceptionMessage { get; set; }

        public string ResponseExceptionType { get; set; }
    }
}
