/*
 * Response for a created delivery: a correlation id plus the order info. Unlike the request
 * records, these are mutable classes with setters.
 */
namespace Plugin.App.Models.Evo.CreateDelivery;

public sealed class CreateDeliveryResponse
{
    public Guid CorrelationId { get; set; }
    public DeliveryOrderInfoResponse OrderInfo { get; set; }
}

public sealed class DeliveryOrderInfoResponse : OrderInfoResponse;

/// <summary>The created order, for both routes.</summary>
public class OrderInfoResponse
{
    public Guid Id { get; set; }
    public Guid PosId { get; set; }
    public string ExternalNumber { get; set; }
    public string CreationStatus { get; set; }
    public int Number { get; set; }
    public decimal Sum { get; set; }
}
