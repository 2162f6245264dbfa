/*
 * Runs the SailPlay clients against the server run by SailPlayServerFixture, which xUnit shares
 * across every test in the "SailPlay" collection. Each test builds its clients from one
 * ClientContext, passing its login, config, logger and cache, and the context itself as the last
 * argument. The tests check the answers and, where needed, the server's store or the request items
 * the context records. Because the store lives as long as the collection, tests use their own
 * phone numbers (ending 1 to 8) and order numbers so their records do not collide.
 */
using System.Security.Authentication;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Xunit;

namespace Program.Tests;

[Collection("SailPlay")]
public sealed class ClientJobTests(SailPlayServerFixture server)
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own context and
    /// recorded items while sharing the server.
    /// </summary>
    private readonly ClientContext _context = new(server.Config());

    /// <summary>
    /// A new client on each access; all of them share _context, so a login made through one is seen
    /// by the next.
    /// </summary>
    private UserClient Users => new(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);

    private PurchaseClient Purchases => new(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);

    /// <summary>
    /// Names a user by phone, the form most calls here take.
    /// </summary>
    private static KeyValuePair<UserIdParam, object> Phone(string phone) => new(UserIdParam.UserPhone, phone);

    private UserData CreateUser(string phone) =>
        Users.CreateUser(new Dictionary<UserIdParam, object> { [UserIdParam.UserPhone] = phone }).Data!;

    /// <summary>
    /// Keys are 1-based positions as strings and SKUs are 0-based, each with quantity 1: Cart(120,
    /// 80) gives "1" → sku-0 at 120 and "2" → sku-1 at 80.
    /// </summary>
    private static Dictionary<string, CartPosition> Cart(params decimal[] prices) =>
        prices.Select((price, index) => (price, index)).ToDictionary(item => (item.index + 1).ToString(), item => new CartPosition { Sku = $"sku-{item.index}", Price = item.price, Quantity = 1 });

    [Fact]
    public void Login_ReusesItsToken_AndAWrongPinAnswersAnAuthenticationError()
    {
        var first = _context.Login.Login().Data!.Token;

        // The second Login gives the same token, and only one request to the login path is
        // recorded, so the token is reused rather than asked for again.
        Assert.Equal(first, _context.Login.Login().Data!.Token);
        Assert.Matches("^[0-9a-f]{40}$", first);
        Assert.Single(_context.Items, item => item.RequestPath == "/api/v2/login/");

        // A config built with pin "0000" is refused by the server; the client reports this as an
        // AuthenticationException in ErrorException with null Data, rather than throwing.
        var wrong = new ClientContext(server.Config("0000"));
        var answer = new UserClient(wrong.Login, wrong.Config, wrong.Logger, wrong.Cache, wrong).GetUserInfo(Phone("79990000000"));

        Assert.IsType<AuthenticationException>(answer.ErrorException);
        Assert.Null(answer.Data);
    }

    [Fact]
    public void Users_AreCreatedReadUpdatedAndMerged()
    {
        var created = CreateUser("79990000001");
        Assert.Equal(ResponceStatus.Ok, created.Status);
        // A second user with the same phone is not a transport failure: the answer arrives,
        // carrying status Error.
        Assert.Equal(ResponceStatus.Error, Users.CreateUser(new Dictionary<UserIdParam, object> { [UserIdParam.UserPhone] = "79990000001" }).Data!.Status);

        var updated = Users.UpdateUser(Phone("79990000001"), new Dictionary<UpdateUserParam, object>
        {
            [UpdateUserParam.Firstname] = "Anna", [UpdateUserParam.BirthDate] = new DateTime(1990, 5, 1), [UpdateUserParam.Sex] = Gender.Female
        }).Data!;
        Assert.Equal(("Anna", new DateTime(1990, 5, 1), Gender.Female), (updated.FirstName, updated.BirthDate!.Value, updated.Sex));

        var other = CreateUser("79990000002");
        // The server credits a tenth of the price, so this 500 purchase gives the other user 50
        // points.
        Purchases.CreatePurchase(new Dictionary<CreatePurchaseParam, object> { [CreatePurchaseParam.OrderNum] = "merge-1", [CreatePurchaseParam.Cart] = Cart(500) }, Phone(other.Phone));
        var merged = Users.MergeUsers(new(FromUserParam.UserPhone, other.Phone), new(ToUserParam.UserId, created.Id)).Data!;

        // Merging from the other user (by phone) into the created one (by id) keeps the created id
        // and moves the 50 points across; the other phone then no longer finds a user.
        Assert.Equal((created.Id, 50m), (merged.Id, merged.Points.Total));
        Assert.Equal("User not found", Users.GetUserInfo(Phone(other.Phone)).Data!.Message);
        Assert.Equal("Anna", Users.GetUserInfo(new(UserIdParam.UserId, created.Id)).Data!.FirstName);
    }

    [Fact]
    public void UserTags_AreAddedListedAndRemoved()
    {
        CreateUser("79990000003");

        var added = Users.AddUserTags(Phone("79990000003"), new AddTagsParams { PurchaseType = PurchaseType.Offline }, ["VIP", "Terminal"]);
        // The tags come back in the order they were added.
        Assert.Equal(["VIP", "Terminal"], added.Data!.Tags.Select(tag => tag.Name));

        Assert.True(Users.RemoveUserTags(Phone("79990000003"), ["VIP"]).IsSuccessful);
        Assert.Equal(["Terminal"], Users.GetUserTags("79990000003").Data!.Tags.Select(tag => tag.Name));
        // The tag filter is applied after the removal, so asking for "VIP" finds nothing.
        Assert.Empty(Users.GetUserTags(Phone("79990000003"), ["VIP"]).Data!.Tags);
    }

    [Fact]
    public void TagCategories_AndTheTagsOfACategory()
    {
        var categories = Users.GetCategoriesList().Data!.Categories;
        // These categories and their tags are seeded by the fixture, not created by a test.
        Assert.Equal(["Guests", "Channels"], categories.Select(category => category.Name));

        var tags = Users.GetCategoryTags(categories[0].Id).Data!.Tags;
        Assert.Equal(["VIP", "Regular"], tags.Select(tag => tag.Name));
        Assert.All(tags, tag => Assert.Equal(categories[0].Id, tag.ParentId));
    }

    [Fact]
    public void CustomVars_ShowAsTheUsersAttributeValues()
    {
        CreateUser("79990000004");

        Assert.True(Users.AddCustomVar(Phone("79990000004"), "card", "A-17").IsSuccessful);
        Assert.True(Users.AddCustomVar(Phone("79990000004"), "floor", "2").IsSuccessful);
        Assert.True(Users.DeleteCustomVar(Phone("79990000004"), "floor").IsSuccessful);

        // Custom vars show up as the user's attributes; the deleted "floor" is gone and "card"
        // stays.
        Assert.Equal(new Dictionary<string, string> { ["card"] = "A-17" }, Users.GetUserAttributes(Phone("79990000004")).Data!.Attributes);
    }

    [Fact]
    public void MarketingActions_AndTheUsersBalance()
    {
        var user = CreateUser("79990000005");
        Purchases.CreatePurchase(new Dictionary<CreatePurchaseParam, object> { [CreatePurchaseParam.OrderNum] = "balance-1", [CreatePurchaseParam.Cart] = Cart(100) }, Phone(user.Phone));

        // A null filter lists every marketing action; the balances below follow the same order.
        Assert.Equal(["Birthday discount", "Fifth coffee free"], Users.GetMarketingActions(null).Data!.Actions.Select(action => action.Name));
        Assert.Equal([0, 4], Users.GetUserActionsBalance(Phone(user.Phone)).Data!.Actions.Select(action => action.Balance));
    }

    [Fact]
    public void Purchase_EarnsTheUserPoints_AndItsDeletionTakesThemBack()
    {
        var user = CreateUser("79990000006");

        var purchase = Purchases.CreatePurchase(new Dictionary<CreatePurchaseParam, object>
        {
            [CreatePurchaseParam.OrderNum] = "order-6", [CreatePurchaseParam.Cart] = Cart(120, 80)
        }, Phone(user.Phone)).Data!;
        // 120 + 80 gives a price of 200, a tenth of that gives 20 points, and each dictionary
        // entry becomes one cart line.
        Assert.Equal((200m, 20m, 2), (purchase.Price, purchase.PointsDelta, purchase.Cart.Count));
        Assert.Equal(20m, Users.GetUserInfo(Phone(user.Phone)).Data!.Points.Confirmed);
        Assert.Equal("order-6", Users.GetUserInfo(Phone(user.Phone)).Data!.History.Single().Name);

        // Deleting the purchase takes back exactly the 20 points it earned, so the confirmed
        // points return to 0.
        Assert.Equal(-20m, Purchases.DeletePurchase("order-6").Data!.PointsDelta);
        Assert.Equal(0m, Users.GetUserInfo(Phone(user.Phone), 0).Data!.Points.Confirmed);
        // A second delete of the same order is answered with status Error.
        Assert.Equal(ResponceStatus.Error, Purchases.DeletePurchase("order-6").Data!.Status);
    }

    [Fact]
    public void Calc_PricesTheCartWithoutStoringAPurchase()
    {
        var calc = Purchases.Calc(new Dictionary<CalcParam, object> { [CalcParam.Cart] = Cart(300, 55) }).Data!;

        // 300 + 55 = 355 and 30 + 5 = 35 points; line "2" at 55 earns 5, not 5.5, so the fraction
        // is dropped.
        Assert.Equal((355m, 35m), (calc.Price, calc.Points));
        Assert.Equal(5m, calc.Cart["2"].Points);
        // No stored purchase at 355 shows that Calc only prices the cart. This holds only while no
        // other test in the collection stores a purchase at that price.
        Assert.DoesNotContain(server.Store.Purchases, purchase => purchase.Price == 355m);
    }

    [Fact]
    public void PurchaseAttributes_AreAddedAndListed()
    {
        Assert.Equal("table", Purchases.CreatePurchaseAttribute("table").Data!.Attribute.Alias);
        // Creating an alias that already exists is answered with status Error.
        Assert.Equal(ResponceStatus.Error, Purchases.CreatePurchaseAttribute("table").Data!.Status);
        Assert.Contains(Purchases.GetPurchaseAttribute().Data!.Attributes, attribute => attribute is { Alias: "table", ValueType: "str" });
    }

    [Fact]
    public void SmsCode_IsMadeAndKeptForThePhone()
    {
        var sender = new SenderClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);

        Assert.Equal(ResponceStatus.Ok, sender.SendSmsCode("79990000007").Data!.Status);
        // The server keeps the code it sent, four digits, under the phone number, so the test
        // reads it from the store.
        Assert.Matches("^[0-9]{4}$", server.Store.SmsCodes["79990000007"]);
    }

    [Fact]
    public void Promocodes_AreFoundByNumberAndForAUser()
    {
        var promocodes = new PromocodeClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);
        CreateUser("79990000008");

        Assert.Equal("welcome", promocodes.GetPromocodeInfo("WELCOME10").Data!.Promocodes.Single().Group);
        // An unknown number is answered with a message in Data, not an error.
        Assert.Equal("Promocode not found", promocodes.GetPromocodeInfo("NOPE").Data!.Message);
        // Searching "welcome" finds both codes, while the user-specific lookup below returns only
        // WELCOME10.
        Assert.Equal(["WELCOME10", "WELCOME20"], promocodes.SearchPromocode("welcome", Phone("79990000008")).Data!.Promocodes.Select(code => code.Number));
        Assert.Equal(["WELCOME10"], promocodes.GetPromocodesForUser(Phone("79990000008"), "WELCOME").Data!.Promocodes.Select(code => code.Number));
    }

    [Fact]
    public void Basket_TakesCategoriesAndProducts_AndAnswersAProductAddedAgainAsAlreadyExisting()
    {
        var basket = new BasketClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);

        var department = basket.GetDepartments().Data!.Departments.Single();
        // The fixture seeds a single department whose "brand" attribute is "Melme".
        Assert.Equal((SailPlayServerFixture.DepartmentId, "Melme"), (department.Id, department.Attributes.Single(attribute => attribute.AttributeName == "brand").AttributeValue));

        Assert.True(basket.AddCategory("Drinks", "job-drinks").IsSuccessful);
        Assert.True(basket.AddProduct("Tea", "job-tea", "job-drinks").IsSuccessful);
        // Adding the same product again does not count as a failure here; the duplicate shows up
        // only as "already exist" in the response content.
        Assert.Contains("already exist", basket.AddProduct("Tea", "job-tea", "job-drinks").Content);
        // The store keys products by SKU and keeps each product's name and category.
        Assert.Equal(new BasketItem("Tea", "job-drinks"), server.Store.Products["job-tea"]);
    }
}
