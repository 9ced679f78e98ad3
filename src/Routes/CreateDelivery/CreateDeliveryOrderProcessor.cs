/*
 * Creates a delivery order in the front from a mapped CreateOrderRequest. Process rejects a
 * request whose order already exists, resolves an order type, asks OrderConverter to build the
 * order and wraps the result in a success response. Every failure is raised as an exception rather
 * than returned as a failed status, so callers must catch exceptions to report a failed creation.
 */
using System;
using System.Linq;
using Plugin.App.Converters;
using Plugin.App.Models.Evo.CreateDelivery;
using Plugin.App.Models.Transport.Common;
using Plugin.App.Models.Transport.CreateOrder;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Routes.CreateDelivery;

/// <summary>
/// Обработчик создания заказа доставки: преобразует <see cref="CreateOrderRequest"/>
/// в <see cref="IDeliveryOrder"/>.
/// </summary>
public sealed class CreateDeliveryOrderProcessor
{
    private readonly IOperationService _operationService;
    private readonly OrderConverter _converter;
    private readonly ILogger _logger;

    public CreateDeliveryOrderProcessor(
        IOperationService operationService,
        OrderConverter converter,
        ILogger logger)
    {
        _operationService = operationService;
        _converter = converter;
        _logger = logger;
    }

    public CreateDeliveryResponse Process(CreateOrderRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var orderId = request.Id;
        var deliveryId = request.DeliveryId;

        _logger.Information("Start converting delivery order {OrderId} / {DeliveryId}", orderId, deliveryId);

        // Duplicates are detected two ways: by delivery id through the converter and by order id
        // through the operation service. A hit on either aborts before anything is created.
        if (_converter.TryGetDeliveryOrderByDeliveryId(deliveryId) != null
            || _operationService.TryGetDeliveryOrderById(orderId) != null)
        {
            throw new InvalidOperationException($"Delivery order already exists: {deliveryId}");
        }

        // The type is resolved before conversion, so a bad or missing type selector fails without
        // touching the converter.
        var orderType = ResolveOrderType(request.OrderTypeId, request.OrderServiceType);
        var order = _converter.Convert(request, orderType);

        _logger.Information(
            "Delivery order {OrderId} created. DeliveryId: {DeliveryId}, Number: {Number}, Sum: {Sum:F2}",
            order.Id,
            order.DeliveryId,
            order.Number,
            order.ResultSum);

        // The delivery id serves as both the correlation id and Id, while PosId carries the id of
        // the order the converter created.
        return new CreateDeliveryResponse
        {
            CorrelationId = deliveryId,
            OrderInfo = new DeliveryOrderInfoResponse
            {
                Id = deliveryId,
                PosId = order.Id,
                ExternalNumber = request.ExternalNumber,
                CreationStatus = "Success",
                Number = order.Number,
                Sum = order.ResultSum
            }
        };
    }

    private IOrderType ResolveOrderType(
        Guid? orderTypeId,
        OrderServiceType? serviceType)
    {
        // Exactly one selector must be given, so both null and both set fail here. For example,
        // orderTypeId set with serviceType null goes on to the lookup by id.
        if (orderTypeId.HasValue == serviceType.HasValue)
        {
            throw new ArgumentException("Only one of orderTypeId or orderServiceType must be specified.");
        }

        if (orderTypeId.HasValue)
        {
            var orderType = _operationService.TryGetOrderTypeById(orderTypeId.Value);
            if (orderType == null)
            {
                throw new InvalidOperationException($"Order type not found: {orderTypeId.Value}");
            }

            return orderType;
        }

        // Maps the transport enum onto the front's OrderServiceTypes. Any value not listed throws
        // NotSupportedException instead of falling back to a type.
        var frontServiceType = serviceType switch
        {
            OrderServiceType.Common => OrderServiceTypes.Common,
            OrderServiceType.DeliveryByCourier => OrderServiceTypes.DeliveryByCourier,
            OrderServiceType.DeliveryByClient => OrderServiceTypes.DeliveryByClient,
            _ => throw new NotSupportedException($"Unsupported service type: {serviceType}")
        };

        // Among the order types with a matching service type, one flagged as default sorts first,
        // because true orders above false in a descending sort. If none is flagged, the first
        // match in the service's own order is taken.
        var serviceOrderType = _operationService.GetOrderTypes()
            .Where(x => x.OrderServiceType == frontServiceType)
            .OrderByDescending(x => x.IsDefaultForServiceType)
            .FirstOrDefault();

        return serviceOrderType ?? throw new InvalidOperationException($"Order type not found for service type: {serviceType}");
    }
}
