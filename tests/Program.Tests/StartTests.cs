/*
 * Runs the example host end to end. It starts the server over https on a free port with a
 * certificate file, copies the example's config with the port swapped in, and runs Front.dll as a
 * child process with the sample menu. It then checks the child's output and the categories and
 * products the server received.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Program.Tests;

public sealed class StartTests
{
    [Fact]
    public async Task TheHostExample_StartsThePlugin_WhichSendsTheSampleMenuOverHttps()
    {
        // Maps this test's output directory to the example's output directory by swapping the path
        // segment, which relies on both builds sharing one layout.
        var frontOutput = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Program.Tests"), Path.Combine("examples", "Front"));
        var folder = Directory.CreateTempSubdirectory().FullName;
        // A free port is found by binding to port 0 and releasing it at once.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        await using var app = SailPlayServer.Build(["--urls", $"https://localhost:{port}", "--DepartmentId", "42", "--DepartmentKey", "department-key",
            "--PinCode", "1234", "--CertFile", Path.Combine(folder, "cert.pem")]);
        await app.StartAsync();
        // The example config sits three levels above its output directory. Its port "5443" is
        // replaced with the port the server actually uses.
        File.WriteAllText(Path.Combine(folder, "sailplay_plugin_config.json"),
            File.ReadAllText(Path.Combine(frontOutput, "..", "..", "..", "sailplay_plugin_config.json")).Replace("5443", port.ToString()));

        // SSL_CERT_FILE points the child at the certificate file given to the server, so its https
        // calls can trust that server.
        var start = new ProcessStartInfo("dotnet", [Path.Combine(frontOutput, "Front.dll"), Path.Combine(frontOutput, "menu.json"), folder])
        {
            RedirectStandardOutput = true,
            Environment = { ["SSL_CERT_FILE"] = Path.Combine(folder, "cert.pem") }
        };
        using var front = Process.Start(start)!;
        // Reading the output to the end before waiting keeps a full pipe from blocking the child.
        var output = await front.StandardOutput.ReadToEndAsync();
        await front.WaitForExitAsync();

        Assert.Contains("Attribute sent: SailPlay.StoreDepartment.Id = 42", output);
        var store = app.Services.GetRequiredService<SailPlayStore>();
        // The keys are sorted because the test relies on no particular dictionary order.
        Assert.Equal(["coffee", "cold-coffee", "desserts"], store.Categories.Keys.Order());
        Assert.Equal(new BasketItem("Melme Cold coffee", "coffee"), store.Categories["cold-coffee"]);
        Assert.Equal(["cappuccino", "cheesecake", "espresso", "iced-latte", "paper-bag"], store.Products.Keys.Order());
        Assert.Equal(new BasketItem("Melme Iced latte", "cold-coffee"), store.Products["iced-latte"]);
    }
}
