/*
 * Creates a hall (table) order from a mapped CreateTableOrderRequest. It refuses a request whose
 * external id already has an order, validates it with OrderRequestValidator, logs the discount
 * count and asks OrderConverter to build the order. Because of this order of steps, a duplicate is
 * reported before any validation problem, and conversion runs only if Validate returns without
 * throwing.
 */
using System;
using Plugin.App.Converters;
using Plugin.App.Models.Evo.CreateHall;
using Plugin.App.Models.Transport.CreateOrder;
using Plugin.App.Routes.CreateDelivery;
using Serilog;

namespace Plugin.App.Routes.CreateHall;

/// <summary>
/// Обработчик создания заказа в зале.
/// </summary>
public sealed class CreateHallOrderProcessor
{
    private readonly OrderConverter _converter;
    private readonly OrderRequestValidator _validator;
    private readonly ILogger _logger;

    public CreateHallOrderProcessor(
        OrderConverter converter,
        OrderRequestValidator validator,
        ILogger logger)
    {
        _converter = converter;
        _validator = validator;
        _logger = logger;
    }

    public CreateHallResponse Process(CreateTableOrderRequest request)
    {
        if (request == null) { throw new ArgumentNullException(nameof(request)); }

        var externalOrderId = request.ExternalId;

        _logger.Information("Start converting hall order externalId={ExternalId}", externalOrderId);

        // 1. Идемпотентность по external-id.
        if (_converter.TryGetOrderByTransportExternalId(externalOrderId) != null)
        {
            // A repeated call with the same external id fails with an exception instead of
            // returning the earlier order, so callers see retries as errors.
            throw new InvalidOperationException($"Hall order already exists (external id): {externalOrderId}");
        }

        // 2. Валидация.
        _validator.Validate(request);

        // 3. Логирование DiscountsInfo.
        if (request.DiscountsInfo != null)
        {
            _logger.Information(
                "DiscountsInfo before CreateHallOrderProcessor: discounts count {Count}",
                request.DiscountsInfo.Discounts?.Length ?? 0);
        }

        // 4. Создание заказа.
        var order = _converter.ConvertHallOrder(request);

        _logger.Information(
            "Hall order created. ExternalId={ExternalId}, PosId={OrderId}, Number={Number}, Sum={Sum:F2}",
            externalOrderId, order.Id, order.Number, order.ResultSum);

        // CreationStatus is a fixed "Success" because every failure above has already thrown. The
        // external id doubles as the correlation id and Id, and PosId is the created order's own
        // id.
        return new CreateHallResponse
        {
            CorrelationId = externalOrderId,
            OrderInfo = new HallOrderInfoResponse
            {
                Id = externalOrderId,
                PosId = order.Id,
                ExternalNumber = request.ExternalNumber,
                CreationStatus = "Success",
                Number = order.Number,
                Sum = order.ResultSum
            }
        };
    }
}
