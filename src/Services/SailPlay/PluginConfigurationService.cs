/*
 * Supplies the plugin's configuration through the SDK's RemoteConfigurationService base, reading
 * plugin_config.json. When loading yields nothing, it falls back to a built-in default. On each
 * configuration update announced by the terminal service, it also publishes an attribute saying
 * whether the plugin is enabled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services.SailPlay;

/// <summary>
/// Реализация чтения параметров конфигурации для плагина
/// </summary>
public sealed class PluginConfigurationService : RemoteConfigurationService<PluginConfig>
{
    private readonly ITerminalService _terminalService;

    public PluginConfigurationService(
        ITerminalService terminalService,
        GeneralTerminalInfo terminalInfo,
        IAppCache appCache,
        ILogger logger)
        : base(terminalService, terminalInfo, appCache, logger)
    {
        _terminalService = terminalService;
        // The handler runs for each configuration update the terminal service announces for
        // PluginConfig.
        terminalService.SubscribeUpdateConfiguration<PluginConfig>(SendConfigurationMarker);
    }

    private void SendConfigurationMarker(PluginConfig config)
    {
        try
        {
            // The attribute is "false" only when PluginDisabled is true; a null config or an unset
            // flag reports "true".
            var attributes = new List<KeyValuePair<string, string>>
            {
                new("Plugin.Configuration.Enabled", config?.PluginDisabled == true ? "false" : "true")
            };
            // Wait blocks the update callback until the terminal service answers. Any failure is
            // logged and swallowed, so one failed send does not stop later updates.
            _terminalService.UpdateAttributesAsync(attributes, CancellationToken.None).Wait();
        }
        catch (Exception e)
        {
            Logger?.Error($"Не удалось отправить атрибут Plugin.Configuration.Enabled. Ошибка: {e.Message}");
        }
    }

    protected override string ConfigFileName => "plugin_config.json";

    public override PluginConfig Load()
    {
        // A null result from the base load is replaced by the default, so Load here never returns
        // null.
        var config = base.Load();
        if (config == null)
        {
            config = GetDefaultConfig();
        }

        return config;
    }

    protected override PluginConfig GetDefaultConfig() =>
        new PluginConfig()
        {
            DarkMode = true,
            Server = "https://example.local"
        };
}
