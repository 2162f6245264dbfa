/*
 * Tests the client library's own rules: how request parameters are named and written, when a
 * config counts as valid, what an unconfigured client returns, how SafeExecute retries, what
 * CachedExecute keeps, and what MonitoringMessageHandler records. ClientRuleTests needs no server:
 * it uses a port nothing listens on, or an in-process HttpMessageHandler. ClientServerRuleTests
 * talks to the shared server fixture. Every test reads its results from a ClientContext, whose
 * Items queue gets one RequestItem per HTTP request and whose Log queue gets each rendered log
 * line.
 */
using System.Net;
using System.Net.Sockets;
using Clients.General.Extensions;
using Clients.SailPlay.Clients;
using Clients.SailPlay.DelegatingHandler;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using RestSharp;
using Xunit;

namespace Program.Tests;

public sealed class ClientRuleTests
{
    [Fact]
    public void GetParamName_ReadsTheParamNameOfAParameterEnum()
    {
        // The enum member maps to its wire name, so UserIdParam.UserPhone becomes "user_phone".
        Assert.Equal("user_phone", UserIdParam.UserPhone.GetParamName());
        Assert.Equal("from_user_id", FromUserParam.UserId.GetParamName());
    }

    [Fact]
    public void AddParameterIfNotNull_SkipsNullAndUndefined_AndWritesDatesAndObjects()
    {
        // Parameters with a null value or Gender.Undefined are dropped. DateTime and
        // DateTimeOffset values become date-only text. The offset value keeps its own local date:
        // 23:00 at +03:00 stays 2024-02-29. The list is written as JSON. The enum-keyed overload
        // takes its name from the key and writes Gender.Female as the number 2.
        var request = new RestRequest()
            .AddParameterIfNotNull("none", (object)null)
            .AddParameterIfNotNull("sex", (object)Gender.Undefined)
            .AddParameterIfNotNull("born", (object)new DateTime(1990, 5, 1, 13, 0, 0))
            .AddParameterIfNotNull("since", (object)new DateTimeOffset(2024, 2, 29, 23, 0, 0, TimeSpan.FromHours(3)))
            .AddParameterIfNotNull("tags", new List<string> { "VIP" })
            .AddParameterIfNotNull(new KeyValuePair<UpdateUserParam, object>(UpdateUserParam.Sex, Gender.Female));

        // The surviving parameters appear in the order they were added, so the enum-keyed pair
        // ends up last.
        Assert.Equal(["born=1990-05-01", "since=2024-02-29", "tags=[\"VIP\"]", "sex=2"], request.Parameters.Select(parameter => $"{parameter.Name}={parameter.Value}"));
    }

    /// <summary>
    /// The first row is valid, and each later row breaks one field: a blank id, a key of "0", or a
    /// null pin.
    /// </summary>
    [Theory]
    [InlineData("42", "key", "1234", true)]
    [InlineData(" ", "key", "1234", false)]
    [InlineData("42", "0", "1234", false)]
    [InlineData("42", "key", null, false)]
    public void IsValid_RefusesABlankOrZeroField(string id, string key, string pin, bool valid)
    {
        Assert.Equal(valid, new SailPlayConfig { StoreDepartmentId = id, StoreDepartmentKey = key, PinCode = pin }.IsValid());
    }

    [Fact]
    public void AnUnconfiguredClient_AnswersWithoutSendingARequest()
    {
        // Id "0" and an empty key and pin make this config invalid.
        var context = new ClientContext(new SailPlayConfig { Server = "http://localhost:9", StoreDepartmentId = "0", StoreDepartmentKey = "", PinCode = "" });
        var users = new UserClient(context.Login, context.Config, context.Logger, context.Cache, context);

        Assert.Equal("Plugin is not configured", users.GetUserInfo(new(UserIdParam.UserPhone, "79990000000")).ErrorMessage);
        Assert.Equal("Plugin is not configured", context.Login.Login().ErrorMessage);
        // Items stays empty, which shows that both calls return their error before any request
        // reaches the HTTP pipeline.
        Assert.Empty(context.Items);
    }

    [Fact]
    public void SafeExecute_TriesAgainWhileNoAnswerComes_AndGivesUpAfterItsCount()
    {
        // Binding to port 0 makes the OS pick a free port. Stopping the listener leaves a port
        // where every connection is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var context = new ClientContext(new SailPlayConfig { Server = $"http://127.0.0.1:{closedPort}" });
        // ConfigureMessageHandler wraps the client's own handler, so the monitoring handler sees
        // every attempt, failed ones included.
        var client = new RestClient(new RestClientOptions(context.Config.Server)
        {
            ConfigureMessageHandler = handler => new MonitoringMessageHandler(context.Logger, context) { InnerHandler = handler }
        });

        // With a count of 3, every attempt fails to connect. That leaves three items, each with an
        // exception type, and a final response whose status is Error.
        var response = client.SafeExecute(new RestRequest("api/v2/users/info/"), context.Logger, 3, 0, null);

        Assert.Equal(ResponseStatus.Error, response.ResponseStatus);
        Assert.Equal(3, context.Items.Count);
        Assert.All(context.Items, item => Assert.NotNull(item.ResponseExceptionType));
    }

    [Fact]
    public void MonitoringMessageHandler_HandsOnAnAnswerThatIsNotJson()
    {
        var context = new ClientContext(new SailPlayConfig { Server = "http://localhost:9" });
        // The ErrorPage handler replaces the network, so the request never leaves the process.
        var client = new RestClient(new RestClientOptions(context.Config.Server)
        {
            ConfigureMessageHandler = _ => new MonitoringMessageHandler(context.Logger, context) { InnerHandler = new ErrorPage() }
        });

        // A 502 reply with an HTML body is passed on unchanged. It is recorded as a single item
        // with no exception type, even though the body is not JSON.
        var response = client.Execute(new RestRequest("api/v2/users/info/"), context.Logger, null);

        Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
        Assert.Equal("<html>Bad gateway</html>", response.Content);
        Assert.Null(Assert.Single(context.Items).ResponseExceptionType);
    }

    /// <summary>A proxy in front of SailPlay that answers with its own HTML page.</summary>
    private sealed class ErrorPage : HttpMessageHandler
    {
        /// <summary>
        /// Answers every request with a fixed 502 and an HTML body, without any I/O.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadGateway) { RequestMessage = request, Content = new StringContent("<html>Bad gateway</html>") });
    }
}

/// <summary>
/// Belonging to the "SailPlay" collection means these tests share one SailPlayServerFixture with
/// PluginTests, and xUnit runs the collection's tests one at a time.
/// </summary>
[Collection("SailPlay")]
public sealed class ClientServerRuleTests(SailPlayServerFixture server)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Items, Log and the cache start empty every
    /// time. The server's Store is shared and keeps its data between tests.
    /// </summary>
    private readonly ClientContext _context = new(server.Config());

    [Fact]
    public void CachedExecute_AnswersARepeatFromTheCache_ButNotAFailure()
    {
        var promocodes = new PromocodeClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);
        promocodes.GetPromocodeInfo("SUMMER");
        // The repeated "SUMMER" lookup is answered from the cache, so only two requests reach the
        // promocode path.
        promocodes.GetPromocodeInfo("SUMMER");
        promocodes.GetPromocodeInfo("WELCOME10");
        Assert.Equal(2, _context.Items.Count(item => item.RequestPath == "/api/v2/promocodes/info/"));

        var client = new RestClient(new RestClientOptions(server.Url)
        {
            ConfigureMessageHandler = handler => new MonitoringMessageHandler(_context.Logger, _context) { InnerHandler = handler }
        });
        // The unknown path gets a failure from the server. Both calls reach the server, so the
        // failure was not cached for the one-minute lifetime.
        client.CachedExecute<object>(new RestRequest("api/v2/unknown/"), _context.Logger, _context.Cache, TimeSpan.FromMinutes(1));
        client.CachedExecute<object>(new RestRequest("api/v2/unknown/"), _context.Logger, _context.Cache, TimeSpan.FromMinutes(1));
        Assert.Equal(2, _context.Items.Count(item => item.RequestPath == "/api/v2/unknown/"));
    }

    [Fact]
    public void MonitoringMessageHandler_HandsOnOneItemARequest_WithItsStatus()
    {
        var basket = new BasketClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context);
        basket.AddCategory("Soups", "rule-soups");
        // The first basket call triggers a login request, and the second reuses it. The call with
        // the extra argument "no-such-sku" still gets HTTP OK, but its failure is recorded as
        // SailPlayResponseException.
        basket.AddCategory("Pies", "rule-pies", "no-such-sku");

        Assert.Equal(["/api/v2/login/", "/api/v2/basket/categories/add/", "/api/v2/basket/categories/add/"], _context.Items.Select(item => item.RequestPath));
        Assert.All(_context.Items, item => Assert.Equal("OK", item.ResponseStatusCode));
        Assert.Equal([null, null, "SailPlayResponseException"], _context.Items.Select(item => item.ResponseExceptionType));
    }

    [Fact]
    public void TheLog_ShowsARequestsParameters_ButNotTheTokenNorTheLoginForm()
    {
        new BasketClient(_context.Login, _context.Config, _context.Logger, _context.Cache, _context).AddCategory("Soups", "log-soups");

        // The assertions require the log to show the request's parameters as name=value pairs
        // joined by '&'. The token used for the request and the "pin_code" login field must not
        // appear.
        var log = string.Join("\n", _context.Log);
        Assert.Contains("name=Soups&sku=log-soups", log);
        Assert.DoesNotContain(_context.Login.Login().Data.Token, log);
        Assert.DoesNotContain("pin_code", log);
    }
}
