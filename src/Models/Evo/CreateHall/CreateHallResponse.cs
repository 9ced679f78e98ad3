/*
 * Response for the hall route; only the OrderInfo type differs from the delivery one.
 */
using Plugin.App.Models.Evo.CreateDelivery;

namespace Plugin.App.Models.Evo.CreateHall;

public sealed class CreateHallResponse
{
    public Guid CorrelationId { get; set; }
    public HallOrderInfoResponse OrderInfo { get; set; }
}

public sealed class HallOrderInfoResponse : OrderInfoResponse;
