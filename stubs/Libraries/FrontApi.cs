// Stand-in for the POS front's API (namespace Resto.Front.Api), which no registry serves: the
// interfaces and enums that the plug-in reads and the calls it makes. InMemoryFront implements them.
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    /// <summary>What the front loads; it sets <see cref="PluginContext"/> first, and disposes it on unload.</summary>
    public interface IFrontPlugin : IDisposable { }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
    }

    public interface IOperationService
    {
        ITerminalsGroup GetHostTerminalsGroup();
        IReadOnlyList<IOrderType> GetOrderTypes();
        IReadOnlyList<IOrder> GetOrders();
        IOrderType TryGetOrderTypeById(Guid id);
        IDeliveryOrder TryGetDeliveryOrderById(Guid id);
        IProduct TryGetProductById(Guid id);
        IPaymentType TryGetPaymentTypeById(Guid id);
        IDiscountType TryGetDiscountTypeById(Guid id);
        ITable TryGetTableById(Guid id);
        IUser TryGetUserById(Guid id);
        IDeliveryOrder CreateDeliveryOrder(Guid id, Guid deliveryId, IOrderType orderType, DateTime? expectedDeliverTime, IUser deliveryOperator);
        IOrder CreateOrder(IOrderType orderType, IReadOnlyList<ITable> tables, string tabName);
        void ChangeOrderPhone(IOrder order, string phone);
        void ChangeOrderClient(IOrder order, Guid id, string name, string surname, string comment, string email, DateTime? birthday, bool receivesNotifications);
        void ChangeOrderComment(IOrder order, string comment);
        void ChangeOrderOriginName(IOrder order, string originName);
        void ChangeOrderGuestsCount(IOrder order, int count);
        void AddOrderProductItem(IOrder order, IProduct product, decimal amount, decimal price, string comment);
        void AddPaymentItem(IOrder order, IPaymentType paymentType, decimal sum, bool isPrepay);
        void AddDiscount(IOrder order, IDiscountType discountType, decimal sum);
        void AddOrderExternalData(IOrder order, string key, string value);
        void AddOrderCombo(IOrder order, Guid id, string name, decimal amount, decimal price);
        void ChangeOrderLoyaltyCardInfo(IOrder order, string coupon, bool hasCardDiscounts);
        void ChangeOrderChequeAdditionalInfo(IOrder order, bool needReceipt, string email);
        void ChangeOrderPriceCategory(IOrder order, Guid? priceCategoryId);
        void ChangeOrderHeaderPrint(IOrder order, bool customerCommentToHeader);
        void ChangeDeliveryAddress(IDeliveryOrder order, string city, string street, string house, string building, string flat, string entrance, string floor, string doorphone, string index, string additionalInfo, double? latitude, double? longitude);
        void ChangeDeliveryZone(IDeliveryOrder order, string zone);
        void ChangeDeliveryMarketingSource(IDeliveryOrder order, Guid? marketingSourceId);
        void ChangeDeliveryPhoneExtension(IDeliveryOrder order, string phoneExtension);
        void ChangeDeliveryDuration(IDeliveryOrder order, int? durationMinutes);
        void ConfirmDelivery(IDeliveryOrder order);
        void ChangeDeliveryStatus(IDeliveryOrder order, DeliveryStatus status);
    }
}

namespace Resto.Front.Api.Data.Common
{
    public sealed class EntityChangedEventArgs<T>(T entity) { public T Entity { get; } = entity; }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser { Guid Id { get; } string Name { get; } }
}

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes { Common, DeliveryByCourier, DeliveryByClient }

    public interface IOrderType
    {
        Guid Id { get; }
        string Name { get; }
        OrderServiceTypes OrderServiceType { get; }
        bool IsDefaultForServiceType { get; }
    }

    public interface ITerminalsGroup { Guid Id { get; } }

    public interface ITable { Guid Id { get; } int Number { get; } }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind { Cash, Card }

    public interface IPaymentType { Guid Id { get; } string Name { get; } PaymentTypeKind Kind { get; } }

    public interface IPaymentItem { IPaymentType Type { get; } decimal Sum { get; } bool IsPrepay { get; } }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum DeliveryStatus { Unconfirmed, New, Waiting, OnWay, Delivered, Closed, Cancelled }

    public interface IClient { Guid Id { get; } }

    public interface ICity { string Name { get; } }

    public interface IStreet { string Name { get; } ICity City { get; } }

    public interface IAddress
    {
        IStreet Street { get; }
        string Line1 { get; }
        string House { get; }
        string Building { get; }
        string Flat { get; }
        string Entrance { get; }
        string Floor { get; }
        string Doorphone { get; }
        string Index { get; }
        string AdditionalInfo { get; }
    }

    public interface ICancelCause { string Name { get; } }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus { New, Bill, Closed, Deleted }

    public enum OrderItemStatus { Added }

    public interface IProduct { Guid Id { get; } string Name { get; } decimal Price { get; } }

    public interface IDiscountType { Guid Id { get; } string Name { get; } }

    public interface IOrderRootItem { Guid Id { get; } OrderItemStatus Status { get; } }

    public interface IOrderCookingItem : IOrderRootItem { decimal Amount { get; } }

    public interface IOrderProductItem : IOrderCookingItem { IProduct Product { get; } decimal ResultSum { get; } }

    public interface IOrderCompoundItem : IOrderCookingItem { }

    public interface IOrderServiceItem : IOrderRootItem { }

    public interface IDiscount { IDiscountType DiscountType { get; } IPaymentItem DiscountPaymentItem { get; } bool IsSelectivelyApplied { get; } }

    public interface IDiscountItem
    {
        IDiscount Discount { get; }
        decimal DiscountSum { get; }
        bool IsRounding { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IOrderType OrderType { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
        string Comment { get; }
        string OriginName { get; }
        IClient Client { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IDiscountItem> AppliedDiscounts { get; }
        IReadOnlyDictionary<string, string> ExternalData { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        Guid DeliveryId { get; }
        DeliveryStatus DeliveryStatus { get; }
        IAddress Address { get; }
        double? Latitude { get; }
        double? Longitude { get; }
        string Zone { get; }
        bool IsAsap { get; }
        DateTime? ExpectedDeliverTime { get; }
        DateTime? CreateTime { get; }
        DateTime? ConfirmTime { get; }
        DateTime? PrintTime { get; }
        DateTime? CookingFinishTime { get; }
        DateTime? SendTime { get; }
        DateTime? ActualDeliverTime { get; }
        DateTime? DeliveryCloseTime { get; }
        DateTime? CancelTime { get; }
        ICancelCause CancelCause { get; }
        string CancelComment { get; }
        bool HasProblem { get; }
        string ProblemComment { get; }
        int? IndexInCourierRoute { get; }
        IUser DeliveryOperator { get; }
        IUser Courier { get; }
        bool IsCourierSelectedManually { get; }
    }
}
