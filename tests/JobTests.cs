/*
 * Runs FrontPlugin end to end against the in-memory front that Harness.Front sets up. Where a URL
 * is given, a local server from Harness.Server stands behind it, and its Orders map keeps the last
 * snapshot received for each POS order id. The tests drive the plugin through named tasks and read
 * the result both from the returned JSON and from the front's own orders. Snapshots are held in a
 * buffer and only leave on a flush, either on a timer or at Dispose. Configuration is read through
 * TerminalServiceClient, and it reacts to plugin_config.json being rewritten in Harness.Folder.
 */
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Serilog;
using TerminalService.Sdk;
using Xunit;

namespace Plugin.Tests;

public class JobTests
{
    [Fact]
    public void Start_runs_the_orders_sync_and_dispose_sends_what_is_left()
    {
        var url = Harness.FreeUrl();
        using var server = Harness.Server(url);
        Harness.Front(url);
        var plugin = new FrontPlugin();
        var posId = (string)plugin.Task("CreateDelivery")["PosId"];
        // Nothing has reached the server right after the task, so the snapshot is waiting in the
        // buffer; the check after Dispose shows that disposing flushes it, with a fresh delivery
        // sent as "created".
        Assert.Empty(server.Orders);

        // Disposed by hand rather than with using, because the last assertion must run after the
        // flush that disposing sets off.
        plugin.Dispose();

        Assert.Equal("created", (string)server.Orders[posId]["Order"]["Status"]);
    }

    [Fact]
    public void CreateDelivery_task_creates_the_delivery_order()
    {
        var front = Harness.Front();
        using var plugin = new FrontPlugin();
        var taskId = Guid.NewGuid();

        var info = plugin.Task("CreateDelivery", taskId: taskId);

        var order = (DeliveryOrder)front.GetOrders().Single();
        // Id echoes the task id, and PosId is the front's own order id. Number is 1 because
        // InMemoryFront numbers orders from its count plus one, and this front is fresh.
        Assert.Equal(new object[] { taskId, order.Id, 1, 970m, "Success" },
            new object[] { (Guid)info["Id"], (Guid)info["PosId"], (int)info["Number"], (decimal)info["Sum"], (string)info["CreationStatus"] });
        Assert.Equal((taskId, "Courier", DeliveryStatus.New), (order.DeliveryId, order.OrderType.Name, order.DeliveryStatus));
        // Each ProductItem's ResultSum is its amount times its price.
        Assert.Equal(new[] { 900m, 120m }, order.Items.Cast<ProductItem>().Select(x => x.ResultSum));
        Assert.Equal(970m, order.ProcessedPaymentsSum);
        Assert.Equal("Lee", ((Client)order.Client).Surname);
        Assert.Equal(("Elm street, 12", 55.75), (order.Address.Line1, order.Latitude));
        // A route with no handler is refused with NotSupportedException.
        Assert.Throws<NotSupportedException>(() => plugin.HandleTask("Nothing", taskId, "{}"));
        // With isTrustedPrices set, the request's price of 525 replaces the one that gave the
        // first item 900. The sum rises by 1120 − 970 = 150, which fits an amount of 2 (2 × 525 =
        // 1050 against 2 × 450 = 900).
        Assert.Equal(1120m, (decimal)plugin.Task("CreateDelivery", x => (x["isTrustedPrices"], x["items"][0]["price"]) = (true, 525))["Sum"]);
    }

    [Fact]
    public void CreateHall_task_creates_the_table_order()
    {
        var front = Harness.Front();
        using var plugin = new FrontPlugin();

        var info = plugin.Task("CreateHall");

        var order = (Order)front.GetOrders().Single();
        Assert.Equal(new object[] { "a0000000-0000-0000-0000-000000000001", order.Id, 1, 450m },
            new object[] { (string)info["Id"], (Guid)info["PosId"], (int)info["Number"], (decimal)info["Sum"] });
        Assert.Equal((2, 2, "Window", "+15550100002", true),
            (order.Tables.Single().Number, order.GuestsCount, order.TabName, order.Phone, order.CustomerCommentToHeader));
        Assert.Equal(("Bob", 450m), (((Client)order.Client).Name, order.Payments.Single().Sum));
    }

    [Fact]
    public void Delivery_changes_reach_the_orders_orchestrator_with_unit_and_brand()
    {
        var url = Harness.FreeUrl();
        using var server = Harness.Server(url);
        // A flush interval of 100 ms makes the buffer flush on a timer, so the test can wait for
        // arrival without disposing the plugin.
        var front = Harness.Front(url, flushIntervalMs: 100);
        using var plugin = new FrontPlugin();
        // A hall order is created as well, yet Assert.Single below shows that only the delivery
        // reaches the server.
        plugin.Task("CreateHall");
        var posId = (string)plugin.Task("CreateDelivery")["PosId"];
        Harness.WaitFor(() => server.Orders.ContainsKey(posId));
        var created = server.Orders[posId];

        // The status changes on the front directly, not through a task, so only the plugin's
        // handling of the front's change events can carry it to the server.
        front.ChangeDeliveryStatus(front.TryGetDeliveryOrderById(Guid.Parse(posId)), DeliveryStatus.OnWay);

        Harness.WaitFor(() => (string)server.Orders[posId]["Order"]["Status"] == "sent");
        Assert.Single(server.Orders);
        // The update replaces the entry under the same PosId with a later Timestamp rather than
        // adding a second one.
        Assert.True((long)server.Orders[posId]["Timestamp"] > (long)created["Timestamp"]);
        Assert.Equal(("80000000-0000-0000-0000-000000000001", "90000000-0000-0000-0000-000000000001", "10000000-0000-0000-0000-000000000001"),
            ((string)created["UnitId"], (string)created["BrandId"], (string)created["TerminalGroupId"]));
    }

    [Fact]
    public void Configuration_is_read_through_the_terminal_service_and_updates_are_reported()
    {
        Harness.Front();
        ILogger logger = new LoggerConfiguration().CreateLogger();
        var cache = new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
        var configuration = new PluginConfigurationService(new TerminalServiceClient(logger), new GeneralTerminalInfo(), cache, logger);
        // The initial values come from the configuration the harness provides: dark mode on, the
        // example server, and no OrdersSync section.
        Assert.Equal((true, "https://example.local", null), (configuration.Get().DarkMode, configuration.Get().Server, configuration.Get().OrdersSync));

        // Rewriting plugin_config.json in the harness folder, with the same service and cache
        // still in use, must reach Get() without building a new service.
        File.WriteAllText(Path.Combine(Harness.Folder, "plugin_config.json"), "{ \"PluginDisabled\": true, \"Server\": \"http://127.0.0.1:1\" }");

        var attributes = Path.Combine(Harness.Folder, "attributes.json");
        // The change is reported through attributes.json, with Enabled written as the inverse of
        // PluginDisabled. It has to be polled for, because it does not appear at once.
        Harness.WaitFor(() => File.Exists(attributes) && File.ReadAllText(attributes).Contains("\"Plugin.Configuration.Enabled\": \"false\""));
        Assert.Equal((true, "http://127.0.0.1:1"), (configuration.Get().PluginDisabled, configuration.Get().Server));
    }
}
