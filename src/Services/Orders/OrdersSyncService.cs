/*
 * Pushes snapshots of delivery orders to an external orders service. Engine change notifications
 * turn each delivery order of a delivery service type into an OrderDto, which is buffered by order
 * id. A timer drains the buffer in batches through BulkUpsertAsync. The buffer keeps one snapshot
 * per order, so several changes between flushes send a single snapshot. Nothing happens until
 * Start is called; Dispose stops input and makes a last flush, and rejected batches stay buffered
 * for the next tick.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using Clients.Orders.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services.Orders;

/// <summary>
/// Отправляет во внешний оркестратор снимки доставки при любом изменении движком:
/// сумма, скидки, распределение оплат, состояние.
/// </summary>
public sealed class OrdersSyncService : IDisposable
{
    /// <summary>Снимок и его timestamp под одним ключом.</summary>
    private sealed class StoredSnapshot
    {
        /// <summary>
        /// Pairs a snapshot with its timestamp so AddOrUpdate can compare and replace both
        /// together.
        /// </summary>
        public StoredSnapshot(OrderDto snapshot, long timestamp)
        {
            Snapshot = snapshot;
            Timestamp = timestamp;
        }

        public OrderDto Snapshot { get; }
        public long Timestamp { get; }
    }

    private readonly RemoteConfigurationService<PluginConfig> _configuration;
    private readonly OrdersClientProvider _clientProvider;
    private readonly OrgStructurePlacementService _placementService;
    private readonly OrderSnapshotMapper _mapper;
    private readonly ILogger _logger;
    /// <summary>
    /// Written by notification threads and drained by the timer thread, so it must be concurrent.
    /// It holds at most one entry per order id.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, StoredSnapshot> _buffer = new();
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Keeps a timer tick and the final flush in Dispose from sending the same entries at the same
    /// time.
    /// </summary>
    private readonly object _flushLock = new();
    private Timer _timer;
    private bool _disposed;

    public OrdersSyncService(
        RemoteConfigurationService<PluginConfig> configuration,
        OrdersClientProvider clientProvider,
        OrgStructurePlacementService placementService,
        OrderSnapshotMapper mapper,
        ILogger logger)
    {
        _configuration = configuration;
        _clientProvider = clientProvider;
        _placementService = placementService;
        _mapper = mapper;
        _logger = logger;
    }

    /// <summary>Подписаться на движок и запустить выгрузку.</summary>
    public void Start()
    {
        var config = _configuration.Get()?.OrdersSync;
        // Sync starts only when Enabled is true and a base URL is set. Otherwise no subscriptions
        // or timer exist, and the flush in Dispose finds an empty buffer.
        if (config?.Enabled != true || string.IsNullOrWhiteSpace(config.BaseUrl))
        {
            _logger.Information("OrdersSync выключен");
            return;
        }

        _subscriptions.Add(PluginContext.Notifications.OrderChanged.Subscribe(OnOrderChanged));
        _subscriptions.Add(PluginContext.Notifications.DeliveryOrderChanged.Subscribe(OnDeliveryOrderChanged));

        // Intervals under 100 ms are raised to 100, so a configured 0 becomes a 100 ms period
        // instead of disabling periodic firing.
        var interval = Math.Max(100, config.FlushIntervalMs);
        _timer = new Timer(_ => Flush(), null, interval, interval);
        _logger.Information("OrdersSync включён, интервал {Interval} мс", interval);
    }

    /// <summary>Остановка и досылка буфера.</summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set first, so notifications arriving during shutdown are dropped by
        // TryEnqueue. After the timer and subscriptions are released, the last Flush sends what
        // remains and waits on the lock if a tick is still running.
        _disposed = true;
        _timer?.Dispose();
        _subscriptions.Dispose();
        Flush();
    }

    /// <summary>
    /// This notification fires for every order; the cast yields null for non-delivery orders, which
    /// TryEnqueue ignores.
    /// </summary>
    private void OnOrderChanged(EntityChangedEventArgs<IOrder> args)
        => TryEnqueue(args.Entity as IDeliveryOrder);

    private void OnDeliveryOrderChanged(EntityChangedEventArgs<IDeliveryOrder> args)
        => TryEnqueue(args.Entity);

    private void TryEnqueue(IDeliveryOrder delivery)
    {
        if (_disposed || delivery == null)
        {
            return;
        }

        try
        {
            if (!IsSupportedOrderType(delivery))
            {
                return;
            }

            var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
            // Without a placement, the change is dropped rather than kept for later. Only a later
            // change to the same order enqueues it again.
            var placement = _placementService.Get(terminalGroup.Id);
            if (placement == null)
            {
                return;
            }

            // The timestamp is computed before mapping so the snapshot carries the same value it
            // is stored under.
            var timestamp = NextTimestamp(delivery.Id);
            var snapshot = _mapper.Map(delivery, terminalGroup.Id, placement.UnitId, placement.BrandId, timestamp);
            // If a concurrent call has already stored a snapshot with an equal or newer timestamp,
            // that snapshot is kept, so an older one never replaces a newer one.
            _buffer.AddOrUpdate(
                delivery.Id,
                _ => new StoredSnapshot(snapshot, timestamp),
                (_, existing) => existing.Timestamp >= timestamp
                    ? existing
                    : new StoredSnapshot(snapshot, timestamp));
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "OrdersSync: не удалось подготовить снимок заказа {OrderId}", delivery.Id);
        }
    }

    private static bool IsSupportedOrderType(IOrder order)
    {
        // A missing order type is rejected, as is Common.
        return order.OrderType?.OrderServiceType is OrderServiceTypes.DeliveryByCourier
            or OrderServiceTypes.DeliveryByClient;
    }

    /// <summary>
    /// Timestamp снимка заказа: строго больше timestamp предыдущего снимка в буфере,
    /// чтобы сравнение оркестратора по нему было однозначным.
    /// </summary>
    private long NextTimestamp(Guid orderId)
    {
        // Only a buffered entry counts, so after an order's entry is flushed and removed, the next
        // timestamp is just the current time. Example: a previous value of 1000 with now 1000
        // gives 1001, and with now 1005 gives 1005.
        _buffer.TryGetValue(orderId, out var previous);
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return previous == null ? now : Math.Max(now, previous.Timestamp + 1);
    }

    private void Flush()
    {
        // After Dispose, a flush is skipped only when the buffer is empty, so a late tick still
        // sends leftovers.
        if (_disposed && _buffer.IsEmpty)
        {
            return;
        }

        lock (_flushLock)
        {
            try
            {
                // The batch size is clamped to 1..100 and defaults to 50: a configured 0 becomes
                // 1, and 500 becomes 100.
                var batchSize = Math.Max(1, Math.Min(100, _configuration.Get()?.OrdersSync?.BatchMaxSize ?? 50));
                while (true)
                {
                    // Take reads entries without removing them; they stay buffered until the
                    // service accepts them below.
                    var batch = _buffer.Take(batchSize).ToList();
                    if (batch.Count == 0)
                    {
                        break;
                    }

                    var result = _clientProvider.Create()
                        .BulkUpsertAsync(batch.Select(x => x.Value.Snapshot).ToList(), CancellationToken.None)
                        .GetAwaiter()
                        .GetResult();
                    // A rejected batch stops the loop so the same entries are not resent at once;
                    // they wait for the next tick.
                    if (!result.IsSuccess)
                    {
                        _logger.Warning(
                            "OrdersSync: пакет из {Count} заказов не принят ({Error}), повтор позже",
                            batch.Count,
                            result.ErrorCode ?? result.TransportError.ToString());
                        break;
                    }

                    foreach (var entry in batch)
                    {
                        // An entry is removed only if it is still the same snapshot object that
                        // was sent. A newer snapshot stored during the call survives and is sent
                        // on a later flush.
                        if (_buffer.TryGetValue(entry.Key, out var current) && ReferenceEquals(current, entry.Value))
                        {
                            _buffer.TryRemove(entry.Key, out _);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception also leaves the buffer untouched, so everything still buffered is
                // tried again on the next tick.
                _logger.Error(exception, "OrdersSync: ошибка отправки пакета");
            }
        }
    }
}
