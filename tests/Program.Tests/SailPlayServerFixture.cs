/*
 * Holds the shared test setup. SailPlayServerFixture starts the server host once per collection on
 * a port the OS picks, reads the real URL after start-up, and builds client configs that match the
 * host's credentials. ClientContext is both the monitoring service and the Serilog sink. One
 * object therefore gathers every RequestItem and every rendered log line from the clients built on
 * it, along with its own cache and LoginClient.
 */
using System.Collections.Concurrent;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalMonitoring.Sdk.Models;
using Xunit;

namespace Program.Tests;

/// <summary>The SailPlay stand-in, started once on 127.0.0.1 over http for the tests that need it.</summary>
public sealed class SailPlayServerFixture : IAsyncLifetime
{
    /// <summary>
    /// The host is started with these credentials, and Config copies them so clients can log in.
    /// </summary>
    public const string DepartmentId = "42", DepartmentKey = "department-key", PinCode = "1234";

    /// <summary>
    /// xUnit calls InitializeAsync before any test uses the fixture, so _app is set by then.
    /// </summary>
    private WebApplication _app = null!;

    public string Url { get; private set; } = "";

    /// <summary>
    /// Resolved from the host's service container, so tests can inspect what the clients sent.
    /// </summary>
    public SailPlayStore Store => _app.Services.GetRequiredService<SailPlayStore>();

    public async Task InitializeAsync()
    {
        _app = SailPlayServer.Build(["--urls", "http://127.0.0.1:0", "--DepartmentId", DepartmentId, "--DepartmentKey", DepartmentKey, "--PinCode", PinCode]);
        await _app.StartAsync();
        // The real port is known only once the host has started, because it was bound to port 0.
        Url = _app.Urls.First();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    /// <summary>
    /// The pinCode parameter lets a test build a config with a different pin.
    /// </summary>
    public SailPlayConfig Config(string pinCode = PinCode) =>
        new() { Server = Url, StoreDepartmentId = DepartmentId, StoreDepartmentKey = DepartmentKey, PinCode = pinCode };
}

[CollectionDefinition("SailPlay")]
public sealed class SailPlayCollection : ICollectionFixture<SailPlayServerFixture>;

/// <summary>What a program hands to the clients: a cache, a logger and the monitoring service, here ones that keep the log and the items.</summary>
public sealed class ClientContext : IRequestItemProcessingService, ILogEventSink
{
    public ConcurrentQueue<RequestItem> Items { get; } = new();

    /// <summary>
    /// Each context has its own in-memory cache, so cached answers never cross between contexts.
    /// </summary>
    public IAppCache Cache { get; } = new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));

    public ConcurrentQueue<string> Log { get; } = new();

    public ILogger Logger { get; }

    public SailPlayConfig Config { get; }

    public LoginClient Login { get; }

    public ClientContext(SailPlayConfig config)
    {
        Config = config;
        // The logger writes into this object's Emit, which fills Log.
        Logger = new LoggerConfiguration().WriteTo.Sink(this).CreateLogger();
        Login = new LoginClient(config, Logger, Cache, this);
    }

    public void AcceptModel(RequestItem item) => Items.Enqueue(item);

    /// <summary>
    /// RenderMessage fills the message template with the event's property values, and this text is
    /// what the log assertions search.
    /// </summary>
    public void Emit(LogEvent logEvent) => Log.Enqueue(logEvent.RenderMessage());
}
