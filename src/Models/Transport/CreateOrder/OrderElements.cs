/*
 * Value records for the parts of a transport order request. TransportOrderElementMapper builds
 * them, and OrderConverter and OrderRequestValidator read them. Record equality compares the array
 * in DiscountsInfo by reference, not by content.
 */
namespace Plugin.App.Models.Transport.CreateOrder;

public sealed record RegularCustomer(
    Guid? Id,
    string Name,
    string Surname,
    string Comment,
    string Email,
    DateTime? Birthdate,
    bool ReceivesNotifications);

/// <summary>
/// Table orders need Amount above 0. The delivery route does not check it.
/// </summary>
public sealed record OrderItem(Guid ProductId, decimal Amount, decimal? Price, string Comment);

public sealed record Combo(Guid Id, string Name, decimal Amount, decimal Price);

public sealed record Payment(Guid PaymentTypeId, decimal Sum, bool IsPrepay);

public sealed record DeliveryPoint(Address Address, Coordinates Coordinates, string Comment);

public sealed record Address(
    string Street,
    string City,
    string House,
    string Building,
    string Flat,
    string Entrance,
    string Floor,
    string Doorphone,
    string Index);

public sealed record Coordinates(double Latitude, double Longitude);

public sealed record Guests(int Count);

public sealed record DiscountsInfo(Discount[] Discounts);

public sealed record Discount(Guid DiscountTypeId, decimal Sum);

public sealed record LoyaltyCardInfo(string Coupon);

public sealed record ChequeAdditionalInfo(bool NeedReceipt, string Email);

public sealed record ExternalData(string Key, string Value);
