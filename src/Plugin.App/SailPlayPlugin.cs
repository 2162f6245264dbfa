/*
 * Builds the SailPlay services at start-up: one shared cache, the configuration read through the
 * terminal, login and basket clients for the first account, and then the basket service. The
 * basket service refreshes the brand and uploads the nomenclature before the constructor returns.
 */
using Clients.SailPlay.Clients;
using LazyCache;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App
{
    /// <summary>
    /// Плагин, который запускает iikoFront: создаёт сервисы и отправляет номенклатуру в SailPlay
    /// </summary>
    public sealed class SailPlayPlugin
    {
        private readonly SimpleResourceService _resourceService;
        private readonly SailPlayBasketService _basketService;

        public SailPlayPlugin(IOperationService operationService,
            ITerminalService terminalService,
            GeneralTerminalInfo terminalInfo,
            IRequestItemProcessingService processingService,
            ILogger logger)
        {
            // One CachingService is passed to the configuration service, both clients and the
            // local cache.
            var appCache = new CachingService();
            var configurationService = new SailPlayPluginConfigurationService(terminalService, terminalInfo, appCache, logger);
            _resourceService = new SimpleResourceService(configurationService);

            // Get() must already return a configuration here, since a null one throws. Only
            // FirstSailPlayAccount is used, for both clients.
            var account = configurationService.Get().FirstSailPlayAccount;
            var loginClient = new LoginClient(account, logger, appCache, processingService);
            // The basket client is given the login client as well as the account.
            var basketClient = new BasketClient(loginClient, account, logger, appCache, processingService);
            _basketService = new SailPlayBasketService(configurationService, new LocalCacheService(appCache), operationService, basketClient, logger);

            // UpdateBrandName is called before SendNomenclature, and both run inside the
            // constructor, so it does not return until they do.
            _basketService.UpdateBrandName();
            _basketService.SendNomenclature();
        }
    }
}
