// Stand-in for Plugin.Sdk, the maker's plug-in SDK (not served by any registry):
// the configuration service, the terminal info it needs, the local cache and the logger extension the plug-in calls.
using System;
using System.IO;
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Models
{
    public class GeneralTerminalInfo
    {
        /// <summary>The folder that holds the terminal's configuration files.</summary>
        public string ConfigurationFolder { get; set; }
    }
}

namespace Plugin.Sdk.Services
{
    /// <summary>A plug-in configuration read from a JSON file in the terminal's configuration folder.</summary>
    public abstract class RemoteConfigurationService<T> where T : class
    {
        private readonly GeneralTerminalInfo _terminalInfo;
        private readonly IAppCache _appCache;

        protected RemoteConfigurationService(ITerminalService terminalService, GeneralTerminalInfo terminalInfo, IAppCache appCache, ILogger logger)
        {
            _terminalInfo = terminalInfo;
            _appCache = appCache;
            Logger = logger;
        }

        protected ILogger Logger { get; }

        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        /// <summary>Reads the configuration file; null when there is none.</summary>
        public virtual T Load()
        {
            var path = Path.Combine(_terminalInfo.ConfigurationFolder ?? "", ConfigFileName);
            if (!File.Exists(path))
            {
                Logger?.Information("Configuration file {Path} not found", path);
                return null;
            }

            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        /// <summary>The loaded configuration, cached.</summary>
        public T Get()
        {
            return _appCache.GetOrAdd($"configuration-{ConfigFileName}", Load);
        }
    }
}

namespace Plugin.Sdk.Interfaces
{
    public interface ILocalCacheService
    {
        T Get<T>(string key);

        void Insert(string key, object value);
    }
}

namespace Plugin.Sdk.Services
{
    public class LocalCacheService : Interfaces.ILocalCacheService
    {
        private readonly IAppCache _appCache;

        public LocalCacheService(IAppCache appCache)
        {
            _appCache = appCache;
        }

        public T Get<T>(string key) => _appCache.Get<T>(key);

        public void Insert(string key, object value) => _appCache.Add(key, value);
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class LoggerExtensions
    {
        /// <summary>A logger whose events are not sent on to Sentry.</summary>
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);
    }
}
