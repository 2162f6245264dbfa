/*
 * Looks up promo codes through three GET calls of the loyalty service: information for one code
 * number, a search by number that can be narrowed by a user id, and the list of codes for a user.
 * Each builds a RestRequest whose parameters go into the query string and runs it through the
 * Execute helper inherited from BaseClient, with arguments that differ per method. On any
 * exception, each logs a method-specific message and returns a response carrying the exception.
 * The user id arrives as a pair of a UserIdParam member and an object, and the enum member decides
 * the query parameter's name.
 */
using System;
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;

using RestSharp;
using LazyCache;

using Clients.General.Enums;
using Serilog;
using TerminalMonitoring.Sdk.Interfaces;

namespace Clients.SailPlay.Clients
{
    public class PromocodeClient : BaseClient, IPromocodeClient
    {
        /// <summary>
        /// Получение информации о промокоде.
        /// </summary>
        private const string UriPathForGetPromocodeInfo = "api/v2/promocodes/info/";

        /// <summary>
        /// Поиск кода по номеру.
        /// </summary>
        private const string UriPathForSearchPromocode = "api/v2/promocodes/search/";
        
        /// <summary>
        /// Получение списка возможных промокодов для клиента.
        /// </summary>
        private const string UriPathForGetPromocodesForUser = "api/v2/promocodes/list-for-user/";
        
        /// <summary>
        /// All dependencies go straight to BaseClient; the class keeps no state of its own.
        /// </summary>
        public PromocodeClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache,
            IRequestItemProcessingService processingService) : base(loginClient, sailPlayConfig, logger, appCache, processingService)
        {
        }

        /// <summary>
        /// Запрос информации о промокоде.
        /// </summary>
        /// <param name="number">Номер промокода</param>
        /// <returns>Ответ на запрос</returns>
        public RestResponse<PromocodesResponceContent> GetPromocodeInfo(string number)
        {
            try
            {
                // No explicit timeout is set here, unlike the basket and login requests. number is
                // added with plain AddParameter, not with the null-skipping extension the other
                // two methods use.
                var request = new RestRequest
                    {
                        Resource = UriPathForGetPromocodeInfo,
                        Method = Method.Get
                    }
                    .AddParameter("number", number);
                    
                // The 10-second span and true are what set this call apart from SearchPromocode,
                // which passes one minute.
                return Execute<PromocodesResponceContent>(request, TimeSpan.FromSeconds(10), true);
            }
            catch (Exception exception)
            {
                Logger.WriteExceptionToLog(exception, $"The request for information on the promo code ended with an error: {exception.Message}");

                return new RestResponse<PromocodesResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Поиск подходящего промо-кода.
        /// </summary>
        /// <param name="number">Номер промокода</param>
        /// <param name="userIdParam">Идентификатор пользователя</param>
        /// <returns>Ответ на запрос</returns>
        public RestResponse<PromocodesResponceContent> SearchPromocode(string number, KeyValuePair<UserIdParam, object>? userIdParam = null)
        {
            try
            {
                var request = new RestRequest
                    {
                        Resource = UriPathForSearchPromocode,
                        Method = Method.Get
                    }
                    .AddParameterIfNotNull("number", number);

                // The pair is optional, and when it is null no user id is sent. When present, its
                // key's ParamName attribute names the parameter, and its value is added by type: a
                // string as is, other values as JSON, and a null value left out.
                if (userIdParam.HasValue)
                    request.AddParameterIfNotNull(userIdParam.Value);
                
                return Execute<PromocodesResponceContent>(request, TimeSpan.FromMinutes(1), true);
            }
            catch (Exception exception)
            {
                Logger.WriteExceptionToLog(exception, $"Promo code search failed: {exception.Message}");
                
                return new RestResponse<PromocodesResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }
        
        /// <summary>
        /// Запрос информации о промо-коде для пользователя.
        /// </summary>
        /// <param name="userIdParam">Идентификатор пользователя</param>
        /// <param name="number">Номер промокода</param>
        /// <returns>Ответ на запрос</returns>
        public RestResponse<PromocodesResponceContent> GetPromocodesForUser(
            KeyValuePair<UserIdParam, object> userIdParam, string number)
        {
            try
            {
                // Here the user pair is required by type, yet a null Value still leaves the
                // parameter out. A null number is skipped as well, so the request can go out
                // carrying only the user id.
                var request = new RestRequest
                    {
                        Resource = UriPathForGetPromocodesForUser,
                        Method = Method.Get
                    }
                    .AddParameterIfNotNull("number", number)
                    .AddParameterIfNotNull(userIdParam);
                
                // null and false are passed where the other two methods pass a time span and true.
                return Execute<PromocodesResponceContent>(request, null, false);
            }
            catch (Exception exception)
            {
                // Logging goes through WriteExceptionToLog, so an AuthenticationException is
                // written at Information level with its own template instead of this message.
                Logger.WriteExceptionToLog(exception, $"Request for guest promo code information: {exception.Message}");

                return new RestResponse<PromocodesResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }
    }
}
