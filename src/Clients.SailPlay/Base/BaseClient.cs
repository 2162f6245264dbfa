/*
 * Holds the shared request pipeline for the API clients. The constructor builds one RestClient
 * from the config: base URL, a 30-second limit, an authenticator and a monitoring message handler.
 * Derived clients such as UserClient send their requests through the Execute and SafeExecute
 * wrappers. Each wrapper first checks SailPlayConfig.IsValid, and if that fails it returns an
 * error response without touching the network. Otherwise it picks the cached, plain or retrying
 * extension method, passing along the logger and, for cached calls, the cache given to the
 * constructor.
 */
using System;
using Clients.General.Enums;
using Clients.General.Extensions;
using Clients.General.Settings;
using Clients.SailPlay.DelegatingHandler;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using LazyCache;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using TerminalMonitoring.Sdk.Interfaces;

namespace Clients.SailPlay.Base
{
    /// <summary>
    /// Derived classes must pass every dependency to the constructor, because the properties are
    /// only set there.
    /// </summary>
    public abstract class BaseClient
    {
        /// <summary>
        /// Built once per instance in the constructor and reused for every request, so its options
        /// and authenticator apply to all calls.
        /// </summary>
        public RestClient RestClient { get; private set; }

        /// <summary>
        /// Checked with IsValid before each request; also supplies the base URL and, in UserClient,
        /// the store department id.
        /// </summary>
        public SailPlayConfig SailPlayConfig { get; private set; }

        public ILogger Logger { get; private set; }

        /// <summary>
        /// Only used by the cached branch of Execute.
        /// </summary>
        public IAppCache AppCache { get; private set; }

        #region Execute

        /// <summary>
        /// Функция отправляет запрос на выполнение
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="request">Запрос</param>
        /// <param name="expires">Время кэширования по быстрой ссылке</param>
        /// <param name="isCached">Следует ли кэшировать запрос</param>
        /// <returns></returns>
        protected RestResponse<TEntity> Execute<TEntity>(RestRequest request, TimeSpan? expires = null, bool isCached = false, LoggingType? loggingType = null) where TEntity : class
        {
            // A failed config check gives a synthetic response carrying an
            // AuthenticationException, so callers test ErrorException as they would for a network
            // failure.
            if (!SailPlayConfig.IsValid())
            {
                return new RestResponse<TEntity>
                {
                    ErrorException = new AuthenticationException("Plugin is not configured"),
                    ErrorMessage = "Plugin is not configured"
                };
            }

            // The cached path has no local catch, so an exception thrown in it reaches the caller;
            // every UserClient method that uses it wraps the call in its own catch.
            if (isCached)
            {
                // If expires or loggingType is omitted, the lifetime falls back to 15 minutes and
                // the format to ShortFormat. For example, GetUserAttributes passes 20 seconds and
                // so overrides the default.
                return RestClient.CachedExecute<TEntity>(
                    request,
                    Logger,
                    AppCache,
                    expires ?? TimeSpan.FromMinutes(15),
                    loggingSettings: new LoggingSettings
                    {
                        LoggingFormat = loggingType ?? LoggingType.ShortFormat
                    });
            }

            try
            {
                // A null loggingType becomes the enum's default value through GetValueOrDefault,
                // which may differ from the ShortFormat default used by the cached branch.
                return RestClient.Execute<TEntity>(request, Logger, new LoggingSettings()
                {
                    LoggingFormat = loggingType.GetValueOrDefault()
                });
            }
            catch (AuthenticationException ex)
            {
                // The caught AuthenticationException is turned into a failed response that carries
                // a new exception with the same message, so the caller gets a response object
                // instead of a throw.
                return new RestResponse<TEntity>
                {
                    ErrorException = new AuthenticationException(ex.Message),
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// Функция отправляет запрос на выполнение
        /// </summary>
        /// <param name="request">Запрос</param>
        /// <returns></returns>
        protected RestResponse Execute(RestRequest request)
        {
            // This overload has the same config guard as the generic one, but the body stays
            // undeserialized and there is no caching option.
            if (!SailPlayConfig.IsValid())
            {
                return new RestResponse
                {
                    ErrorException = new AuthenticationException("Plugin is not configured"),
                    ErrorMessage = "Plugin is not configured"
                };
            }

            try
            {
                // Passing default(LoggingSettings) hands null to the extension, so its own logging
                // default decides the format.
                return RestClient.Execute(request, Logger, default(LoggingSettings));
            }
            catch (AuthenticationException ex)
            {
                return new RestResponse
                {
                    ErrorException = new AuthenticationException(ex.Message),
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// Функция отправляет запрос на выполнение. В случае возникновения ошибки в работе сервиса осуществляется следующее количество попыток.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="request">Запрос</param>
        /// <param name="retryCount">Количество попыток</param>
        /// <param name="sleepSeconds">Время ожидания между попытками в секундах</param>
        /// <returns></returns>
        protected RestResponse<TEntity> SafeExecute<TEntity>(RestRequest request, int retryCount, TimeSpan sleepSeconds) where TEntity : class
        {
            // Unlike the other three wrappers, this one has no AuthenticationException catch after
            // the guard, so such exceptions propagate to the caller.
            if (!SailPlayConfig.IsValid())
            {
                return new RestResponse<TEntity>
                {
                    ErrorException = new AuthenticationException("Plugin is not configured"),
                    ErrorMessage = "Plugin is not configured"
                };
            }

            // The wait is cut to whole seconds, so 1.9 seconds becomes a 1-second pause and
            // TimeSpan.Zero means retries follow each other at once.
            return RestClient.SafeExecute<TEntity>(request, Logger, retryCount, (int)sleepSeconds.TotalSeconds, default(LoggingSettings));
        }

        /// <summary>
        /// Функция отправляет запрос на выполнение. В случае возникновения ошибки в работе сервиса осуществляется следующее количество попыток.
        /// </summary>
        /// <param name="request">Запрос</param>
        /// <param name="retryCount">Количество попыток</param>
        /// <param name="sleepSeconds">Время ожидания между попытками в секундах</param>
        /// <returns></returns>
        protected RestResponse SafeExecute(RestRequest request, int retryCount, TimeSpan sleepSeconds)
        {
            if (!SailPlayConfig.IsValid())
            {
                return new RestResponse
                {
                    ErrorException = new AuthenticationException("Plugin is not configured"),
                    ErrorMessage = "Plugin is not configured"
                };
            }

            try
            {
                // UserClient's custom-var calls arrive here with 5 attempts and TimeSpan.Zero, so
                // their retries have no pause.
                return RestClient.SafeExecute(request, Logger, retryCount, (int)sleepSeconds.TotalSeconds, default(LoggingSettings));
            }
            catch (AuthenticationException ex)
            {
                return new RestResponse
                {
                    ErrorException = new AuthenticationException(ex.Message),
                    ErrorMessage = ex.Message,
                };
            }
        }
        #endregion


        /// <summary>
        /// new Uri(SailPlayConfig.Server) runs before any IsValid check, so a null or malformed
        /// Server throws during construction and not later as an error response.
        /// </summary>
        protected BaseClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache, IRequestItemProcessingService processingService)
        {
            SailPlayConfig = sailPlayConfig;
            Logger = logger;
            AppCache = appCache;
            // This is a process-wide static setting, not a per-client one. It disables Nagle
            // buffering for connections the ServicePointManager creates from now on.
            ServicePointManager.UseNagleAlgorithm = false;

            // Redirects are followed at most twice, and because deserialization errors do not
            // throw, a body that cannot be parsed shows up on the response. Per-request Timeout
            // values, such as the 10 seconds in CreateUser, override the 30-second MaxTimeout.
            var restOptions = new RestClientOptions
            {
                BaseUrl = new Uri(SailPlayConfig.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 2,
                ThrowOnDeserializationError = false,
                Expect100Continue = true,
                ConfigureMessageHandler = item => new MonitoringMessageHandler(logger, processingService) { InnerHandler = item },
            };

            // Requests pass through the Authenticator before they are sent, and the message
            // handler wraps the inner handler that RestSharp creates, so the monitoring service
            // sees each HTTP exchange.
            RestClient = new RestClient(restOptions)
            {
                Authenticator = new Authenticator(loginClient, sailPlayConfig, Logger)
            };
            // Switching to Newtonsoft.Json makes the JsonProperty attributes on the response
            // models control how bodies are deserialized.
            RestClient.UseNewtonsoftJson();
        }
    }
}
