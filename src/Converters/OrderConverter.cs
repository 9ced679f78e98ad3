/*
 * Turns transport requests into front orders through IOperationService, by two routes: Convert
 * builds a delivery order and ConvertHallOrder builds a table order. Each route first looks up
 * every id it needs. Any miss throws an ArgumentException from NotFound. Only then does the route
 * call the create method. The Lines record carries the resolved front objects into Fill, so no
 * lookup happens once the order exists. Fill applies what both routes share, in a fixed order:
 * customer, origin, items, payments, discounts, external data, combos, loyalty card, cheque info
 * and price category. The two TryGet methods find orders these routes made earlier.
 */
using Plugin.App.Models.Transport.CreateOrder;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Converters;

/// <summary>
/// Creates front orders from transport requests. Every id is resolved before anything is created, so a
/// bad one leaves the front as it was.
/// </summary>
public sealed class OrderConverter
{
    /// <summary>The external data key under which a table order keeps its transport external id.</summary>
    private const string TransportExternalIdKey = "TransportExternalId";

    private readonly IOperationService _operationService;

    public OrderConverter(IOperationService operationService)
    {
        _operationService = operationService;
    }

    /// <summary>
    /// Scans everything GetOrders returns, keeps only delivery orders and gives the first whose
    /// DeliveryId matches. It returns null when none matches.
    /// </summary>
    public IDeliveryOrder TryGetDeliveryOrderByDeliveryId(Guid deliveryId) =>
        _operationService.GetOrders().OfType<IDeliveryOrder>().FirstOrDefault(x => x.DeliveryId == deliveryId);

    /// <summary>
    /// Compares by ordinal string equality against Guid.ToString(), which gives the lowercase
    /// hyphenated form that ConvertHallOrder writes. A value stored in another case or format is
    /// not found. Orders without the key are skipped, and no match gives null.
    /// </summary>
    public IOrder TryGetOrderByTransportExternalId(Guid externalId) =>
        _operationService.GetOrders().FirstOrDefault(x =>
            x.ExternalData.TryGetValue(TransportExternalIdKey, out var value) && value == externalId.ToString());

    /// <summary>
    /// The order type is used as given and is not looked up here. Delivery-only fields are set
    /// before Fill, and confirmation runs after it, so the order already holds its items, payments
    /// and discounts when it is confirmed.
    /// </summary>
    public IDeliveryOrder Convert(CreateOrderRequest request, IOrderType orderType)
    {
        var lines = Resolve(request);
        // An operator id that is set must name an existing user, or this throws before
        // CreateDeliveryOrder runs. A null operator id passes null as the delivery operator.
        var deliveryOperator = request.OperatorId is { } operatorId
            ? _operationService.TryGetUserById(operatorId) ?? throw NotFound("User", operatorId)
            : null;

        var order = _operationService.CreateDeliveryOrder(
            request.Id, request.DeliveryId, orderType, request.CompleteBefore, deliveryOperator);
        // These six calls run whether or not the request values are null, unlike guests and the
        // delivery point below.
        _operationService.ChangeOrderPhone(order, request.Phone);
        _operationService.ChangeDeliveryPhoneExtension(order, request.PhoneExtension);
        _operationService.ChangeOrderComment(order, request.Comment);
        _operationService.ChangeDeliveryZone(order, request.DeliveryZone);
        _operationService.ChangeDeliveryMarketingSource(order, request.MarketingSourceId);
        _operationService.ChangeDeliveryDuration(order, request.DeliveryDuration);
        // The count is changed only when the Guests object is present. A present Guests with Count
        // 0 still sets 0.
        if (request.Guests != null)
        {
            _operationService.ChangeOrderGuestsCount(order, request.Guests.Count);
        }

        // A point without an address or coordinates still calls ChangeDeliveryAddress, with nulls
        // for those parts. Note that city comes before street in this call, while the Address
        // record lists street first.
        if (request.DeliveryPoint is { } point)
        {
            var address = point.Address;
            _operationService.ChangeDeliveryAddress(
                order, address?.City, address?.Street, address?.House, address?.Building, address?.Flat,
                address?.Entrance, address?.Floor, address?.Doorphone, address?.Index, point.Comment,
                point.Coordinates?.Latitude, point.Coordinates?.Longitude);
        }

        Fill(order, request, lines);
        if (request.AutoConfirmation)
        {
            _operationService.ConfirmDelivery(order);
        }

        return order;
    }

    /// <summary>
    /// Tables, then the order type, then the lines are resolved, all before CreateOrder. Null
    /// TableIds creates an order with no tables, and a null OrderTypeId passes a null order type.
    /// Unlike Convert, this route reads only GuestCount, not Guests, and never confirms.
    /// </summary>
    public IOrder ConvertHallOrder(CreateTableOrderRequest request)
    {
        var tables = (request.TableIds ?? [])
            .Select(id => _operationService.TryGetTableById(id) ?? throw NotFound("Table", id))
            .ToList();
        var orderType = request.OrderTypeId is { } orderTypeId
            ? _operationService.TryGetOrderTypeById(orderTypeId) ?? throw NotFound("Order type", orderTypeId)
            : null;
        var lines = Resolve(request);

        var order = _operationService.CreateOrder(orderType, tables, request.TabName);
        // Written before Fill. If request.ExternalData holds the same key, that entry is passed to
        // AddOrderExternalData afterwards.
        _operationService.AddOrderExternalData(order, TransportExternalIdKey, request.ExternalId.ToString());
        _operationService.ChangeOrderPhone(order, request.OrderPhone);
        if (request.GuestCount is { } guestCount)
        {
            _operationService.ChangeOrderGuestsCount(order, guestCount);
        }

        _operationService.ChangeOrderHeaderPrint(order, request.CustomerCommentToHeader);
        Fill(order, request, lines);
        return order;
    }

    /// <summary>Tips go to the front as payments of their type.</summary>
    private Lines Resolve(OrderRequest request) => new(
        (request.Items ?? [])
            .Select(x => (_operationService.TryGetProductById(x.ProductId) ?? throw NotFound("Product", x.ProductId), x))
            .ToList(),
        (request.Payments ?? []).Concat(request.Tips ?? [])
            .Select(x => (_operationService.TryGetPaymentTypeById(x.PaymentTypeId) ?? throw NotFound("Payment type", x.PaymentTypeId), x))
            .ToList(),
        (request.DiscountsInfo?.Discounts ?? [])
            .Select(x => (_operationService.TryGetDiscountTypeById(x.DiscountTypeId) ?? throw NotFound("Discount type", x.DiscountTypeId), x))
            .ToList());

    /// <summary>
    /// Order matters here: items go in before payments and discounts, and the price category is set
    /// last. Resolve put tips after the regular payments, so AddPaymentItem receives tips last.
    /// </summary>
    private void Fill(IOrder order, OrderRequest request, Lines lines)
    {
        if (request.Customer is { } customer)
        {
            // A customer with no Id gets a new Guid on every call, so sending the same customer
            // twice without an id gives two different client ids.
            _operationService.ChangeOrderClient(
                order, customer.Id ?? Guid.NewGuid(), customer.Name, customer.Surname, customer.Comment, customer.Email,
                customer.Birthdate, customer.ReceivesNotifications);
        }

        _operationService.ChangeOrderOriginName(order, request.SourceKey);
        foreach (var (product, item) in lines.Items)
        {
            // For example, IsTrustedPrices true with Price 150 adds at 150. IsTrustedPrices true
            // with Price null, or IsTrustedPrices false with Price 150, adds at product.Price.
            var price = request.IsTrustedPrices && item.Price is { } trustedPrice ? trustedPrice : product.Price;
            _operationService.AddOrderProductItem(order, product, item.Amount, price, item.Comment);
        }

        foreach (var (paymentType, payment) in lines.Payments)
        {
            _operationService.AddPaymentItem(order, paymentType, payment.Sum, payment.IsPrepay);
        }

        foreach (var (discountType, discount) in lines.Discounts)
        {
            _operationService.AddDiscount(order, discountType, discount.Sum);
        }

        foreach (var data in request.ExternalData ?? [])
        {
            _operationService.AddOrderExternalData(order, data.Key, data.Value);
        }

        foreach (var combo in request.Combos ?? [])
        {
            _operationService.AddOrderCombo(order, combo.Id, combo.Name, combo.Amount, combo.Price);
        }

        // The coupon is null when IikoCard5Info is absent. HasIikoCardDiscounts is passed either
        // way.
        _operationService.ChangeOrderLoyaltyCardInfo(order, request.IikoCard5Info?.Coupon, request.HasIikoCardDiscounts);
        if (request.ChequeAdditionalInfo is { } cheque)
        {
            _operationService.ChangeOrderChequeAdditionalInfo(order, cheque.NeedReceipt, cheque.Email);
        }

        // Called even when PriceCategoryId is null.
        _operationService.ChangeOrderPriceCategory(order, request.PriceCategoryId);
    }

    /// <summary>
    /// Gives messages such as "Product not found: " followed by the id.
    /// </summary>
    private static ArgumentException NotFound(string what, Guid id) => new($"{what} not found: {id}");

    /// <summary>
    /// Pairs each resolved front object with the request element it came from, so Fill reads
    /// amounts, sums and prices without looking anything up again.
    /// </summary>
    private sealed record Lines(
        List<(IProduct Product, OrderItem Item)> Items,
        List<(IPaymentType Type, Payment Payment)> Payments,
        List<(IDiscountType Type, Discount Discount)> Discounts);
}
