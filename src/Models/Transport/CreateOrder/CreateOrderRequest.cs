/*
 * Transport request for a delivery order. The base OrderRequest holds the fields shared with table
 * orders, and this class adds the delivery ones, all read-only after construction. Nothing is
 * checked here: null arrays stay null, and OrderConverter reads them as empty.
 */
using Plugin.App.Models.Transport.Common;

namespace Plugin.App.Models.Transport.CreateOrder;

public sealed class CreateOrderRequest(
    Guid id,
    string externalNumber,
    Guid deliveryId,
    DateTime? completeBefore,
    OrderItem[] items,
    Combo[] combos,
    Payment[] payments,
    Payment[] tips,
    string phone,
    string phoneExtension,
    Guid? orderTypeId,
    OrderServiceType? orderServiceType,
    DeliveryPoint deliveryPoint,
    string comment,
    Guests guests,
    string sourceKey,
    Guid? marketingSourceId,
    DiscountsInfo discountsInfo,
    RegularCustomer customer,
    LoyaltyCardInfo iikoCard5Info,
    bool isTrustedPrices,
    ChequeAdditionalInfo chequeAdditionalInfo,
    Guid? operatorId,
    bool hasIikoCardDiscounts,
    ExternalData[] externalData,
    int? deliveryDuration,
    string deliveryZone,
    Guid? priceCategoryId,
    bool autoConfirmation)
    : OrderRequest(externalNumber, items, combos, payments, tips, sourceKey, discountsInfo, customer, iikoCard5Info,
        isTrustedPrices, orderTypeId, chequeAdditionalInfo, hasIikoCardDiscounts, externalData, priceCategoryId)
{
    /// <summary>
    /// Both Id and DeliveryId go to CreateDeliveryOrder. DeliveryId is the value
    /// TryGetDeliveryOrderByDeliveryId matches on.
    /// </summary>
    public Guid Id { get; } = id;
    public Guid DeliveryId { get; } = deliveryId;
    /// <summary>None means as soon as possible.</summary>
    public DateTime? CompleteBefore { get; } = completeBefore;
    public string Phone { get; } = phone;
    public string PhoneExtension { get; } = phoneExtension;
    public OrderServiceType? OrderServiceType { get; } = orderServiceType;
    public DeliveryPoint DeliveryPoint { get; } = deliveryPoint;
    public string Comment { get; } = comment;
    /// <summary>
    /// Any present Guests sets the guest count, even with Count 0.
    /// </summary>
    public Guests Guests { get; } = guests;
    public Guid? MarketingSourceId { get; } = marketingSourceId;
    /// <summary>
    /// When set, it must name an existing user, or Convert throws before creating anything.
    /// </summary>
    public Guid? OperatorId { get; } = operatorId;
    public int? DeliveryDuration { get; } = deliveryDuration;
    public string DeliveryZone { get; } = deliveryZone;
    /// <summary>
    /// When true, Convert confirms the delivery after Fill has added all lines.
    /// </summary>
    public bool AutoConfirmation { get; } = autoConfirmation;
}
