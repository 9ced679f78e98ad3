/*
 * Turns an incoming create-delivery payload into the CreateOrderRequest that
 * CreateDeliveryOrderProcessor.Process takes. Scalar order fields are copied as they are, and each
 * nested element (items, payments, customer and so on) goes through TransportOrderElementMapper.
 * The class has no fields, so one instance can serve every call.
 */
using System;
using Plugin.App.Mappers;
using Plugin.App.Models.Evo.CreateDelivery;
using Plugin.App.Models.Transport.CreateOrder;

namespace Plugin.App.Routes.CreateDelivery;

/// <summary>
/// Преобразует <see cref="CreateDeliveryPayload"/> в <see cref="CreateOrderRequest"/>.
/// </summary>
public sealed class CreateDeliveryMapper
{
    public CreateOrderRequest Map(CreateDeliveryPayload payload, Guid taskId)
    {
        if (payload == null) { throw new ArgumentNullException(nameof(payload)); }

        // A payload without an order fails here, before any id is chosen or any element is mapped.
        var order = payload.Order ?? throw new ArgumentException("order is required.");
        // With no order id, a fresh Guid is generated on each call, so two calls for the same
        // payload get different ids. The processor's duplicate check then matches them only by the
        // delivery id taken from taskId.
        var deliveryId = order.Id ?? Guid.NewGuid();

        // The request's id is the order id, while deliveryId receives the taskId argument and not
        // any value from the order.
        return new CreateOrderRequest(
            id: deliveryId,
            externalNumber: order.ExternalNumber,
            deliveryId: taskId,
            completeBefore: order.CompleteBefore,
            items: TransportOrderElementMapper.MapItems(order.Items),
            combos: TransportOrderElementMapper.MapCombos(order.Combos),
            payments: TransportOrderElementMapper.MapPayments(order.Payments),
            tips: TransportOrderElementMapper.MapTips(order.Tips),
            phone: order.Phone,
            phoneExtension: order.PhoneExtension,
            orderTypeId: order.OrderTypeId,
            orderServiceType: TransportOrderElementMapper.MapOrderServiceType(order.OrderServiceType),
            deliveryPoint: TransportOrderElementMapper.MapDeliveryPoint(order.DeliveryPoint),
            comment: order.Comment,
            guests: TransportOrderElementMapper.MapGuests(order.Guests),
            sourceKey: order.SourceKey,
            marketingSourceId: order.MarketingSourceId,
            discountsInfo: TransportOrderElementMapper.MapDiscountsInfo(order.DiscountsInfo),
            customer: TransportOrderElementMapper.MapCustomer(order.Customer),
            iikoCard5Info: TransportOrderElementMapper.MapIikoCard5Info(order.IikoCard5Info),
            isTrustedPrices: order.IsTrustedPrices,
            chequeAdditionalInfo: TransportOrderElementMapper.MapChequeAdditionalInfo(order.ChequeAdditionalInfo),
            operatorId: order.OperatorId,
            hasIikoCardDiscounts: order.HasIikoCardDiscounts,
            externalData: TransportOrderElementMapper.MapExternalData(order.ExternalData),
            deliveryDuration: order.DeliveryDuration,
            deliveryZone: order.DeliveryZone,
            priceCategoryId: order.PriceCategoryId,
            autoConfirmation: order.AutoConfirmation);
    }
}
