/*
 * Converts the Evo create-delivery elements into transport elements, field for field, with one
 * static method per element kind. Element order is kept. The methods do no id lookup and no range
 * check: OrderRequestValidator and OrderConverter do that later.
 */
using Plugin.App.Models.Evo.CreateDelivery;
using Plugin.App.Models.Transport.Common;
using Plugin.App.Models.Transport.CreateOrder;

namespace Plugin.App.Mappers;

/// <summary>
/// Maps the Evo payload's elements to the transport ones: null in gives null out, lists become arrays.
/// </summary>
public static class TransportOrderElementMapper
{
    /// <summary>
    /// Price stays nullable. A null price here later makes Fill use the product's price even when
    /// prices are trusted.
    /// </summary>
    public static OrderItem[] MapItems(List<ItemRequest> items) =>
        items?.Select(x => new OrderItem(x.ProductId, x.Amount, x.Price, x.Comment)).ToArray();

    public static Combo[] MapCombos(List<ComboRequest> combos) =>
        combos?.Select(x => new Combo(x.Id, x.Name, x.Amount, x.Price)).ToArray();

    public static Payment[] MapPayments(List<PaymentRequest> payments) =>
        payments?.Select(x => new Payment(x.PaymentTypeId, x.Sum, x.IsPrepay)).ToArray();

    /// <summary>
    /// Tips have the same shape as payments, so they map the same way.
    /// </summary>
    public static Payment[] MapTips(List<PaymentRequest> tips) => MapPayments(tips);

    /// <summary>A name other than the three service types throws ArgumentException.</summary>
    public static OrderServiceType? MapOrderServiceType(string serviceType) =>
        serviceType == null ? null : Enum.Parse<OrderServiceType>(serviceType);

    /// <summary>
    /// Address fields are copied by name, so Street and City keep their roles even though
    /// OrderConverter passes city first. Coordinates copies two non-nullable doubles.
    /// </summary>
    public static DeliveryPoint MapDeliveryPoint(DeliveryPointRequest point) =>
        point == null
            ? null
            : new DeliveryPoint(
                point.Address == null
                    ? null
                    : new Address(point.Address.Street, point.Address.City, point.Address.House, point.Address.Building,
                        point.Address.Flat, point.Address.Entrance, point.Address.Floor, point.Address.Doorphone, point.Address.Index),
                point.Coordinates == null ? null : new Coordinates(point.Coordinates.Latitude, point.Coordinates.Longitude),
                point.Comment);

    public static Guests MapGuests(GuestsRequest guests) => guests == null ? null : new Guests(guests.Count);

    /// <summary>
    /// A present info with a null Discounts list gives a DiscountsInfo holding a null array.
    /// Resolve treats that the same as no info.
    /// </summary>
    public static DiscountsInfo MapDiscountsInfo(DiscountsInfoRequest info) =>
        info == null ? null : new DiscountsInfo(info.Discounts?.Select(x => new Discount(x.DiscountTypeId, x.Sum)).ToArray());

    /// <summary>
    /// CustomerRequest.Phone is dropped, since RegularCustomer has no phone.
    /// </summary>
    public static RegularCustomer MapCustomer(CustomerRequest customer) =>
        customer == null
            ? null
            : new RegularCustomer(customer.Id, customer.Name, customer.Surname, customer.Comment, customer.Email,
                customer.Birthdate, customer.ReceivesNotifications);

    public static LoyaltyCardInfo MapIikoCard5Info(LoyaltyCardInfoRequest info) => info == null ? null : new LoyaltyCardInfo(info.Coupon);

    public static ChequeAdditionalInfo MapChequeAdditionalInfo(ChequeAdditionalInfoRequest info) =>
        info == null ? null : new ChequeAdditionalInfo(info.NeedReceipt, info.Email);

    /// <summary>
    /// Keys are copied as given, duplicates included.
    /// </summary>
    public static ExternalData[] MapExternalData(List<ExternalDataRequest> data) =>
        data?.Select(x => new ExternalData(x.Key, x.Value)).ToArray();
}
