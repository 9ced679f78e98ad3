// Stand-in for the orders orchestrator client's snapshot DTOs (Clients.Orders.Models), as
// OrderSnapshotMapper fills them; they travel as JSON.
namespace Clients.Orders.Models;

public sealed class OrderDto
{
    public string Id { get; set; }
    public string TerminalGroupId { get; set; }
    public string UnitId { get; set; }
    public string BrandId { get; set; }
    public long Timestamp { get; set; }
    public string CreationStatus { get; set; }
    public OrderDetailsDto Order { get; set; }
}

public sealed class OrderDetailsDto
{
    public string Status { get; set; }
    public bool Unconfirmed { get; set; }
    public int Number { get; set; }
    public decimal Sum { get; set; }
    public decimal ProcessedPaymentsSum { get; set; }
    public string Comment { get; set; }
    public string SourceKey { get; set; }
    public DateTime? WhenCreated { get; set; }
    public DateTime? WhenConfirmed { get; set; }
    public DateTime? WhenPrinted { get; set; }
    public DateTime? WhenCookingCompleted { get; set; }
    public DateTime? WhenSended { get; set; }
    public DateTime? WhenDelivered { get; set; }
    public DateTime? WhenClosed { get; set; }
    public DateTime? CompleteBefore { get; set; }
    public string DeliveryZone { get; set; }
    public int? IndexInCourierRoute { get; set; }
    public bool? IsAsap { get; set; }
    public bool IsDeleted { get; set; }
    public string TerminalGroupId { get; set; }
    public CustomerDto Customer { get; set; }
    public DeliveryPointDto DeliveryPoint { get; set; }
    public CancelInfoDto CancelInfo { get; set; }
    public ProblemDto Problem { get; set; }
    public EmployeeDto Operator { get; set; }
    public CourierInfoDto CourierInfo { get; set; }
    public OrderTypeDto OrderType { get; set; }
    public List<OrderItemDto> Items { get; set; }
    public List<PaymentDto> Payments { get; set; }
    public List<DiscountDto> Discounts { get; set; }
}

public sealed class CustomerDto
{
    public string Id { get; set; }
}

public sealed class EmployeeDto
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public sealed class DeliveryPointDto
{
    public string Comment { get; set; }
    public AddressDto Address { get; set; }
    public CoordinatesDto Coordinates { get; set; }
}

public sealed class AddressDto
{
    public string Line1 { get; set; }
    public string Index { get; set; }
    public string House { get; set; }
    public string Building { get; set; }
    public string Flat { get; set; }
    public string Entrance { get; set; }
    public string Floor { get; set; }
    public string Doorphone { get; set; }
    public StreetDto Street { get; set; }
}

public sealed class StreetDto
{
    public string Name { get; set; }
    public CityDto City { get; set; }
}

public sealed class CityDto
{
    public string Name { get; set; }
}

public sealed class CoordinatesDto
{
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
}

public sealed class CancelInfoDto
{
    public DateTime? WhenCancelled { get; set; }
    public string Comment { get; set; }
    public CancelCauseDto Cause { get; set; }
}

public sealed class CancelCauseDto
{
    public string Name { get; set; }
}

public sealed class ProblemDto
{
    public bool HasProblem { get; set; }
    public string Description { get; set; }
}

public sealed class CourierInfoDto
{
    public EmployeeDto Courier { get; set; }
    public bool IsCourierSelectedManually { get; set; }
}

public sealed class OrderTypeDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string OrderServiceType { get; set; }
}

public sealed class OrderItemDto
{
    public string Type { get; set; }
    public string Status { get; set; }
    public decimal Amount { get; set; }
    public decimal? Price { get; set; }
    public decimal? ResultSum { get; set; }
    public string PositionId { get; set; }
    public string Comment { get; set; }
    public ProductDto Product { get; set; }
}

public sealed class ProductDto
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public sealed class DiscountDto
{
    public decimal Sum { get; set; }
    public DiscountTypeDto DiscountType { get; set; }
    public List<string> SelectivePositions { get; set; }
    public List<SelectivePositionWithSumDto> SelectivePositionsWithSum { get; set; }
}

public sealed class DiscountTypeDto
{
    public string Name { get; set; }
}

public sealed class SelectivePositionWithSumDto
{
    public string PositionId { get; set; }
    public decimal Sum { get; set; }
}

public sealed class PaymentDto
{
    public decimal Sum { get; set; }
    public bool IsPrepay { get; set; }
    public PaymentTypeDto PaymentType { get; set; }
}

public sealed class PaymentTypeDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Kind { get; set; }
}
