using Clients.General.HttpClient;
using Clients.Keycloak;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Plugin.App.Converters;
using Plugin.App.Models.Evo.CreateDelivery;
using Plugin.App.Models.Evo.CreateHall;
using Plugin.App.Routes.CreateDelivery;
using Plugin.App.Routes.CreateHall;
using Plugin.App.Services.Orders;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Models;
using Resto.Front.Api;
using Serilog;
using Serilog.Events;
using TerminalService.Sdk;

namespace Plugin.App;

/// <summary>
/// What the front loads, once it has set <see cref="PluginContext"/>: builds the routes and the orders
/// sync, and starts the sync.
/// </summary>
public sealed class FrontPlugin : IFrontPlugin
{
    private readonly CreateDeliveryMapper _deliveryMapper = new();
    private readonly CreateHallMapper _hallMapper = new();
    private readonly CreateDeliveryOrderProcessor _deliveryProcessor;
    private readonly CreateHallOrderProcessor _hallProcessor;
    private readonly OrdersSyncService _ordersSync;

    public FrontPlugin()
    {
        // Logs go to standard error, so that standard output carries the tasks' responses alone.
        ILogger logger = new LoggerConfiguration()
            .WriteTo.Console(standardErrorFromLevel: LogEventLevel.Verbose)
            .CreateLogger();
        // A cache of its own: CachingService() would share one process-wide cache among all plug-ins.
        var cache = new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
        var configuration = new PluginConfigurationService(
            new TerminalServiceClient(logger), new GeneralTerminalInfo(), cache, logger);
        var authClient = new KeycloakAuthClient();
        var operations = PluginContext.Operations;
        var converter = new OrderConverter(operations);

        _deliveryProcessor = new CreateDeliveryOrderProcessor(operations, converter, logger);
        _hallProcessor = new CreateHallOrderProcessor(converter, new OrderRequestValidator(operations), logger);
        _ordersSync = new OrdersSyncService(
            configuration,
            new OrdersClientProvider(authClient, configuration, new HttpClientFabric(), logger),
            new OrgStructurePlacementService(authClient, configuration, logger),
            new OrderSnapshotMapper(),
            logger);
        _ordersSync.Start();
    }

    /// <summary>
    /// Runs a task of the route CreateDelivery or CreateHall on its JSON payload and returns the response
    /// as JSON; a refused task leaves as the processor's exception.
    /// </summary>
    public string HandleTask(string route, Guid taskId, string payload) => route switch
    {
        "CreateDelivery" => JsonConvert.SerializeObject(_deliveryProcessor.Process(
            _deliveryMapper.Map(JsonConvert.DeserializeObject<CreateDeliveryPayload>(payload), taskId))),
        "CreateHall" => JsonConvert.SerializeObject(_hallProcessor.Process(
            _hallMapper.Map(JsonConvert.DeserializeObject<CreateHallPayload>(payload), taskId))),
        _ => throw new NotSupportedException($"Unknown route: {route}")
    };

    /// <summary>Stops the orders sync, which sends what is left.</summary>
    public void Dispose() => _ordersSync.Dispose();
}
