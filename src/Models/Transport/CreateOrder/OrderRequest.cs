/*
 * Base for both transport order requests. Its constructor takes the shared fields and exposes them
 * read-only. The properties return the arrays they were given and may be null, so readers apply ??
 * [] before enumerating.
 */
namespace Plugin.App.Models.Transport.CreateOrder;

/// <summary>What a delivery and a table order request have in common.</summary>
public abstract class OrderRequest(
    string externalNumber,
    OrderItem[] items,
    Combo[] combos,
    Payment[] payments,
    Payment[] tips,
    string sourceKey,
    DiscountsInfo discountsInfo,
    RegularCustomer customer,
    LoyaltyCardInfo iikoCard5Info,
    bool isTrustedPrices,
    Guid? orderTypeId,
    ChequeAdditionalInfo chequeAdditionalInfo,
    bool hasIikoCardDiscounts,
    ExternalData[] externalData,
    Guid? priceCategoryId)
{
    public string ExternalNumber { get; } = externalNumber;
    public OrderItem[] Items { get; } = items;
    public Combo[] Combos { get; } = combos;
    public Payment[] Payments { get; } = payments;
    /// <summary>
    /// Resolved and added as payments, after the Payments entries.
    /// </summary>
    public Payment[] Tips { get; } = tips;
    public string SourceKey { get; } = sourceKey;
    public DiscountsInfo DiscountsInfo { get; } = discountsInfo;
    public RegularCustomer Customer { get; } = customer;
    public LoyaltyCardInfo IikoCard5Info { get; } = iikoCard5Info;
    /// <summary>Items go to the front at the request's price, not the product's.</summary>
    public bool IsTrustedPrices { get; } = isTrustedPrices;
    /// <summary>
    /// The table route requires this type to be Common. The delivery route never reads it and
    /// receives its order type as a separate argument.
    /// </summary>
    public Guid? OrderTypeId { get; } = orderTypeId;
    public ChequeAdditionalInfo ChequeAdditionalInfo { get; } = chequeAdditionalInfo;
    public bool HasIikoCardDiscounts { get; } = hasIikoCardDiscounts;
    public ExternalData[] ExternalData { get; } = externalData;
    /// <summary>
    /// Passed to ChangeOrderPriceCategory even when null.
    /// </summary>
    public Guid? PriceCategoryId { get; } = priceCategoryId;
}
