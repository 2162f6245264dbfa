// Plays iikoFront, the host: loads the menu into the host's operation service, points the terminal at its configuration
// folder, starts the plug-in, then pushes the configuration once, as the management server would.
// Usage: Front <menu.json> <folder with sailplay_plugin_config.json>
using Newtonsoft.Json;
using Plugin.App;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Models;
using Resto.Front.Api;
using Serilog;
using TerminalMonitoring.Sdk.Services;

Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
var terminal = new TerminalService.Sdk.Services.TerminalService();

new SailPlayPlugin(new MenuOperationService(args[0]), terminal, new GeneralTerminalInfo { ConfigurationFolder = args[1] },
    new LoggingRequestItemProcessingService(Log.Logger), Log.Logger);

terminal.PushConfiguration(JsonConvert.DeserializeObject<SailPlayPluginConfig>(File.ReadAllText(Path.Combine(args[1], "sailplay_plugin_config.json"))));
foreach (var attribute in terminal.Attributes)
    Console.WriteLine($"Attribute sent: {attribute.Key} = {attribute.Value}");
