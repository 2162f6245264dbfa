using Clients.SailPlay.Base;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using LazyCache;
using RestSharp;
using Serilog;
using System;
using TerminalMonitoring.Sdk.Interfaces;
using Clients.General.Enums;
namespace Clients.SailPlay.Clients
{
    /// <summary>
    /// Represents the client for sending SMS codes.
    /// </summary>
    public class SenderClient : BaseClient, ISenderClient
    {
        #region Const

        /// <summary>
        /// Uri path for sending SMS code.
        /// </summary>
        private const string UriPathForSendSmsCode = "api/v2/sender/messages/send/sms-code/";

        /// <summary>
        /// Name parameter for text.
        /// </summary>
        private const string NameParamText = "text";

        /// <summary>
        /// Name parameter for phone.
        /// </summary>
        private const string NameParamPhone = "phone";

        /// <summary>
        /// SMS text template.
        /// </summary>
        private const string SmsText = "$[sms_code]";
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SenderClient"/> class.
        /// </summary>
        /// <param name="loginClient">Login client.</param>
        /// <param name="sailPlayConfig">SailPlay configuration.</param>
        /// <param name="logger">Logger.</param>
        /// <param name="appCache">App cache.</param>
        /// <param name="processingService">Request item processing service.</param>
        public SenderClient(
            ILoginClient loginClient, 
            SailPlayConfig sailPlayConfig,
            ILogger logger,
            IAppCache appCache,
            IRequestItemProcessingService processingService)
            : base(loginClient, sailPlayConfig, logger, appCache, processingService)
        {
        }

        /// <summary>
        /// Sends an SMS code to the provided phone number.
        /// </summary>
        /// <param name="phone">The phone number to which the SMS code will be sent.</param>
        /// <returns>A RestResponse containing the result of the SMS code sending operation.</returns>
        public RestResponse<SmsCodeResponceContent> SendSmsCode(string phone)
        {
            try
            {
                // With an invalid configuration, no request is sent. The caller gets a new
                // response with no error fields set, so a failure cannot be detected from
                // ErrorException or ErrorMessage.
                if (!SailPlayConfig.IsValid())
                {
                    return new RestResponse<SmsCodeResponceContent>();
                }

                // 10 seconds becomes 10000 ms after the int cast.
                var restRequest = new RestRequest
                {
                    Resource = UriPathForSendSmsCode,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }
                    .AddParameterIfNotNull(NameParamText, SmsText)
                    .AddParameterIfNotNull(NameParamPhone, phone);

                // This call passes no time span and no logging type, unlike calc.
                return Execute<SmsCodeResponceContent>(restRequest, null, false, null);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, $"An error occurred while sending SMS: {ex.Message}");
                
                // Exceptions are returned inside the response rather than thrown.
                return new RestResponse<SmsCodeResponceContent>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
