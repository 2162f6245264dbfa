/*
 * Wraps RestSharp's async execution in blocking calls that log every response; the caching and
 * retrying variants both go through the logging Execute. CachedExecute keys on base URL, method,
 * resource and parameters, and keeps only successful responses until expiry. SafeExecute repeats
 * the call through Retry while the transport did not complete or the status is 5xx. Log picks its
 * output from LoggingSettings: exceptions always as errors, other failures as error or warning,
 * successes in one of four formats. The token is masked wherever parameters are printed.
 */
using System;
using System.Linq;
using System.Threading;
using Clients.General.Enums;
using Clients.General.Settings;
using LazyCache;
using RestSharp;
using Serilog;

namespace Clients.General.Extensions
{
    /// <summary>
    /// Синхронное выполнение запросов с записью в лог, кэшированием и повторными попытками
    /// </summary>
    public static class RestClientExtensions
    {
        /// <summary>
        /// Выполняет запрос и записывает его в лог
        /// </summary>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger, LoggingSettings settings)
        {
            // Blocks the calling thread until the async call has finished.
            var response = client.ExecuteAsync<T>(request).GetAwaiter().GetResult();
            Log(client, request, response, logger, settings);
            return response;
        }

        /// <summary>
        /// Выполняет запрос и записывает его в лог
        /// </summary>
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger, LoggingSettings settings)
        {
            var response = client.ExecuteAsync(request).GetAwaiter().GetResult();
            Log(client, request, response, logger, settings);
            return response;
        }

        /// <summary>
        /// Отвечает из кэша, если тот же запрос уже выполнялся успешно за время <paramref name="expires"/>
        /// </summary>
        /// <param name="cacheKey">Ключ кэша; без него ключ составляется из ресурса и параметров запроса</param>
        public static RestResponse<T> CachedExecute<T>(this RestClient client, RestRequest request, ILogger logger, IAppCache appCache,
            TimeSpan expires, string cacheKey = null, LoggingSettings loggingSettings = null)
        {
            cacheKey ??= $"{client.Options.BaseUrl}{request.Method}:{request.Resource}?{JoinParameters(request)}";

            // A hit returns the stored response without running the request or logging it again.
            if (appCache.TryGetValue<RestResponse<T>>(cacheKey, out var cached))
            {
                return cached;
            }

            var response = client.Execute<T>(request, logger, loggingSettings);
            // Only successful responses are stored, so an error is asked for again on the next
            // call instead of being replayed until expiry.
            if (response.IsSuccessful)
            {
                appCache.Add(cacheKey, response, DateTimeOffset.Now.Add(expires));
            }

            return response;
        }

        /// <summary>
        /// Выполняет запрос до <paramref name="retryCount"/> раз, пока нет ответа или сервер отвечает ошибкой 5xx
        /// </summary>
        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger, int retryCount, int sleepSeconds, LoggingSettings settings)
        {
            return Retry(() => client.Execute<T>(request, logger, settings), logger, retryCount, sleepSeconds);
        }

        /// <summary>
        /// Выполняет запрос до <paramref name="retryCount"/> раз, пока нет ответа или сервер отвечает ошибкой 5xx
        /// </summary>
        public static RestResponse SafeExecute(this RestClient client, RestRequest request, ILogger logger, int retryCount, int sleepSeconds, LoggingSettings settings)
        {
            return Retry(() => client.Execute(request, logger, settings), logger, retryCount, sleepSeconds);
        }

        /// <summary>
        /// Attempt 1 always runs. With retryCount 3 and sleepSeconds 2, a request that keeps
        /// failing runs three times with two 2-second pauses, and the third response is returned as
        /// it is. A retryCount of 0 or 1 means a single attempt.
        /// </summary>
        private static TResponse Retry<TResponse>(Func<TResponse> execute, ILogger logger, int retryCount, int sleepSeconds)
            where TResponse : RestResponse
        {
            for (var attempt = 1; ; attempt++)
            {
                var response = execute();
                // && binds before ||. A completed call below 500 returns at once, 4xx included,
                // and the attempt limit is checked only after a call, so the last failure is
                // returned, not thrown.
                if (response.ResponseStatus == ResponseStatus.Completed && (int)response.StatusCode < 500 || attempt >= retryCount)
                {
                    return response;
                }

                // Falls back to the status code when the response has no error message.
                logger?.Warning("Attempt {Attempt} of {RetryCount} got no answer: {ErrorMessage}", attempt, retryCount, response.ErrorMessage ?? response.StatusCode.ToString());
                // Sleeps on the calling thread; no pause follows the last attempt, since it
                // returns above.
                Thread.Sleep(TimeSpan.FromSeconds(sleepSeconds));
            }
        }

        /// <summary>
        /// Renders parameters as name=value joined by &amp;, without escaping. The value of any
        /// parameter named token is replaced by ***, so it appears neither in cache keys nor in log
        /// lines.
        /// </summary>
        private static string JoinParameters(RestRequest request) =>
            string.Join("&", request.Parameters.Select(parameter => $"{parameter.Name}={(parameter.Name == "token" ? "***" : parameter.Value)}"));

        private static void Log(RestClient client, RestRequest request, RestResponse response, ILogger logger, LoggingSettings settings)
        {
            // A null logger turns logging off for this call.
            if (logger == null)
            {
                return;
            }

            // Missing settings mean each enum's first member: Full format and All handling.
            settings ??= new LoggingSettings();
            var resource = $"{client.Options.BaseUrl}{request.Resource}";

            // Any exception recorded on the response is logged as an error and ends logging here,
            // whatever the format.
            if (response.ErrorException != null)
            {
                logger.Error(response.ErrorException, "{Method} {Resource} failed: {ErrorMessage}", request.Method, resource, response.ErrorMessage);
                return;
            }

            // With OnlyException handling an unsuccessful status is only a warning; with All it is
            // an error. Either way the body is written.
            if (!response.IsSuccessful)
            {
                logger.Write(settings.SentryHandling == HandlingType.OnlyException ? Serilog.Events.LogEventLevel.Warning : Serilog.Events.LogEventLevel.Error,
                    "{Method} {Resource} answered {StatusCode}: {Content}", request.Method, resource, (int)response.StatusCode, response.Content);
                return;
            }

            // Full has no case of its own and falls to default, the only format that also prints
            // the parameters.
            switch (settings.LoggingFormat)
            {
                case LoggingType.ShortFormat:
                    logger.Information("{Method} {Resource} answered {StatusCode}", request.Method, resource, (int)response.StatusCode);
                    break;
                case LoggingType.OnlyResponce:
                    logger.Information("{Resource} answered {Content}", resource, response.Content);
                    break;
                case LoggingType.Console:
                    logger.Debug("{Method} {Resource} answered {StatusCode}: {Content}", request.Method, resource, (int)response.StatusCode, response.Content);
                    break;
                default:
                    logger.Information("{Method} {Resource} with {Parameters} answered {StatusCode}: {Content}", request.Method, resource,
                        JoinParameters(request), (int)response.StatusCode, response.Content);
                    break;
            }
        }
    }
}
