/*
 * Checks a table order request against the front's current data before any order is created. Every
 * table, product, payment or tip payment type, discount type and order type must exist, item
 * amounts must be positive, and the order type must be Common. It only reads through
 * IOperationService and stops at the first problem found.
 */
using Plugin.App.Models.Transport.CreateOrder;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;

namespace Plugin.App.Routes.CreateDelivery;

/// <summary>
/// Refuses a table order request that the front can't take, with an ArgumentException that names what is wrong.
/// </summary>
public sealed class OrderRequestValidator
{
    private readonly IOperationService _operationService;

    public OrderRequestValidator(IOperationService operationService)
    {
        _operationService = operationService;
    }

    public void Validate(CreateTableOrderRequest request)
    {
        foreach (var tableId in request.TableIds ?? [])
        {
            Require(_operationService.TryGetTableById(tableId), "Table", tableId);
        }

        foreach (var item in request.Items ?? [])
        {
            Require(_operationService.TryGetProductById(item.ProductId), "Product", item.ProductId);
            // Zero and negative amounts are refused. For example, 0.5 passes and 0 throws.
            if (item.Amount <= 0)
            {
                throw new ArgumentException($"Amount of product {item.ProductId} must be above 0: {item.Amount}");
            }
        }

        foreach (var payment in (request.Payments ?? []).Concat(request.Tips ?? []))
        {
            Require(_operationService.TryGetPaymentTypeById(payment.PaymentTypeId), "Payment type", payment.PaymentTypeId);
        }

        foreach (var discount in request.DiscountsInfo?.Discounts ?? [])
        {
            Require(_operationService.TryGetDiscountTypeById(discount.DiscountTypeId), "Discount type", discount.DiscountTypeId);
        }

        // A missing order type throws "Order type not found", while an existing DeliveryByCourier
        // type throws the Common message. A null OrderTypeId skips both checks.
        if (request.OrderTypeId is { } orderTypeId
            && Require(_operationService.TryGetOrderTypeById(orderTypeId), "Order type", orderTypeId).OrderServiceType != OrderServiceTypes.Common)
        {
            throw new ArgumentException($"Order type {orderTypeId} is not of the Common service type.");
        }
    }

    /// <summary>
    /// Returns the entity found, so the order-type check can read OrderServiceType in the same
    /// expression.
    /// </summary>
    private static T Require<T>(T entity, string what, Guid id) where T : class =>
        entity ?? throw new ArgumentException($"{what} not found: {id}");
}
