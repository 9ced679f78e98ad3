// Stand-in for the POS front itself: one in-memory front over a catalog read from JSON (terminal
// group, order types, products with prices, payment types, discount types, tables, users). It keeps
// the orders it is asked to create, numbers them 1, 2, … and fires OrderChanged on every change of an
// order, DeliveryOrderChanged too for a delivery.
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api;

public sealed class InMemoryFront : IOperationService, INotificationService
{
    private readonly Catalog _catalog;
    private readonly List<Order> _orders = [];
    private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new();
    private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged = new();

    private InMemoryFront(Catalog catalog) => _catalog = catalog;

    public static InMemoryFront Load(string catalogFile) =>
        new(JsonConvert.DeserializeObject<Catalog>(File.ReadAllText(catalogFile)));

    public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
    public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;

    public ITerminalsGroup GetHostTerminalsGroup() => _catalog.TerminalGroup;
    public IReadOnlyList<IOrderType> GetOrderTypes() => _catalog.OrderTypes;
    public IReadOnlyList<IOrder> GetOrders() => [.. _orders];
    public IOrderType TryGetOrderTypeById(Guid id) => Find(_catalog.OrderTypes, id);
    public IDeliveryOrder TryGetDeliveryOrderById(Guid id) => _orders.OfType<DeliveryOrder>().FirstOrDefault(x => x.Id == id);
    public IProduct TryGetProductById(Guid id) => Find(_catalog.Products, id);
    public IPaymentType TryGetPaymentTypeById(Guid id) => Find(_catalog.PaymentTypes, id);
    public IDiscountType TryGetDiscountTypeById(Guid id) => Find(_catalog.DiscountTypes, id);
    public ITable TryGetTableById(Guid id) => Find(_catalog.Tables, id);
    public IUser TryGetUserById(Guid id) => Find(_catalog.Users, id);

    public IDeliveryOrder CreateDeliveryOrder(Guid id, Guid deliveryId, IOrderType orderType, DateTime? expectedDeliverTime, IUser deliveryOperator) =>
        Add(new DeliveryOrder
        {
            Id = id, DeliveryId = deliveryId, OrderType = orderType, ExpectedDeliverTime = expectedDeliverTime,
            IsAsap = expectedDeliverTime == null, DeliveryOperator = deliveryOperator, CreateTime = DateTime.Now
        });

    public IOrder CreateOrder(IOrderType orderType, IReadOnlyList<ITable> tables, string tabName) =>
        Add(new Order { Id = Guid.NewGuid(), OrderType = orderType, Tables = tables, TabName = tabName });

    public void ChangeOrderPhone(IOrder order, string phone) => Edit<Order>(order, x => x.Phone = phone);
    public void ChangeOrderClient(IOrder order, Guid id, string name, string surname, string comment, string email, DateTime? birthday, bool receivesNotifications) =>
        Edit<Order>(order, x => x.Client = new Client(id, name, surname, comment, email, birthday, receivesNotifications));
    public void ChangeOrderComment(IOrder order, string comment) => Edit<Order>(order, x => x.Comment = comment);
    public void ChangeOrderOriginName(IOrder order, string originName) => Edit<Order>(order, x => x.OriginName = originName);
    public void ChangeOrderGuestsCount(IOrder order, int count) => Edit<Order>(order, x => x.GuestsCount = count);
    public void AddOrderProductItem(IOrder order, IProduct product, decimal amount, decimal price, string comment) =>
        Edit<Order>(order, x => x.Items = [.. x.Items, new ProductItem(Guid.NewGuid(), product, amount, price, comment)]);
    public void AddPaymentItem(IOrder order, IPaymentType paymentType, decimal sum, bool isPrepay) =>
        Edit<Order>(order, x => x.Payments = [.. x.Payments, new PaymentItem(paymentType, sum, isPrepay)]);
    public void AddDiscount(IOrder order, IDiscountType discountType, decimal sum) =>
        Edit<Order>(order, x => x.AppliedDiscounts = [.. x.AppliedDiscounts, new DiscountItem(discountType, sum)]);
    public void AddOrderExternalData(IOrder order, string key, string value) =>
        Edit<Order>(order, x => x.ExternalData = new Dictionary<string, string>(x.ExternalData) { [key] = value });
    public void AddOrderCombo(IOrder order, Guid id, string name, decimal amount, decimal price) =>
        Edit<Order>(order, x => x.Combos.Add((id, name, amount, price)));
    public void ChangeOrderLoyaltyCardInfo(IOrder order, string coupon, bool hasCardDiscounts) =>
        Edit<Order>(order, x => (x.Coupon, x.HasCardDiscounts) = (coupon, hasCardDiscounts));
    public void ChangeOrderChequeAdditionalInfo(IOrder order, bool needReceipt, string email) =>
        Edit<Order>(order, x => (x.NeedReceipt, x.ReceiptEmail) = (needReceipt, email));
    public void ChangeOrderPriceCategory(IOrder order, Guid? priceCategoryId) => Edit<Order>(order, x => x.PriceCategoryId = priceCategoryId);
    public void ChangeOrderHeaderPrint(IOrder order, bool customerCommentToHeader) =>
        Edit<Order>(order, x => x.CustomerCommentToHeader = customerCommentToHeader);
    public void ChangeDeliveryAddress(IDeliveryOrder order, string city, string street, string house, string building, string flat, string entrance, string floor, string doorphone, string index, string additionalInfo, double? latitude, double? longitude) =>
        Edit<DeliveryOrder>(order, x =>
        {
            x.Address = new Address(new Street(street, new City(city)), string.Join(", ", street, house), house, building, flat, entrance, floor, doorphone, index, additionalInfo);
            (x.Latitude, x.Longitude) = (latitude, longitude);
        });
    public void ChangeDeliveryZone(IDeliveryOrder order, string zone) => Edit<DeliveryOrder>(order, x => x.Zone = zone);
    public void ChangeDeliveryMarketingSource(IDeliveryOrder order, Guid? marketingSourceId) => Edit<DeliveryOrder>(order, x => x.MarketingSourceId = marketingSourceId);
    public void ChangeDeliveryPhoneExtension(IDeliveryOrder order, string phoneExtension) => Edit<DeliveryOrder>(order, x => x.PhoneExtension = phoneExtension);
    public void ChangeDeliveryDuration(IDeliveryOrder order, int? durationMinutes) => Edit<DeliveryOrder>(order, x => x.DurationMinutes = durationMinutes);
    public void ConfirmDelivery(IDeliveryOrder order) =>
        Edit<DeliveryOrder>(order, x => (x.ConfirmTime, x.DeliveryStatus) = (DateTime.Now, DeliveryStatus.New));

    /// <summary>Closing the delivery closes the order too.</summary>
    public void ChangeDeliveryStatus(IDeliveryOrder order, DeliveryStatus status) => Edit<DeliveryOrder>(order, x =>
    {
        x.DeliveryStatus = status;
        x.Status = status == DeliveryStatus.Closed ? OrderStatus.Closed : x.Status;
    });

    private static Entry Find(List<Entry> entries, Guid id) => entries.FirstOrDefault(x => x.Id == id);

    private T Add<T>(T order) where T : Order
    {
        order.Number = _orders.Count + 1;
        _orders.Add(order);
        Fire(order);
        return order;
    }

    private void Edit<T>(IOrder order, Action<T> edit) where T : Order
    {
        edit((T)order);
        Fire((T)order);
    }

    private void Fire(Order order)
    {
        _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        if (order is DeliveryOrder delivery)
        {
            _deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(delivery));
        }
    }

    /// <summary>One catalog entry serves as whichever of these its list holds.</summary>
    private sealed class Entry : IOrderType, ITerminalsGroup, ITable, IProduct, IPaymentType, IDiscountType, IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
        public bool IsDefaultForServiceType { get; set; }
        public int Number { get; set; }
        public decimal Price { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    private sealed class Catalog
    {
        public Entry TerminalGroup { get; set; }
        public List<Entry> OrderTypes { get; set; } = [];
        public List<Entry> Products { get; set; } = [];
        public List<Entry> PaymentTypes { get; set; } = [];
        public List<Entry> DiscountTypes { get; set; } = [];
        public List<Entry> Tables { get; set; } = [];
        public List<Entry> Users { get; set; } = [];
    }
}

/// <summary>A table order; the fields past ExternalData have no front behaviour here and are only kept.</summary>
public class Order : IOrder
{
    public Guid Id { get; set; }
    public int Number { get; set; }
    public OrderStatus Status { get; set; }
    public IOrderType OrderType { get; set; }
    public decimal ResultSum => Items.OfType<IOrderProductItem>().Sum(x => x.ResultSum) - AppliedDiscounts.Sum(x => x.DiscountSum);
    public decimal ProcessedPaymentsSum => Payments.Where(x => x.IsPrepay).Sum(x => x.Sum);
    public string Comment { get; set; }
    public string OriginName { get; set; }
    public IClient Client { get; set; }
    public string Phone { get; set; }
    public IReadOnlyList<ITable> Tables { get; set; } = [];
    public string TabName { get; set; }
    public int GuestsCount { get; set; }
    public IReadOnlyList<IOrderRootItem> Items { get; set; } = [];
    public IReadOnlyList<IPaymentItem> Payments { get; set; } = [];
    public IReadOnlyList<IDiscountItem> AppliedDiscounts { get; set; } = [];
    public IReadOnlyDictionary<string, string> ExternalData { get; set; } = new Dictionary<string, string>();
    public List<(Guid Id, string Name, decimal Amount, decimal Price)> Combos { get; } = [];
    public string Coupon { get; set; }
    public bool HasCardDiscounts { get; set; }
    public bool NeedReceipt { get; set; }
    public string ReceiptEmail { get; set; }
    public Guid? PriceCategoryId { get; set; }
    public bool CustomerCommentToHeader { get; set; }
}

public sealed class DeliveryOrder : Order, IDeliveryOrder
{
    public Guid DeliveryId { get; set; }
    public DeliveryStatus DeliveryStatus { get; set; }
    public IAddress Address { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string Zone { get; set; }
    public bool IsAsap { get; set; }
    public DateTime? ExpectedDeliverTime { get; set; }
    public DateTime? CreateTime { get; set; }
    public DateTime? ConfirmTime { get; set; }
    public DateTime? PrintTime { get; set; }
    public DateTime? CookingFinishTime { get; set; }
    public DateTime? SendTime { get; set; }
    public DateTime? ActualDeliverTime { get; set; }
    public DateTime? DeliveryCloseTime { get; set; }
    public DateTime? CancelTime { get; set; }
    public ICancelCause CancelCause { get; set; }
    public string CancelComment { get; set; }
    public bool HasProblem { get; set; }
    public string ProblemComment { get; set; }
    public int? IndexInCourierRoute { get; set; }
    public IUser DeliveryOperator { get; set; }
    public IUser Courier { get; set; }
    public bool IsCourierSelectedManually { get; set; }
    public Guid? MarketingSourceId { get; set; }
    public string PhoneExtension { get; set; }
    public int? DurationMinutes { get; set; }
}

public sealed record ProductItem(Guid Id, IProduct Product, decimal Amount, decimal Price, string Comment) : IOrderProductItem
{
    public OrderItemStatus Status => OrderItemStatus.Added;
    public decimal ResultSum => Amount * Price;
}

public sealed record PaymentItem(IPaymentType Type, decimal Sum, bool IsPrepay) : IPaymentItem;

public sealed record DiscountItem(IDiscountType DiscountType, decimal DiscountSum) : IDiscountItem, IDiscount
{
    public IDiscount Discount => this;
    public IPaymentItem DiscountPaymentItem => null;
    public bool IsSelectivelyApplied => false;
    public bool IsRounding => false;
    public IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId => null;
}

public sealed record Client(Guid Id, string Name, string Surname, string Comment, string Email, DateTime? Birthday, bool ReceivesNotifications) : IClient;

public sealed record City(string Name) : ICity;

public sealed record Street(string Name, ICity City) : IStreet;

public sealed record Address(IStreet Street, string Line1, string House, string Building, string Flat, string Entrance, string Floor, string Doorphone, string Index, string AdditionalInfo) : IAddress;
