/*
 * Records for the Evo create-delivery payload as it arrives: one DeliveryOrderRequest wrapped in
 * CreateDeliveryPayload, with nested records that mirror the transport elements. Lists and nested
 * objects may be null. OrderServiceType stays a string until MapOrderServiceType parses it. Id is
 * nullable here but required by CreateOrderRequest, and the payload has no DeliveryId, which
 * CreateOrderRequest also requires.
 */
namespace Plugin.App.Models.Evo.CreateDelivery;

public sealed record CreateDeliveryPayload(DeliveryOrderRequest Order);

/// <summary>OrderServiceType is Common, DeliveryByCourier or DeliveryByClient.</summary>
public sealed record DeliveryOrderRequest(
    Guid? Id,
    string ExternalNumber,
    DateTime? CompleteBefore,
    List<ItemRequest> Items,
    List<ComboRequest> Combos,
    List<PaymentRequest> Payments,
    List<PaymentRequest> Tips,
    string Phone,
    string PhoneExtension,
    Guid? OrderTypeId,
    string OrderServiceType,
    DeliveryPointRequest DeliveryPoint,
    string Comment,
    GuestsRequest Guests,
    string SourceKey,
    Guid? MarketingSourceId,
    DiscountsInfoRequest DiscountsInfo,
    CustomerRequest Customer,
    LoyaltyCardInfoRequest IikoCard5Info,
    bool IsTrustedPrices,
    ChequeAdditionalInfoRequest ChequeAdditionalInfo,
    Guid? OperatorId,
    bool HasIikoCardDiscounts,
    List<ExternalDataRequest> ExternalData,
    int? DeliveryDuration,
    string DeliveryZone,
    Guid? PriceCategoryId,
    bool AutoConfirmation);

/// <summary>
/// Phone is not carried over by MapCustomer.
/// </summary>
public sealed record CustomerRequest(
    Guid? Id,
    string Name,
    string Surname,
    string Comment,
    string Email,
    DateTime? Birthdate,
    bool ReceivesNotifications,
    string Phone);

/// <summary>
/// A null Price means the request names no price for the item.
/// </summary>
public sealed record ItemRequest(Guid ProductId, decimal Amount, decimal? Price, string Comment);

public sealed record ComboRequest(Guid Id, string Name, decimal Amount, decimal Price);

public sealed record PaymentRequest(Guid PaymentTypeId, decimal Sum, bool IsPrepay);

public sealed record DeliveryPointRequest(AddressRequest Address, CoordinatesRequest Coordinates, string Comment);

public sealed record AddressRequest(
    string Street,
    string City,
    string House,
    string Building,
    string Flat,
    string Entrance,
    string Floor,
    string Doorphone,
    string Index);

/// <summary>
/// Both values are non-nullable, so a present coordinates object always has latitude and longitude.
/// </summary>
public sealed record CoordinatesRequest(double Latitude, double Longitude);

public sealed record GuestsRequest(int Count);

/// <summary>
/// Discounts may be null even when the wrapper is present.
/// </summary>
public sealed record DiscountsInfoRequest(List<DiscountRequest> Discounts);

public sealed record DiscountRequest(Guid DiscountTypeId, decimal Sum);

public sealed record LoyaltyCardInfoRequest(string Coupon);

public sealed record ChequeAdditionalInfoRequest(bool NeedReceipt, string Email);

public sealed record ExternalDataRequest(string Key, string Value);
