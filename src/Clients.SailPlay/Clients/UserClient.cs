/*
 * Implements the user operations of the remote API: creating, reading, updating and merging
 * accounts, managing user tags and custom variables, and reading categories, balances, attributes
 * and marketing actions. Each method builds a RestRequest for a fixed relative path, adds
 * parameters that are mostly keyed by the enums from UserParams, and sends it through BaseClient's
 * Execute or SafeExecute. Read-only lookups of categories, balances, attributes and marketing
 * actions use the cache. Every method catches exceptions, logs them, and returns a failed
 * RestResponse instead of throwing, so callers check ErrorException.
 */
using Clients.General.Enums;
using Clients.SailPlay.Attributes;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using LazyCache;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clients.SailPlay.ResponceContent;
using Clients.SailPlay.Base;
using TerminalMonitoring.Sdk.Interfaces;


namespace Clients.SailPlay.Clients
{
    /// <summary>
    /// Клиент для работы с пользователями:
    /// Создавать, редактировать и объединять аккаунты пользователей.
    /// Выдавать и списывать теги пользователям.
    /// </summary>
    public class UserClient : BaseClient, IUserClient
    {
        /// <summary>
        /// Uri для создания пользователя
        /// </summary>
        private const string UriPathForAdd = "api/v2/users/add/";

        /// <summary>
        /// Uri для получения информации о пользователе
        /// </summary>
        private const string UriPathForGetInfo = "api/v2/users/info/";

        /// <summary>
        ///  Uri для редактирования информации о пользователе
        /// </summary>
        private const string UriPathForUpdate = "api/v2/users/update/";

        /// <summary>
        /// Uri для объединения пользователей
        /// </summary>
        private const string UriPathForMerge = "api/v2/users/merge/";
        
        /// <summary>
        /// Uri для получения списка групп категорий
        /// </summary>
        private const string UriPathForGetCategoriesList = "api/v2/tags/tree/flat-categories-list/";
        
        /// <summary>
        /// Uri для получения списка тегов группы категорий
        /// </summary>
        private const string UriPathForGetCategoryTagList = "api/v2/tags/tree/flat-list/";

        /// <summary>
        ///  Uri для получения тегов пользователя
        /// </summary>
        private const string UriPathForGetTagList = "api/v2/users/tags/list/";

        /// <summary>
        ///  Uri для добавления тегов пользователю
        /// </summary>
        private const string UriPathForAddTagList = "api/v2/users/tags/add/";

        /// <summary>
        ///  Uri для списания тегов пользователю
        /// </summary>
        private const string UriPathForRemoveTagList = "api/v2/users/tags/delete/";

        /// <summary>
        /// The relative paths are resolved against the BaseUrl taken from SailPlayConfig.Server in
        /// the base constructor.
        /// </summary>
        private const string UriPathForGetActionsBalance = "api/v2/marketing-actions/balance/";
        
        private const string UriPathForGetUserAttributes = "api/v2/users/attributes/get-values-by-user/";

        private const string UriPathForAddCustomVars = "api/v2/users/custom-vars/add/";
        private const string UriPathForDeleteCustomVars = "api/v2/users/custom-vars/delete/";
        private const string UriPathForMarketingActions = "api/v2/marketing-actions/list/";

        /// <summary>
        /// GetUserInfo sends this as the default "history" parameter.
        /// </summary>
        private const int HistoryDefaultValue = 1;
        /// <summary>
        /// Создаёт клиент для работы с пользователями
        /// </summary>
        /// <param name="loginClient"></param>
        /// <param name="sailPlayConfig"></param>
        /// <param name="logger"></param>
        /// <param name="appCache"></param>
        /// <param name="processingService"></param>
        public UserClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache, IRequestItemProcessingService processingService)
            : base(loginClient, sailPlayConfig, logger, appCache, processingService)
        {
        }

        /// <summary>
        /// Only entries with non-null values are added. A null userIdParams makes the LINQ call
        /// throw, which the catch turns into an error response, while a null requestParams is
        /// simply skipped.
        /// </summary>
        public RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> userIdParams, Dictionary<CreateUserParam, object> requestParams = null)
        {
            try
            {
                // The 10-second timeout set here is tighter than the client's 30-second default.
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForAdd,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                };

                userIdParams.Where(param => param.Value != null).ToList()
                    .ForEach(param => request.AddParameterIfNotNull(param));

                if (requestParams != null)
                    requestParams.Where(param => param.Value != null).ToList()
                        .ForEach(param => request.AddParameterIfNotNull(param));

                return Execute<UserData>(request);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while creating the user: " + ex.Message);

                return new RestResponse<UserData>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// A TaskCanceledException is logged at Information level and everything else goes through
        /// WriteExceptionToLog, but both come back as the same kind of failed response.
        /// </summary>
        public RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> userIdParam, int history = HistoryDefaultValue)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForGetInfo,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                };

                request.AddParameterIfNotNull(userIdParam);
                // When the caller gives no value, history is sent as HistoryDefaultValue, which is
                // 1.
                request.AddParameterIfNotNull("history", history);

                return Execute<UserData>(request);
            }
            catch (TaskCanceledException ex)
            {
                Logger.Information(ex, "Sending request was aborted: {ErrorMessage}", ex.Message);

                return new RestResponse<UserData>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while requesting user information: " + ex.Message);

                return new RestResponse<UserData>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// No per-request Timeout is set, so the client-level 30-second limit applies. A null
        /// requestParams throws inside the try and becomes an error response.
        /// </summary>
        public RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> userIdParam, Dictionary<UpdateUserParam, object> requestParams)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForUpdate,
                    Method = Method.Post,
                };

                request.AddParameterIfNotNull(userIdParam);
                requestParams.Where(param => param.Value != null).ToList()
                    .ForEach(param => request.AddParameterIfNotNull(param));

                return Execute<UserData>(request);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while updating user data: " + ex.Message);

                return new RestResponse<UserData>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// The source and target users are keyed by FromUserParam and ToUserParam, so each can be
        /// given by id or by phone independently.
        /// </summary>
        public RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> fromUserIdParam, KeyValuePair<ToUserParam, object> toUserIdParam)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForMerge,
                    Method = Method.Post,
                };

                request.AddParameterIfNotNull(fromUserIdParam);
                request.AddParameterIfNotNull(toUserIdParam);

                return Execute<UserData>(request);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while merging users: " + ex.Message);

                return new RestResponse<UserData>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// The tags are joined with commas, so ["a","b"] is sent as "a,b" and an empty list sends
        /// an empty string. A null list throws inside String.Join and comes back as an error
        /// response.
        /// </summary>
        public RestResponse<UserTags> AddUserTags(KeyValuePair<UserIdParam, object> userId, AddTagsParams requestParams, List<string> tags)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForAddTagList,
                    Method = Method.Post
                };

                if (requestParams != null)
                {
                    // This overwrites the StoreDepartmentId on the caller's own object with the
                    // configured value before it is serialized. Any value the caller set is
                    // therefore replaced, and the change is visible after the call.
                    requestParams.StoreDepartmentId = SailPlayConfig.StoreDepartmentId;
                    // The whole options object is sent as one JSON string in the "params" form
                    // field, with null properties left out.
                    request.AddParameterIfNotNull("params", JsonConvert.SerializeObject(requestParams));
                }

                request.AddParameterIfNotNull(userId);

                request.AddParameterIfNotNull("tags", String.Join(",", tags));

                return Execute<UserTags>(request);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while adding user tags: " + ex.Message);

                return new RestResponse<UserTags>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// The declared return type is the non-generic RestResponse, but the request goes through
        /// Execute&lt;UserTags&gt;. The body is deserialized, yet callers see only the base type
        /// unless they cast.
        /// </summary>
        public RestResponse RemoveUserTags(KeyValuePair<UserIdParam, object> userId, List<string> tags)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForRemoveTagList,
                    Method = Method.Post
                };
                request.AddParameterIfNotNull(userId);

                request.AddParameterIfNotNull("tags", String.Join(",", tags));

                return Execute<UserTags>(request);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while removing user tags: " + ex.Message);

                return new RestResponse<UserTags>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        public RestResponse<CategoriesResponceContent> GetCategoriesList()
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForGetCategoriesList,
                    Method = Method.Get
                };

                // Passing 15 minutes here matches the default lifetime, so the cached category
                // list is reused for that long.
                return Execute<CategoriesResponceContent>(request, TimeSpan.FromMinutes(15), isCached: true);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while getting categories list: " + ex.Message);

                return new RestResponse<CategoriesResponceContent>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// Only the first page of up to 1000 tags is requested, so a category with more tags
        /// returns a partial list. The result is cached for the default 15 minutes.
        /// </summary>
        public RestResponse<CategoryTagsResponceContent> GetCategoryTags(string parent_id)
        {
            try
            {
                string perPage = "1000";
                string page = "1";

                RestRequest request = new RestRequest
                {
                    Resource = UriPathForGetCategoryTagList,
                    Method = Method.Get
                };

                request.AddParameter("per_page", perPage);
                request.AddParameter("page", page);
                request.AddParameter("parent_id", parent_id);

                return Execute<CategoryTagsResponceContent>(request, isCached: true);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while getting category tags: " + ex.Message);

                return new RestResponse<CategoryTagsResponceContent>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// This overload wraps the phone number in a UserPhone key and delegates to the main
        /// overload.
        /// </summary>
        public RestResponse<UserTags> GetUserTags(string userPhone, List<string> tags = null)
        {
            return GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, userPhone), tags);
        }
        
        /// <summary>
        /// POST is used even though this only reads data. The tags list is passed to
        /// AddParameterIfNotNull as is, so a null list adds no tags parameter if that extension
        /// skips nulls.
        /// </summary>
        public RestResponse<UserTags> GetUserTags(KeyValuePair<UserIdParam, object> userIdParam, List<string> tags = null)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForGetTagList,
                    Method = Method.Post
                };

                request.AddParameterIfNotNull(userIdParam);

                request.AddParameterIfNotNull("tags", tags);

                return Execute<UserTags>(request);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while getting user tags: " + ex.Message);

                return new RestResponse<UserTags>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        public RestResponse<ActionsBalance> GetUserActionsBalance(KeyValuePair<UserIdParam, object> userIdParam)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForGetActionsBalance,
                    Method = Method.Get
                };

                request.AddParameterIfNotNull(userIdParam);

                // The balance is cached for the default 15 minutes, so balance changes made within
                // that window may not show up in later calls.
                return Execute<ActionsBalance>(request, isCached: true);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while getting the user's share balance: " + ex.Message);

                return new RestResponse<ActionsBalance>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        public RestResponse<UserAttributes> GetUserAttributes(KeyValuePair<UserIdParam, object> userIdParam)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForGetUserAttributes,
                    Method = Method.Get
                };

                request.AddParameterIfNotNull(userIdParam);

                // Attributes are cached for only 20 seconds, much shorter than the other cached
                // lookups.
                return Execute<UserAttributes>(request, TimeSpan.FromSeconds(20), true);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while getting user attributes: " + ex.Message);

                return new RestResponse<UserAttributes>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                };
            }
        }

        public RestResponse AddCustomVar(KeyValuePair<UserIdParam, object> userIdParam, string key, string value)
        {
            try
            {
                // A single pair is serialized as a JSON object, so key "color" and value "red"
                // give {"color":"red"} in the "vars" field.
                var varToAdd = new Dictionary<string,string> { { key, value } };
                var varsJson = JsonConvert.SerializeObject(varToAdd);

                RestRequest request = new RestRequest
                {
                    Resource = UriPathForAddCustomVars,
                    Method = Method.Post
                };

                request.AddParameterIfNotNull(userIdParam);
                request.AddParameter("vars", varsJson);

                // SafeExecute makes 5 attempts with no wait between them.
                return SafeExecute(request, 5, TimeSpan.Zero);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while set user's custom var: " + ex.Message);

                return new RestResponse()
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }

        public RestResponse DeleteCustomVar(KeyValuePair<UserIdParam, object> userIdParam, string name)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForDeleteCustomVars,
                    Method = Method.Post
                };

                request.AddParameterIfNotNull(userIdParam);
                // The variable is identified only by its name, and SafeExecute retries the
                // deletion with the same 5 attempts and zero wait as AddCustomVar.
                request.AddParameter("name", name);

                return SafeExecute(request, 5, TimeSpan.Zero);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while delete user's custom var: " + ex.Message);

                return new RestResponse()
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Without a user id, the request carries no user parameter at all. The response is cached
        /// for the default 15 minutes.
        /// </summary>
        public RestResponse<MarketingActions> GetMarketingActions(KeyValuePair<UserIdParam, object>? userIdParam)
        {
            try
            {
                RestRequest request = new RestRequest
                {
                    Resource = UriPathForMarketingActions,
                    Method = Method.Post
                };
                
                if (userIdParam.HasValue)
                {
                    request.AddParameterIfNotNull(userIdParam.Value);
                }

                return Execute<MarketingActions>(request, isCached: true);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionToLog(ex, "An error occurred while getting user shares: " + ex.Message);

                return new RestResponse<MarketingActions>
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
