/*
 * Turns a create-hall payload into the CreateTableOrderRequest used by CreateHallOrderProcessor,
 * reusing TransportOrderElementMapper for most nested elements. Unlike the delivery mapper, it
 * builds the customer itself and requires a phone either on the customer or on the order. It also
 * derives the external id and the guest count from fallbacks.
 */
using System;
using Plugin.App.Mappers;
using Plugin.App.Models.Evo.CreateDelivery;
using Plugin.App.Models.Evo.CreateHall;
using Plugin.App.Models.Transport.CreateOrder;

namespace Plugin.App.Routes.CreateHall;

/// <summary>
/// Преобразует <see cref="CreateHallPayload"/> в <see cref="CreateTableOrderRequest"/>.
/// </summary>
public sealed class CreateHallMapper
{
    public CreateTableOrderRequest Map(CreateHallPayload payload, Guid taskId)
    {
        if (payload == null) { throw new ArgumentNullException(nameof(payload)); }

        var order = payload.Order ?? throw new ArgumentException("order is required.");
        // An empty order id falls back to the task id: order.Id = Guid.Empty with taskId T gives
        // externalId T. The processor uses this value for its duplicate check and its response.
        var externalId = order.Id == Guid.Empty ? taskId : order.Id;
        // Missing settings and a missing ServicePrint both mean false for customerCommentToHeader.
        var customerCommentToHeader = payload.CreateOrderSettings?.ServicePrint ?? false;

        // guestCount prefers the size of the guest list whenever one is present, so an empty list
        // gives 0. GuestCount is used only when the list is null.
        return new CreateTableOrderRequest(
            externalId: externalId,
            externalNumber: order.ExternalNumber,
            tableIds: order.TableIds?.ToArray(),
            items: TransportOrderElementMapper.MapItems(order.Items),
            combos: TransportOrderElementMapper.MapCombos(order.Combos),
            payments: TransportOrderElementMapper.MapPayments(order.Payments),
            tips: TransportOrderElementMapper.MapTips(order.Tips),
            sourceKey: order.SourceKey,
            discountsInfo: TransportOrderElementMapper.MapDiscountsInfo(order.DiscountsInfo),
            iikoCard5Info: TransportOrderElementMapper.MapIikoCard5Info(order.IikoCard5Info),
            isTrustedPrices: order.IsTrustedPrices,
            orderTypeId: order.OrderTypeId,
            customer: MapRegularCustomer(order.Customer, order.Phone),
            orderPhone: order.Phone,
            chequeAdditionalInfo: TransportOrderElementMapper.MapChequeAdditionalInfo(order.ChequeAdditionalInfo),
            guestCount: order.Guests?.Count ?? order.GuestCount,
            tabName: order.TabName,
            customerCommentToHeader: customerCommentToHeader,
            hasIikoCardDiscounts: order.HasIikoCardDiscounts,
            externalData: TransportOrderElementMapper.MapExternalData(order.ExternalData),
            priceCategoryId: order.PriceCategoryId);
    }

    private static RegularCustomer MapRegularCustomer(CustomerRequest customer, string orderPhone)
    {
        if (customer == null)
        {
            return null;
        }

        // A non-blank customer phone is enough; otherwise the order phone is checked. For example,
        // customer phone " " with order phone "123" passes. The phone itself is not stored on
        // RegularCustomer, because the order phone travels separately as orderPhone.
        if (string.IsNullOrWhiteSpace(!string.IsNullOrWhiteSpace(customer.Phone) ? customer.Phone : orderPhone))
        {
            throw new ArgumentException("phone is required when customer is set for hall order.");
        }

        return new RegularCustomer(
            customer.Id,
            customer.Name,
            customer.Surname,
            customer.Comment,
            customer.Email,
            customer.Birthdate,
            customer.ReceivesNotifications);
    }
}
