// The example host: plays the POS front's part for the plug-in and no more. It loads the in-memory front
// from a catalog, sets PluginContext, constructs FrontPlugin and reads commands from standard input:
//   task <route> <payload file> [task id]   prints the response JSON or "error: <message>"
//   status <order id> <DeliveryStatus>      changes a delivery as a cashier would
// End of input disposes the plug-in (its last flush) and exits.
// Start: TERMINAL_SERVICE_DIR=stubs/data dotnet run --project stubs/FrontHost -- stubs/data/catalog.json
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;

var front = InMemoryFront.Load(args.Length > 0 ? args[0] : "stubs/data/catalog.json");
PluginContext.Operations = front;
PluginContext.Notifications = front;
using var plugin = new FrontPlugin();
while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words)
        {
            case ["task", var route, var file, ..]:
                // A missing file gives an empty payload, which the route refuses.
                var payload = File.Exists(file) ? File.ReadAllText(file) : "";
                Console.WriteLine(plugin.HandleTask(route, words.Length > 3 ? Guid.Parse(words[3]) : Guid.NewGuid(), payload));
                break;
            case ["status", var orderId, var status]:
                var order = front.TryGetDeliveryOrderById(Guid.Parse(orderId))
                            ?? throw new ArgumentException($"Delivery order not found: {orderId}");
                front.ChangeDeliveryStatus(order, Enum.Parse<DeliveryStatus>(status));
                Console.WriteLine($"order {orderId} is {status}");
                break;
            case []:
                break;
            default:
                Console.WriteLine("error: expected 'task <route> <payload file> [task id]' or 'status <order id> <DeliveryStatus>'");
                break;
        }
    }
    catch (Exception exception)
    {
        Console.WriteLine($"error: {exception.Message}");
    }
}
