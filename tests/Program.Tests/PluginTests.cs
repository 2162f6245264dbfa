/*
 * Tests the plugin services against the shared server. They cover loading the configuration from a
 * JSON file, pushing a configuration to the terminal, the basket service's brand lookup and menu
 * upload, and the theme choice. Configuration writes sailplay_plugin_config.json into a per-test
 * temporary folder before building the configuration service. BasketService connects that service
 * to this test's cache, logger and BasketClient, so the uploads land in the fixture's Store, where
 * the tests read them back.
 */
using Clients.SailPlay.Clients;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Xunit;

namespace Program.Tests;

[Collection("SailPlay")]
public sealed class PluginTests(SailPlayServerFixture server)
{
    private readonly ClientContext _context = new(server.Config());
    /// <summary>
    /// The tests read the attributes that the pushed configuration produced from this terminal.
    /// </summary>
    private readonly TerminalService.Sdk.Services.TerminalService _terminal = new();
    /// <summary>
    /// Each test instance gets its own temporary folder, so config and menu files never collide
    /// between tests.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// A null configJson leaves the folder without a config file, so Load falls back to its
    /// defaults. The configuration service gets the cache of a fresh ClientContext, not
    /// _context.Cache.
    /// </summary>
    private SailPlayPluginConfigurationService Configuration(string? configJson)
    {
        if (configJson != null)
            File.WriteAllText(Path.Combine(_folder, "sailplay_plugin_config.json"), configJson);
        return new SailPlayPluginConfigurationService(_terminal, new GeneralTerminalInfo { ConfigurationFolder = _folder }, new ClientContext(server.Config()).Cache, _context.Logger);
    }

    /// <summary>
    /// The menu is passed with the null-forgiving operator. Tests that only call UpdateBrandName or
    /// GetSendingSettings leave it out.
    /// </summary>
    private SailPlayBasketService BasketService(SailPlayPluginConfigurationService configuration, IOperationService? menu = null) =>
        new(configuration, new LocalCacheService(_context.Cache), menu!, new BasketClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context), _context.Logger);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SendNomenclature_SendsTheMenusGroupsAndActiveProducts_AndEditsAProductAlreadyThere(bool byId)
    {
        // The ids stand for: 0 the Drinks group, 1 the nested Tea group, 2 Water, 3 Green, 4 the
        // inactive Old product, and 5 Bag, a top-level product. Sku picks the id or the code to
        // match SendNomenclatureById.
        var ids = Enumerable.Range(0, 6).Select(_ => Guid.NewGuid()).ToArray();
        string Sku(int index, string code) => byId ? ids[index].ToString() : code;
        var configuration = Configuration($$"""{"FirstSailPlayAccount": {"StoreDepartmentId": "42"}, "SendNomenclatureById": {{(byId ? "true" : "false")}}}""");
        File.WriteAllText(Path.Combine(_folder, "menu.json"), $$"""
            {"groups": [{"id": "{{ids[0]}}", "name": "Drinks", "code": "drinks", "products": [{"id": "{{ids[2]}}", "name": "Water", "code": "water"}],
                         "groups": [{"id": "{{ids[1]}}", "name": "Tea", "code": "tea", "products": [
                             {"id": "{{ids[3]}}", "name": "Green", "code": "green"}, {"id": "{{ids[4]}}", "name": "Old", "code": "old", "isActive": false}]}]}],
             "products": [{"id": "{{ids[5]}}", "name": "Bag", "code": "bag"}]}
            """);
        var basket = new BasketClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);
        // Drinks and a product named "Stale" exist on the server beforehand, so the upload must
        // edit them rather than add them. The final Water name shows the edit happened.
        basket.AddCategory("Drinks", Sku(0, "drinks"));
        basket.AddProduct("Stale", Sku(2, "water"), Sku(0, "drinks"));
        var service = BasketService(configuration, new MenuOperationService(Path.Combine(_folder, "menu.json")));

        // UpdateBrandName must run first, because the uploaded names carry the brand followed by a
        // space.
        service.UpdateBrandName();
        service.SendNomenclature();

        // Top-level groups and products get a null parent, nested ones get their group's sku, and
        // the inactive product is not sent.
        Assert.Equal(new BasketItem("Melme Drinks", null), server.Store.Categories[Sku(0, "drinks")]);
        Assert.Equal(new BasketItem("Melme Tea", Sku(0, "drinks")), server.Store.Categories[Sku(1, "tea")]);
        Assert.Equal(new BasketItem("Melme Water", Sku(0, "drinks")), server.Store.Products[Sku(2, "water")]);
        Assert.Equal(new BasketItem("Melme Green", Sku(1, "tea")), server.Store.Products[Sku(3, "green")]);
        Assert.Equal(new BasketItem("Melme Bag", null), server.Store.Products[Sku(5, "bag")]);
        Assert.False(server.Store.Products.ContainsKey(Sku(4, "old")));
    }

    [Fact]
    public void UpdateBrandName_CachesTheConfiguredDepartmentsBrand_AndNothingWhenItHasNone()
    {
        // Department 43 has no brand on the server, and the cached brand is then the empty string.
        var other = BasketService(Configuration("""{"FirstSailPlayAccount": {"StoreDepartmentId": "43"}}"""));
        other.UpdateBrandName();
        Assert.Equal("", other.GetSendingSettings().Brand);

        var service = BasketService(Configuration("""{"FirstSailPlayAccount": {"StoreDepartmentId": "42"}}"""));
        service.UpdateBrandName();
        Assert.Equal("Melme", service.GetSendingSettings().Brand);
    }

    [Fact]
    public void Load_GivesDefaults_FillsAMissingAccount_AndTurnsHttpIntoHttps()
    {
        // Without a file, Load gives the https default server, DarkMode true and a card-number
        // range of "10". A file without an account gets the default account but keeps its other
        // fields. An http server address becomes https, with host and port kept.
        var defaults = Configuration(null).Load();
        Assert.Equal(("https://sailplay.ru", true, "10"), (defaults.FirstSailPlayAccount.Server, defaults.DarkMode, defaults.RangeCountCharCardNumber));

        var noAccount = Configuration("""{"DarkMode": false}""").Load();
        Assert.Equal(("https://sailplay.ru", false), (noAccount.FirstSailPlayAccount.Server, noAccount.DarkMode));

        Assert.Equal("https://sailplay.example:8443", Configuration("""{"FirstSailPlayAccount": {"Server": "http://sailplay.example:8443"}}""").Load().FirstSailPlayAccount.Server);
    }

    [Fact]
    public void APushedConfiguration_SendsTheStoreDepartmentId()
    {
        // The configuration service is built only for what its constructor does with _terminal.
        // The pushed configuration then turns into the department-id attribute.
        Configuration(null);

        _terminal.PushConfiguration(new SailPlayPluginConfig { FirstSailPlayAccount = new() { StoreDepartmentId = "42" } });

        Assert.Equal("42", _terminal.Attributes["SailPlay.StoreDepartment.Id"]);
    }

    [Theory]
    [InlineData("""{"DarkMode": true}""", "Dark")]
    [InlineData("""{"DarkMode": false}""", "Light")]
    public void SimpleResourceService_PicksTheThemeDarkModeNames(string configJson, string theme)
    {
        // DarkMode true picks "Dark" and false picks "Light".
        Assert.Equal(theme, new SimpleResourceService(Configuration(configJson)).Theme);
    }
}
