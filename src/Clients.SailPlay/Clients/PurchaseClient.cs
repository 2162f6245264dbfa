using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using LazyCache;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using TerminalMonitoring.Sdk.Interfaces;
using Clients.General.Enums;
namespace Clients.SailPlay.Clients
{
    /// <summary>
    /// Represents the client for handling purchases.
    /// </summary>
    public class PurchaseClient : BaseClient, IPurchaseClient
    {
        #region CONSTANTS

        /// <summary>
        /// Uri path for creating a purchase.
        /// </summary>
        private const string UriPathForCreatePurchase = "api/v2/purchases/new/";

        /// <summary>
        /// Uri path for deleting a purchase.
        /// </summary>
        private const string UriPathForDeletePurchase = "api/v1/purchases/delete/";

        /// <summary>
        /// Uri path for testing purchase.
        /// </summary>
        private const string UriPathForCalc = "api/v2/marketing-actions/calc/light/";

        /// <summary>
        /// Uri path for getting purchase attribute list.
        /// </summary>
        private const string UriPathGetPurchaseAttributeList = "api/v2/purchases/purchase-attributes/list/";

        /// <summary>
        /// Uri path for add purchase attribute.
        /// </summary>
        private const string UriPathAddPurchaseAttribute = "api/v2/purchases/purchase-attributes/add/";

        /// <summary>
        /// Store department id.
        /// </summary>
        private const string StoreDepartmentIdKey = "store_department_id";

        /// <summary>
        /// Parameter name for order number.
        /// </summary>
        private const string NameParamOrderNum = "order_num";
        #endregion

        /// <summary>
        /// Client for handling purchases.
        /// </summary>
        /// <param name="loginClient">Login client.</param>
        /// <param name="sailPlayConfig">Configuration for the client.</param>
        /// <param name="logger">Logger for the client.</param>
        /// <param name="appCache">Application cache.</param>
        /// <param name="processingService">Request item processing service.</param>
        public PurchaseClient(
            ILoginClient loginClient, 
            SailPlayConfig sailPlayConfig, 
            ILogger logger, 
            IAppCache appCache, 
            IRequestItemProcessingService processingService)
            : base(loginClient, sailPlayConfig, logger, appCache, processingService)
        {
        }

        /// <summary>
        /// Create purchase.
        /// </summary>
        /// <param name="requestParams">Request parameters.</param>
        /// <param name="userIdParam">User identifier parameter.</param>
        /// <returns>REST response containing the result of the request.</returns>
        public RestResponse<PurchaseResponceContent> CreatePurchase(
            Dictionary<CreatePurchaseParam, object> requestParams,
            KeyValuePair<UserIdParam, object> userIdParam = default)
        {
            try
            {
                // 20 seconds becomes 20000 ms after the int cast. When userIdParam is omitted, it
                // is the default pair, whose Value is null.
                var request = new RestRequest
                {
                    Resource = UriPathForCreatePurchase,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }.AddParameterIfNotNull(userIdParam);

                // Entries whose value is null are dropped before any parameter is added, so they
                // never reach the request. ToList is needed because ForEach exists on List, not on
                // the LINQ sequence. If requestParams itself is null, Where throws
                // ArgumentNullException, and the catch below turns it into an error response.
                requestParams.Where(param => param.Value != null)
                             .ToList()
                             .ForEach(param => request.AddParameterIfNotNull(param));

                // Creating a purchase allows a two-minute span. Delete and the attribute calls
                // allow one minute.
                return SafeExecute<PurchaseResponceContent>(request, 25, TimeSpan.FromMinutes(2));
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, $"An error occurred while creating the order: {ex.Message}");
                // Exceptions never escape this method. Callers must check ErrorException or
                // ErrorMessage on the returned response instead of catching.
                return new RestResponse<PurchaseResponceContent>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Delete purchase.
        /// </summary>
        /// <param name="orderNum">Order number identifier.</param>
        /// <returns>REST response containing the result of the request.</returns>
        public RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum)
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = UriPathForDeletePurchase,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }.AddParameterIfNotNull(NameParamOrderNum, orderNum);

                // Same request timeout as create (20000 ms), but half the time span passed to
                // SafeExecute.
                return SafeExecute<DeletedPurchaseResponceContent>(request, 25, TimeSpan.FromMinutes(1));
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, $"An error occurred while deleting the order: {ex.Message}");
                
                // Any failure comes back as a response carrying the exception and its message.
                return new RestResponse<DeletedPurchaseResponceContent>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
        
        /// <summary>
        /// Gets the purchase attribute information.
        /// </summary>
        /// <returns>The purchase attribute information.</returns>
        public RestResponse<PurchaseAttributeResponseContent> GetPurchaseAttribute()
        {
            try
            {
                // The store department comes from configuration, not from the caller, so every
                // request targets the configured department.
                var request = new RestRequest
                {
                    Resource = UriPathGetPurchaseAttributeList,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }.AddParameterIfNotNull(StoreDepartmentIdKey, SailPlayConfig.StoreDepartmentId);

                // The attribute calls pass 10 where create and delete pass 25.
                return SafeExecute<PurchaseAttributeResponseContent>(request, 10, TimeSpan.FromMinutes(1));
            }
            catch (Exception ex)
            {
                // The null-conditional call keeps a missing logger from throwing inside the catch
                // block. That way the error response below is still returned.
                Logger?.Information(ex, "[Error] getting purchase attribute are failed: {ErrorMessage}", ex.Message);
                
                return new RestResponse<PurchaseAttributeResponseContent>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
        
        /// <summary>
        /// Adds a purchase attribute to the purchase .
        /// </summary>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <returns>A RestResponse containing the result of the creation operation.</returns>
        public RestResponse<CreatePurchaseAttributeResponseContent> CreatePurchaseAttribute(string attributeName)
        {
            try
            {
                // The attribute is always created with the "str" value type. The caller supplies
                // only its alias.
                var request = new RestRequest
                {
                    Resource = UriPathAddPurchaseAttribute,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }.AddParameterIfNotNull(StoreDepartmentIdKey, SailPlayConfig.StoreDepartmentId)
                    .AddParameterIfNotNull("alias", attributeName)
                    .AddParameterIfNotNull("value_type", "str");

                return SafeExecute<CreatePurchaseAttributeResponseContent>(request, 10, TimeSpan.FromMinutes(1));
            }
            catch (Exception ex)
            {
                // Logging goes through the null-conditional logger, so the catch cannot throw when
                // Logger is null.
                Logger?.Information(ex, "[Error] getting purchase attribute are failed: {ErrorMessage}", ex.Message);
                
                return new RestResponse<CreatePurchaseAttributeResponseContent>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Calculates preferences based on the provided request parameters.
        /// </summary>
        /// <param name="requestParams">Dictionary containing calculation parameters and values.</param>
        /// <param name="userIdParam">Key-value pair containing the user identifier.</param>
        /// <param name="timeout">Timeout value (in milliseconds) for the calculation operation custom for each request.</param>
        /// <returns>A RestResponse containing the result of the calculation operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown if requestParams is null.</exception>
        public RestResponse<CalcData> Calc(
            Dictionary<CalcParam, object> requestParams,
            KeyValuePair<UserIdParam, object> userIdParam = default, 
            int? timeout = null)
        {
            // This check sits outside the try block, so a null dictionary surfaces as an
            // ArgumentNullException to the caller. The other methods return an error response
            // instead.
            if (requestParams == null)
            {
                throw new ArgumentNullException(nameof(requestParams));
            }

            try
            {
                // A caller-supplied timeout is used as is, in milliseconds; for example, 5000
                // means five seconds. Null falls back to 10000 ms.
                var request = new RestRequest
                {
                    Resource = UriPathForCalc,
                    Method = Method.Post,
                    Timeout = timeout ?? (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }.AddParameterIfNotNull(userIdParam);

                // The form-encoded content type is set explicitly for the calc request.
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

                // Null-valued entries are skipped, so only the parameters that were set are sent.
                requestParams.Where(param => param.Value != null)
                    .ToList()
                    .ForEach(parameter => request.AddParameterIfNotNull(parameter));

                // Unlike the other purchase calls, calc goes through Execute rather than
                // SafeExecute. It passes a ten-second span and console logging.
                return Execute<CalcData>(request, TimeSpan.FromSeconds(10), true, LoggingType.Console);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, $"An error occurred while calculating preferences: {ex.Message}");
               
                // Failures become a response carrying the exception, matching the other methods.
                return new RestResponse<CalcData>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
