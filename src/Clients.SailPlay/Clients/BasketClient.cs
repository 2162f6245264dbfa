/*
 * Sends the loyalty service's department and basket calls: one GET that lists departments and
 * three POSTs that add a category, add a product or edit a product. Each method builds a
 * RestRequest with a fixed relative path and a 20-second timeout, then hands it to an execute
 * helper inherited from BaseClient. Any exception becomes a returned response with ErrorException
 * and ErrorMessage set, so callers check the response instead of catching. Login, the cache, the
 * logger and request monitoring all come in through the base constructor.
 */
using System;

using Clients.SailPlay.Base;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Models.Department;

using Clients.General.Enums;

using LazyCache;
using RestSharp;

using Serilog;
using TerminalMonitoring.Sdk.Interfaces;
using Method = RestSharp.Method;

namespace Clients.SailPlay.Clients
{
    public class BasketClient : BaseClient, IBasketClient
    {
        private const string UriPathForGetDepartments = "api/v2/partners/departments/list/";

        private const string UriPathForAddCategories = "api/v2/basket/categories/add/";

        private const string UriPathForAddProducts = "api/v2/basket/products/add/";

        private const string UriPathForEditProducts = "api/v2/basket/products/edit/";
        
        /// <summary>
        /// Stores nothing itself; every dependency goes straight to BaseClient.
        /// </summary>
        public BasketClient(ILoginClient loginClient,
            SailPlayConfig sailPlayConfig,
            ILogger logger,
            IAppCache appCache,
            IRequestItemProcessingService processingService) : base(loginClient, sailPlayConfig, logger, appCache, processingService)
        {
        }

        /// <summary>
        /// Запрос информации о разделе (отделе) бонусной программы -
        /// торговой точке, кассе, ресторане или филиале.
        /// </summary>
        /// <returns>Ответ на запрос</returns>
        public RestResponse<DepartmentResponse> GetDepartments()
        {
            try
            {
                // TotalMilliseconds of 20 seconds is 20000.0, which is cast to the int 20000 that
                // Timeout expects.
                var request = new RestRequest
                {
                    Resource = UriPathForGetDepartments,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                };

                // Unlike the basket methods below, this call goes through SafeExecute with the
                // extra arguments 20 and a 5-second span.
                return SafeExecute<DepartmentResponse>(request, 20, TimeSpan.FromSeconds(5));
            }
            catch (Exception e)
            {
                // WriteExceptionToLog logs an AuthenticationException at Information level and
                // everything else at Error, using e.Message as the text.
                Logger.WriteExceptionToLog(e, e.Message);

                // Returning a failed response keeps the return type the same on success and
                // failure; Data stays unset here.
                return new RestResponse<DepartmentResponse> { ErrorException = e, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Создание или обновление категории товаров в кассе.
        /// </summary>
        /// <returns>Ответ на запрос</returns>
        public RestResponse AddCategory(string name, string sku, string parentSku = null)
        {
            try
            {
                // For a POST, RestSharp sends these name/value pairs as form fields.
                // AddParameterIfNotNull leaves out any value that is null, so with parentSku null
                // no parent_sku field is sent.
                var request = new RestRequest
                {
                    Resource = UriPathForAddCategories,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }
                    .AddParameterIfNotNull("name", name)
                    .AddParameterIfNotNull("sku", sku)
                    .AddParameterIfNotNull("parent_sku", parentSku);
                
                // Plain Execute with no type argument, unlike the product methods, which pass a
                // response type and LoggingType.OnlyResponce.
                return Execute(request);
            }
            catch (Exception e)
            {
                Logger.WriteExceptionToLog(e, e.Message);

                return new RestResponse { ErrorException = e, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Same request shape as AddCategory, with category_sku naming the product's category; a
        /// null categorySku is left out of the form.
        /// </summary>
        public RestResponse AddProduct(string name, string sku, string categorySku = null)
        {
            try
            {
                var request = new RestRequest
                    {
                        Resource = UriPathForAddProducts,
                        Method = Method.Post,
                        Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                    }
                    .AddParameterIfNotNull("name", name)
                    .AddParameterIfNotNull("sku", sku)
                    .AddParameterIfNotNull("category_sku", categorySku);

                // object as the type argument asks for no specific response model; the result is
                // returned as a plain RestResponse.
                return Execute<object>(request, null, false, LoggingType.OnlyResponce);
            }
            catch (Exception e)
            {
                Logger.WriteExceptionToLog(e, e.Message);

                return new RestResponse { ErrorException = e, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Differs from AddProduct only in the path; the fields and their null handling are the
        /// same.
        /// </summary>
        public RestResponse EditProduct(string name, string sku, string categorySku = null)
        {
            try
            {
                var request = new RestRequest
                    {
                        Resource = UriPathForEditProducts,
                        Method = Method.Post,
                        Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                    }
                    .AddParameterIfNotNull("name", name)
                    .AddParameterIfNotNull("sku", sku)
                    .AddParameterIfNotNull("category_sku", categorySku);
                
                return Execute<object>(request, null, false, LoggingType.OnlyResponce);
            }
            catch (Exception e)
            {
                Logger.WriteExceptionToLog(e, e.Message);

                return new RestResponse { ErrorException = e, ErrorMessage = e.Message };
            }
        }
    }
}
