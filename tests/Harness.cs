using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.App;
using Resto.Front.Api;
using Servers;
using Xunit;

// PluginContext and TERMINAL_SERVICE_DIR are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

/// <summary>The front, the terminal service folder and the servers that a test runs the plug-in with.</summary>
internal static class Harness
{
    public const string Unknown = "00000000-0000-0000-0000-0000000000ff";

    /// <summary>
    /// The server stand-in runs in this process, and each sync tick blocks a pool thread while a flush is under
    /// way, so the pool starts with room for both.
    /// </summary>
    static Harness() => ThreadPool.SetMinThreads(64, 64);

    public static string Folder => Environment.GetEnvironmentVariable("TERMINAL_SERVICE_DIR");

    /// <summary>
    /// Loads the in-memory front from stubs/data into PluginContext and points the terminal service at a new
    /// folder, holding a plugin_config.json that syncs orders to ordersUrl if that is given.
    /// </summary>
    public static InMemoryFront Front(string ordersUrl = null, string orgStructureUrl = null, int flushIntervalMs = 600_000)
    {
        Environment.SetEnvironmentVariable("TERMINAL_SERVICE_DIR", Directory.CreateTempSubdirectory().FullName);
        if (ordersUrl != null)
        {
            var sync = new { Enabled = true, BaseUrl = ordersUrl, OrgStructureBaseUrl = orgStructureUrl ?? ordersUrl, FlushIntervalMs = flushIntervalMs };
            File.WriteAllText(Path.Combine(Folder, "plugin_config.json"), JsonConvert.SerializeObject(new { OrdersSync = sync }));
        }

        var front = InMemoryFront.Load("data/catalog.json");
        PluginContext.Operations = front;
        PluginContext.Notifications = front;
        return front;
    }

    public static string FreeUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}/";
    }

    public static OrchestratorServer Server(string url, string contextsFile = "data/org-structure.json") => new(url, contextsFile);

    /// <summary>Runs the route on its payload from stubs/data, the order changed by edit, and returns OrderInfo.</summary>
    public static JToken Task(this FrontPlugin plugin, string route, Action<JObject> edit = null, Guid? taskId = null)
    {
        var payload = JObject.Parse(File.ReadAllText(route == "CreateHall" ? "data/create-hall.json" : "data/create-delivery.json"));
        edit?.Invoke((JObject)payload["order"]);
        return JObject.Parse(plugin.HandleTask(route, taskId ?? Guid.NewGuid(), payload.ToString()))["OrderInfo"];
    }

    public static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            Thread.Sleep(100);
        }

        Assert.True(condition());
    }
}
