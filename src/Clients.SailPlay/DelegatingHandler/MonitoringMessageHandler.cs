/*
 * Sits in the HTTP pipeline of the loyalty-service RestClient and reports every request to the
 * monitoring processing service as a RequestItem. It times the call, forwards it to the inner
 * handler, and reads the body to see whether the service answered with an error status. Exactly
 * one item is recorded per request. When sending fails, the item holds the exception's type and
 * message and the exception is rethrown; otherwise it holds the HTTP status code and any service
 * error.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Newtonsoft.Json;
using Serilog;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalMonitoring.Sdk.Models;

namespace Clients.SailPlay.DelegatingHandler
{
    public class MonitoringMessageHandler : System.Net.Http.DelegatingHandler
    {
        private readonly ILogger _logger;
        private readonly IRequestItemProcessingService _processingService;
        
        public MonitoringMessageHandler(ILogger logger, IRequestItemProcessingService processingService)
        {
            _logger = logger;
            _processingService = processingService;
            
            // Default inner handler for when this handler is built on its own; an object
            // initializer that sets InnerHandler after construction replaces it.
            InnerHandler = new HttpClientHandler();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // The request date is taken before sending, while ResponseDate and TotalSeconds are
            // taken when the item is built, so they span the whole exchange including reading the
            // body.
            var requestDate = DateTimeOffset.UtcNow;
            
            BaseSailPlayResponceContent resultContent = null;
            
            HttpResponseMessage response;
            
            try
            {
                response = await base.SendAsync(request, cancellationToken);

                // ReadAsStringAsync buffers the content, so RestSharp can still read the body
                // after this handler returns the response.
                var content = response.Content?.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                if (!string.IsNullOrWhiteSpace(content))
                {
                    try
                    {
                        // Only Status and Message of the base content are used below; a body
                        // without an Error status leaves the exception fields empty.
                        resultContent = JsonConvert.DeserializeObject<BaseSailPlayResponceContent>(content);
                    }
                    catch (JsonException)
                    {
                        // Ответ не в формате SailPlay (например, HTML-страница ошибки): передаётся дальше как есть
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when sending or reading the body fails, so the item has no status code.
                // The bare throw then passes the original exception and stack on to the caller.
                _processingService.AcceptModel(
                    new RequestItem
                    {
                        Id = Guid.NewGuid(),
                        Host = request.RequestUri!.Host,
                        RequestDate = requestDate,
                        RequestMethod = request.Method.Method,
                        RequestPath = request.RequestUri.AbsolutePath,
                        TerminalId = Guid.Empty,
                        ResponseDate = DateTimeOffset.UtcNow,
                        TotalSeconds = stopwatch.Elapsed.TotalSeconds,
                        ResponseExceptionMessage = e.Message,
                        ResponseExceptionType = e.GetType().FullName
                    });

                throw;
            }
            
            _processingService.AcceptModel(
                new RequestItem
                {
                    Id = Guid.NewGuid(),
                    Host = request.RequestUri!.Host,
                    RequestDate = requestDate,
                    RequestMethod = request.Method.Method,
                    RequestPath = request.RequestUri.AbsolutePath,
                    TerminalId = Guid.Empty,
                    ResponseDate = DateTimeOffset.UtcNow,
                    TotalSeconds = stopwatch.Elapsed.TotalSeconds,
                    ResponseStatusCode = response.StatusCode.ToString(),
                    ResponseExceptionMessage = resultContent?.Status is ResponceStatus.Error
                        ? resultContent.Message
                        : null,
                    ResponseExceptionType = resultContent?.Status is ResponceStatus.Error
                        ? "SailPlayResponseException"
                        : null
                });

            return response;
        }
    }
}
