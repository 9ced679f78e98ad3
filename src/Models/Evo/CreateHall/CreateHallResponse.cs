namespace Plugin.App.Models.Evo.CreateHall;

public sealed class CreateHallResponse
{
    public Guid CorrelationId { get; set; }
    public HallOrderInfoResponse OrderInfo { get; set; }
}

public sealed class HallOrderInfoResponse
{
    public Guid Id { get; set; }
    public Guid PosId { get; set; }
    public string ExternalNumber { get; set; }
    public string CreationStatus { get; set; }
    public int Number { get; set; }
    public decimal Sum { get; set; }
}
