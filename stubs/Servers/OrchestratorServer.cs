// Stand-in for two of the company's services on one loopback HTTP server: the orders orchestrator
// (POST /orders/bulk keeps the newest snapshot of each order by Timestamp and prints each one it
// accepts) and the org-structure service (GET /terminal-groups/{id}/context answers from a JSON file
// of contexts keyed by terminal group id, 404 for others).
// Start: dotnet run --project stubs/Servers -- http://127.0.0.1:5080/ stubs/data/org-structure.json
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers;

public sealed class OrchestratorServer : IDisposable
{
    private const string Malformed = "{\"errorCode\":\"MalformedBatch\"}";
    private readonly HttpListener _listener = new();
    private readonly JObject _contexts;

    public OrchestratorServer(string prefix, string contextsFile)
    {
        _contexts = JObject.Parse(File.ReadAllText(contextsFile));
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        Task.Run(Serve);
    }

    /// <summary>The newest snapshot of each order, by order id.</summary>
    public ConcurrentDictionary<string, JObject> Orders { get; } = new();

    public static void Main(string[] args)
    {
        using var server = new OrchestratorServer(args[0], args[1]);
        Console.WriteLine($"Listening on {args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Close();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            var request = context.Request;
            var (status, body) = (request.HttpMethod, request.Url!.AbsolutePath.Trim('/').Split('/')) switch
            {
                ("GET", ["terminal-groups", var id, "context"]) when _contexts[id] is { } found => (200, found.ToString()),
                ("POST", ["orders", "bulk"]) => Upsert(new StreamReader(request.InputStream).ReadToEnd()),
                _ => (404, "{}")
            };
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        }
    }

    /// <summary>A batch is refused whole unless it is an array of snapshots, each with an Id and a whole Timestamp.</summary>
    private (int, string) Upsert(string body)
    {
        JArray batch;
        try
        {
            batch = JArray.Parse(body);
        }
        catch (JsonException)
        {
            return (400, Malformed);
        }

        if (batch.Any(x => x is not JObject { } snapshot
                           || snapshot["Id"]?.Type != JTokenType.String
                           || snapshot["Timestamp"]?.Type != JTokenType.Integer))
        {
            return (400, Malformed);
        }

        foreach (var snapshot in batch.Cast<JObject>())
        {
            var id = snapshot.Value<string>("Id");
            var timestamp = snapshot.Value<long>("Timestamp");
            if (Orders.TryGetValue(id, out var stored) && stored.Value<long>("Timestamp") >= timestamp)
            {
                continue;
            }

            Orders[id] = snapshot;
            var order = snapshot["Order"];
            Console.WriteLine(
                $"order {id} number {order?["Number"]} {order?["Status"]} sum {order?["Sum"]} group {snapshot["TerminalGroupId"]} " +
                $"unit {snapshot["UnitId"]} brand {snapshot["BrandId"]} timestamp {timestamp}");
        }

        return (200, "{}");
    }
}
