/*
 * Payload for the hall-order route, reusing the delivery element records. It carries both Guests
 * and GuestCount, but CreateTableOrderRequest takes only a guest count. ServicePrint sits in a
 * separate settings record next to the order.
 */
using Plugin.App.Models.Evo.CreateDelivery;

namespace Plugin.App.Models.Evo.CreateHall;

public sealed record CreateHallPayload(HallOrderRequest Order, CreateOrderSettings CreateOrderSettings);

public sealed record CreateOrderSettings(bool ServicePrint);

public sealed record HallOrderRequest(
    Guid Id,
    string ExternalNumber,
    List<Guid> TableIds,
    List<ItemRequest> Items,
    List<ComboRequest> Combos,
    List<PaymentRequest> Payments,
    List<PaymentRequest> Tips,
    string SourceKey,
    DiscountsInfoRequest DiscountsInfo,
    LoyaltyCardInfoRequest IikoCard5Info,
    bool IsTrustedPrices,
    Guid? OrderTypeId,
    CustomerRequest Customer,
    string Phone,
    ChequeAdditionalInfoRequest ChequeAdditionalInfo,
    GuestsRequest Guests,
    int? GuestCount,
    string TabName,
    bool HasIikoCardDiscounts,
    List<ExternalDataRequest> ExternalData,
    Guid? PriceCategoryId);
