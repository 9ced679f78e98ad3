/*
 * Transport request for a table order. OrderRequestValidator checks it and
 * OrderConverter.ConvertHallOrder builds from it.
 */
namespace Plugin.App.Models.Transport.CreateOrder;

public sealed class CreateTableOrderRequest(
    Guid externalId,
    string externalNumber,
    Guid[] tableIds,
    OrderItem[] items,
    Combo[] combos,
    Payment[] payments,
    Payment[] tips,
    string sourceKey,
    DiscountsInfo discountsInfo,
    LoyaltyCardInfo iikoCard5Info,
    bool isTrustedPrices,
    Guid? orderTypeId,
    RegularCustomer customer,
    string orderPhone,
    ChequeAdditionalInfo chequeAdditionalInfo,
    int? guestCount,
    string tabName,
    bool customerCommentToHeader,
    bool hasIikoCardDiscounts,
    ExternalData[] externalData,
    Guid? priceCategoryId)
    : OrderRequest(externalNumber, items, combos, payments, tips, sourceKey, discountsInfo, customer, iikoCard5Info,
        isTrustedPrices, orderTypeId, chequeAdditionalInfo, hasIikoCardDiscounts, externalData, priceCategoryId)
{
    /// <summary>
    /// Stored under the converter's external-data key, so the order can later be found by this id.
    /// </summary>
    public Guid ExternalId { get; } = externalId;
    /// <summary>
    /// Null means no tables. Each id given must name an existing table.
    /// </summary>
    public Guid[] TableIds { get; } = tableIds;
    public string OrderPhone { get; } = orderPhone;
    public int? GuestCount { get; } = guestCount;
    public string TabName { get; } = tabName;
    /// <summary>
    /// Passed to ChangeOrderHeaderPrint.
    /// </summary>
    public bool CustomerCommentToHeader { get; } = customerCommentToHeader;
}
