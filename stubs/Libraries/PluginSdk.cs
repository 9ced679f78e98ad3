// Stand-in for the company's plug-in SDK (Plugin.Sdk), which no registry serves: a configuration
// service that reads its file through the terminal service, caches it, and takes up each update.
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Models
{
    /// <summary>What the front tells of the terminal; nothing here reads it yet.</summary>
    public sealed class GeneralTerminalInfo
    {
    }
}

namespace Plugin.Sdk.Services
{
    public abstract class RemoteConfigurationService<T> where T : class
    {
        private static readonly string CacheKey = typeof(T).FullName;
        private readonly ITerminalService _terminalService;
        private readonly IAppCache _appCache;

        protected RemoteConfigurationService(ITerminalService terminalService, GeneralTerminalInfo terminalInfo, IAppCache appCache, ILogger logger)
        {
            _terminalService = terminalService;
            _appCache = appCache;
            Logger = logger;
            terminalService.SubscribeUpdateConfiguration<T>(config => _appCache.Add(CacheKey, config));
        }

        protected ILogger Logger { get; }

        protected abstract string ConfigFileName { get; }

        public T Get() => _appCache.GetOrAdd(CacheKey, Load);

        /// <summary>The file's content, or null when there is none.</summary>
        public virtual T Load()
        {
            var json = _terminalService.GetConfiguration(ConfigFileName);
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        protected abstract T GetDefaultConfig();
    }
}
