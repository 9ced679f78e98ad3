// Stand-in for the local terminal service (TerminalService.Sdk) over a folder: the environment
// variable TERMINAL_SERVICE_DIR, else the working folder. Configuration files are read from it and
// watched for changes; attributes are merged into attributes.json there.
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalService
    {
        /// <summary>The configuration file's content, or null when there is none.</summary>
        string GetConfiguration(string fileName);

        /// <summary>The handler gets the new content of each configuration file read before, when it changes.</summary>
        void SubscribeUpdateConfiguration<T>(Action<T> handler);

        Task UpdateAttributesAsync(IEnumerable<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken);
    }
}

namespace TerminalService.Sdk
{
    public sealed class TerminalServiceClient : ITerminalService
    {
        private readonly string _directory = Environment.GetEnvironmentVariable("TERMINAL_SERVICE_DIR") ?? Directory.GetCurrentDirectory();
        private readonly ConcurrentDictionary<string, bool> _configurationFiles = new();
        private readonly object _attributesLock = new();
        private readonly ILogger _logger;
        private readonly FileSystemWatcher _watcher;
        private event Action<string> ConfigurationUpdated;

        public TerminalServiceClient(ILogger logger)
        {
            _logger = logger;
            _watcher = new FileSystemWatcher(_directory, "*.json") { EnableRaisingEvents = true };
            _watcher.Changed += OnFileChanged;
            _watcher.Created += OnFileChanged;
            _watcher.Renamed += OnFileChanged;
        }

        public string GetConfiguration(string fileName)
        {
            _configurationFiles[fileName] = true;
            var path = Path.Combine(_directory, fileName);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void SubscribeUpdateConfiguration<T>(Action<T> handler) =>
            ConfigurationUpdated += json => handler(JsonConvert.DeserializeObject<T>(json));

        public Task UpdateAttributesAsync(IEnumerable<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken)
        {
            var path = Path.Combine(_directory, "attributes.json");
            lock (_attributesLock)
            {
                var stored = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : [];
                foreach (var (key, value) in attributes)
                {
                    stored[key] = value;
                    _logger.Information("Terminal service: attribute {Key} = {Value}", key, value);
                }

                File.WriteAllText(path, JsonConvert.SerializeObject(stored, Formatting.Indented));
            }

            return Task.CompletedTask;
        }

        /// <summary>A file caught half written is skipped; the write's next change event brings it whole.</summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (!_configurationFiles.ContainsKey(e.Name))
            {
                return;
            }

            try
            {
                var json = File.ReadAllText(e.FullPath);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    ConfigurationUpdated?.Invoke(json);
                }
            }
            catch (Exception exception) when (exception is IOException or JsonException)
            {
                _logger.Warning("Terminal service: {File} not read: {Message}", e.Name, exception.Message);
            }
        }
    }
}
