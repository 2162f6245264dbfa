/*
 * Declares the synchronous SailPlay client contracts: login; users with their tags, custom vars,
 * attributes and marketing actions; purchases and cart calculation; SMS codes; promo codes; and
 * basket categories and products. Each call returns the RestSharp response, so callers check
 * success and read the typed Data themselves. A user is named by a KeyValuePair whose enum key
 * picks the identifying parameter and whose value carries it. Extra parameters come as enum-keyed
 * dictionaries such as CreatePurchaseParam, whose fields give the wire names through ParamName.
 */
using System.Collections.Generic;
using Clients.SailPlay.Models;
using Clients.SailPlay.Models.Department;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using RestSharp;

namespace Clients.SailPlay.Interfaces
{
    /// <summary>
    /// Authenticator calls Login before every request, so an implementation decides whether a token
    /// is reused or fetched anew.
    /// </summary>
    public interface ILoginClient
    {
        /// <summary>
        /// Получить или обновить токен доступа к методам бонусной системы.
        /// </summary>
        RestResponse<LoginResponceContent> Login();
    }

    public interface IUserClient
    {
        /// <summary>
        /// Takes a dictionary of identifiers, so several can be given at once; requestParams may be
        /// left null.
        /// </summary>
        RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> userIdParams, Dictionary<CreateUserParam, object> requestParams = null);

        RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> userIdParam, int history = 1);

        RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> userIdParam, Dictionary<UpdateUserParam, object> requestParams);

        /// <summary>
        /// Each side has its own key enum, so the source and target users are named independently.
        /// </summary>
        RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> fromUserIdParam, KeyValuePair<ToUserParam, object> toUserIdParam);

        RestResponse<UserTags> AddUserTags(KeyValuePair<UserIdParam, object> userId, AddTagsParams requestParams, List<string> tags);

        RestResponse RemoveUserTags(KeyValuePair<UserIdParam, object> userId, List<string> tags);

        RestResponse<CategoriesResponceContent> GetCategoriesList();

        RestResponse<CategoryTagsResponceContent> GetCategoryTags(string parent_id);

        /// <summary>
        /// This overload takes a bare phone; the next one takes any identifier.
        /// </summary>
        RestResponse<UserTags> GetUserTags(string userPhone, List<string> tags = null);

        RestResponse<UserTags> GetUserTags(KeyValuePair<UserIdParam, object> userIdParam, List<string> tags = null);

        RestResponse<ActionsBalance> GetUserActionsBalance(KeyValuePair<UserIdParam, object> userIdParam);

        RestResponse<UserAttributes> GetUserAttributes(KeyValuePair<UserIdParam, object> userIdParam);

        RestResponse AddCustomVar(KeyValuePair<UserIdParam, object> userIdParam, string key, string value);

        RestResponse DeleteCustomVar(KeyValuePair<UserIdParam, object> userIdParam, string name);

        /// <summary>
        /// The user is nullable here, so the list can be asked for without one.
        /// </summary>
        RestResponse<MarketingActions> GetMarketingActions(KeyValuePair<UserIdParam, object>? userIdParam);
    }

    public interface IPurchaseClient
    {
        /// <summary>
        /// Without a user argument the pair is default(KeyValuePair): the enum's zero member with a
        /// null value.
        /// </summary>
        RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> requestParams, KeyValuePair<UserIdParam, object> userIdParam = default);

        /// <summary>
        /// A purchase is deleted by its order number, not by its id.
        /// </summary>
        RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum);

        RestResponse<PurchaseAttributeResponseContent> GetPurchaseAttribute();

        RestResponse<CreatePurchaseAttributeResponseContent> CreatePurchaseAttribute(string attributeName);

        RestResponse<CalcData> Calc(Dictionary<CalcParam, object> requestParams, KeyValuePair<UserIdParam, object> userIdParam = default, int? timeout = null);
    }

    public interface ISenderClient
    {
        RestResponse<SmsCodeResponceContent> SendSmsCode(string phone);
    }

    public interface IPromocodeClient
    {
        RestResponse<PromocodesResponceContent> GetPromocodeInfo(string number);

        /// <summary>
        /// Unlike GetPromocodesForUser, the user is optional here.
        /// </summary>
        RestResponse<PromocodesResponceContent> SearchPromocode(string number, KeyValuePair<UserIdParam, object>? userIdParam = null);

        RestResponse<PromocodesResponceContent> GetPromocodesForUser(KeyValuePair<UserIdParam, object> userIdParam, string number);
    }

    public interface IBasketClient
    {
        RestResponse<DepartmentResponse> GetDepartments();

        /// <summary>
        /// parentSku and categorySku are optional and default to null.
        /// </summary>
        RestResponse AddCategory(string name, string sku, string parentSku = null);

        RestResponse AddProduct(string name, string sku, string categorySku = null);

        /// <summary>
        /// EditProduct takes the same arguments as AddProduct.
        /// </summary>
        RestResponse EditProduct(string name, string sku, string categorySku = null);
    }
}
