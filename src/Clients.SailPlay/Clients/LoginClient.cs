/*
 * Obtains the access token for the loyalty service by posting the configured department id,
 * department key and PIN code to the login path. The constructor builds one RestClient for the
 * configured server, and its HTTP pipeline passes through MonitoringMessageHandler, so every
 * request it sends is reported to the processing service. Login checks the configuration first,
 * runs the request through CachedExecute keyed by those three settings, and drops the cached entry
 * when the result is a failure. Failures come back as a response with ErrorException set rather
 * than as thrown exceptions.
 */
using RestSharp;

using System;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;

using Clients.SailPlay.Extensions;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.RequestBody;
using Clients.SailPlay.ResponceContent;

using Serilog;
using LazyCache;

using Clients.General.Enums;
using Clients.General.Extensions;
using Clients.General.Settings;

using LazyCache.Providers;
using Newtonsoft.Json;
using RestSharp.Serializers.NewtonsoftJson;
using TerminalMonitoring.Sdk.Interfaces;
using Clients.SailPlay.DelegatingHandler;

namespace Clients.SailPlay.Clients
{
    public class LoginClient : ILoginClient
    {
        /// <summary>
        /// Авторизация на основе Pin-кода для кассовых помощников.
        /// Отправь Pin-код, чтобы получить токен доступа к методам
        /// других клиентов.
        /// </summary>
        private const string UriPathForLogin = "api/v2/login/";
        
        public LoginClient(SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache,
            IRequestItemProcessingService processingService)
        {
            SailPlayConfig = sailPlayConfig;

            Logger = logger;

            AppCache = appCache;

            // This is a process-wide static setting, so turning off Nagle's algorithm here affects
            // every ServicePoint-based connection in the process, not just this client.
            ServicePointManager.UseNagleAlgorithm = false;

            // MaxTimeout is 30 seconds in milliseconds (30000), and at most one redirect is
            // followed. ConfigureMessageHandler wraps the handler RestSharp creates, and setting
            // InnerHandler in the initializer replaces the HttpClientHandler that the
            // MonitoringMessageHandler constructor installs.
            var restClientOptions = new RestClientOptions
            {
                BaseUrl = new Uri(SailPlayConfig.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 1,
                ConfigureMessageHandler = (item) => new MonitoringMessageHandler(logger, processingService) { InnerHandler = item }
            };

            RestClient = new RestClient(restClientOptions);
            // Requests and responses through this client are serialized with Newtonsoft.Json,
            // which matches the JsonProperty attributes on the response models.
            RestClient.UseNewtonsoftJson();
        }
        
        /// <summary>
        /// Получить или обновить токен доступа к методам бонусной системы.
        /// </summary>
        /// <returns></returns>
        public RestResponse<LoginResponceContent> Login()
        {
            try
            {
                // A blank or "0" id, key or PIN fails IsValid. The request is then never sent, and
                // the AuthenticationException is only returned, never thrown or logged.
                if (SailPlayConfig.IsValid() is not true)
                {
                    return new RestResponse<LoginResponceContent>
                    {
                        ErrorException = new AuthenticationException("Plugin is not configured"),
                        ErrorMessage = "Plugin is not configured"
                    };
                }

                var authParams = new LoginRequestBody(SailPlayConfig.StoreDepartmentId,
                    SailPlayConfig.StoreDepartmentKey,
                    SailPlayConfig.PinCode);

                // The body is the string form of LoginRequestBody, sent as is with the
                // form-urlencoded content type.
                var request = new RestRequest(UriPathForLogin, Method.Post)
                    .AddHeader("accept", "application/json")
                    .AddHeader("content-type", "application/x-www-form-urlencoded")
                    .AddParameter("application/x-www-form-urlencoded", authParams.ToString(), ParameterType.RequestBody);

                // Passes the cache, a 12-hour span and the key from GetLoginKey. The same three
                // settings therefore share one entry, while changed settings get a new key.
                var response = RestClient.CachedExecute<LoginResponceContent>(
                    request,
                    Logger,
                    AppCache,
                    TimeSpan.FromHours(12),
                    GetLoginKey(),
                    new LoggingSettings { LoggingFormat = LoggingType.ShortFormat, SentryHandling = HandlingType.OnlyException });
                
                // A null response, a body whose Status is Error, or a non-success HTTP code all
                // count as failure. Removing the entry stops a later Login from getting this
                // failed result back from AppCache.
                if (response is null || response.Data?.Status is Enums.ResponceStatus.Error ||
                    response.IsSuccessStatusCode is false)
                {
                    AppCache.Remove(GetLoginKey());
                }

                return response;
            }
            catch (Exception exception)
            {
                // Here the exception is logged directly at Error level, whatever its type.
                Logger.Error(exception, "Authorization request failed with error: {ErrorMessage}", exception.Message);

                return new RestResponse<LoginResponceContent>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
        }
        
        /// <summary>
        /// Built from the same three values that go into the request body, so editing any of them
        /// in SailPlayConfig points Login at a different entry.
        /// </summary>
        private string GetLoginKey()
        {
            return $"login-{SailPlayConfig.StoreDepartmentId}-{SailPlayConfig.StoreDepartmentKey}-{SailPlayConfig.PinCode}";
        }

        /// <summary>
        /// Клиент, выполняющий запросы
        /// </summary>
        public RestClient RestClient { get; private set; }

        /// <summary>
        /// Настройки бонусной системы
        /// </summary>
        public SailPlayConfig SailPlayConfig { get; private set; }

        /// <summary>
        /// Логгер, позволяющий подробно фиксировать работу методов
        /// </summary>
        public ILogger Logger { get; }

        /// <summary>
        /// Кэшер приложения
        /// </summary>
        public IAppCache AppCache { get; }
    }
}
