namespace Plugin.App.Models.Configs;

/// <summary>plugin_config.json, read through the terminal service.</summary>
public sealed class PluginConfig
{
    public bool DarkMode { get; set; }
    public string Server { get; set; }
    public bool PluginDisabled { get; set; }
    public OrdersSyncConfig OrdersSync { get; set; }
}

public sealed class OrdersSyncConfig
{
    public bool Enabled { get; set; }
    public string BaseUrl { get; set; }
    public string OrgStructureBaseUrl { get; set; }
    public int FlushIntervalMs { get; set; }
    /// <summary>Null when missing, so that the sync takes its default.</summary>
    public int? BatchMaxSize { get; set; }
}
