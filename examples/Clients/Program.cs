// The client library's example: calls the SailPlay clients as their users would.
// Usage: Clients <server> <department id> <department key> <PIN> <phone> <promocode>
using Clients.SailPlay.Base;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using LazyCache;
using RestSharp;
using Serilog;
using TerminalMonitoring.Sdk.Services;

// Six arguments are needed in the order the usage line gives, and fewer make this indexing throw
// before any call is made.
var config = new SailPlayConfig { Server = args[0], StoreDepartmentId = args[1], StoreDepartmentKey = args[2], PinCode = args[3] };
var phone = args[4];
var logger = new LoggerConfiguration().MinimumLevel.Warning().WriteTo.Console().CreateLogger();
var cache = new CachingService();
var monitoring = new LoggingRequestItemProcessingService(logger);
// The login client is built first because every other client takes it as its first argument; the
// same cache and monitoring instances go to every client.
var login = new LoginClient(config, logger, cache, monitoring);
var users = new UserClient(login, config, logger, cache, monitoring);
var purchases = new PurchaseClient(login, config, logger, cache, monitoring);
var user = new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, phone);
// Each position is keyed by a string; at quantity 1 each, the cart's prices add up to 150 + 250 =
// 400.
var cart = new Dictionary<string, CartPosition>
{
    ["1"] = new() { Sku = "espresso", Price = 150, Quantity = 1 },
    ["2"] = new() { Sku = "cheesecake", Price = 250, Quantity = 1 }
};

Print("Create user", users.CreateUser(new() { [UserIdParam.UserPhone] = phone }, new() { [CreateUserParam.ExistsUpdate] = 1 }), data => $"id {data.Id}");
Print("Add tag", users.AddUserTags(user, new AddTagsParams { PurchaseType = PurchaseType.Offline }, ["VIP"]), data => $"tags {data.Tags.Count}");
// The order number carries the time to the second, so two runs within the same second send the
// same number.
Print("Create purchase", purchases.CreatePurchase(new() { [CreatePurchaseParam.OrderNum] = $"example-{DateTime.Now:yyyyMMddHHmmss}", [CreatePurchaseParam.Cart] = cart }, user),
    data => $"order {data.OrderNum}, price {data.Price}, points {data.PointsDelta}");
// When the reply has no Points object, the null-conditional makes the line print "points " with
// nothing after it.
Print("User info", users.GetUserInfo(user), data => $"points {data.Points?.Total}");
Print("User tags", users.GetUserTags(user), data => string.Join(", ", data.Tags.Select(tag => tag.Name)));
Print("Calc", purchases.Calc(new() { [CalcParam.Cart] = cart }, user), data => $"price {data.Price}, points {data.Points}");
Print("SMS code", new SenderClient(login, config, logger, cache, monitoring).SendSmsCode(phone), data => $"sent to {data.Phone}");
Print("Promocode", new PromocodeClient(login, config, logger, cache, monitoring).GetPromocodeInfo(args[5]),
    data => string.Join(", ", data.Promocodes.Select(code => $"{code.Number} (group {code.Group}, active: {code.IsActive})")));

// Each call is reported on one line with one of three outcomes: no parsed data, a parsed reply
// whose status is Error, or success with the fields the caller picks.
static void Print<T>(string call, RestResponse<T> response, Func<T, string> fields) where T : BaseSailPlayResponceContent
{
    // Data is tested for null before Status is read, and fields runs only on a successful reply,
    // so its lambdas may use the reply's members without null checks.
    Console.WriteLine(response.Data == null ? $"{call}: failed: {response.ErrorMessage}"
        : response.Data.Status == ResponceStatus.Error ? $"{call}: error: {response.Data.Message}"
        : $"{call}: ok, {fields(response.Data)}");
}
