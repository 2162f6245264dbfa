// Stand-in for TerminalMonitoring.Sdk, the maker's monitoring SDK (not served by any registry):
// the service that takes each request item; this one writes it to the log.
using Serilog;
using TerminalMonitoring.Sdk.Models;

namespace TerminalMonitoring.Sdk.Interfaces
{
    public interface IRequestItemProcessingService
    {
        void AcceptModel(RequestItem item);
    }
}

namespace TerminalMonitoring.Sdk.Services
{
    public class LoggingRequestItemProcessingService : Interfaces.IRequestItemProcessingService
    {
        private readonly ILogger _logger;

        public LoggingRequestItemProcessingService(ILogger logger)
        {
            _logger = logger;
        }

        public void AcceptModel(RequestItem item)
        {
            _logger.Debug("Request {RequestMethod} {Host}{RequestPath}: {ResponseStatusCode} {ResponseExceptionType} {ResponseExceptionMessage} in {TotalSeconds} s",
                item.RequestMethod, item.Host, item.RequestPath, item.ResponseStatusCode, item.ResponseExceptionType, item.ResponseExceptionMessage, item.TotalSeconds);
        }
    }
}
