// Stand-ins for the company's service clients, which no registry serves: the sign-in client (not
// rebuilt), the HTTP client factory, and the clients of the orders orchestrator and the org-structure
// service, which talk HTTP to whatever server the options name (stubs/Servers here).
using System.Net.Http;
using System.Text;
using Clients.General.HttpClient;
using Clients.Keycloak;
using Clients.Orders.Interfaces;
using Clients.Orders.Models;
using Clients.OrgStructure.Models;
using Newtonsoft.Json;
using Serilog;

namespace Clients.Keycloak
{
    /// <summary>Sign-in to the company's services; not rebuilt, and the loopback servers ask for none.</summary>
    public interface IKeycloakAuthClient
    {
    }

    public sealed class KeycloakAuthClient : IKeycloakAuthClient
    {
    }
}

namespace Clients.General.HttpClient
{
    public sealed class HttpClientFabric
    {
        public System.Net.Http.HttpClient Create(HttpMessageHandler handler) =>
            new(handler) { Timeout = TimeSpan.FromSeconds(30) };
    }
}

namespace Clients.Orders.Interfaces
{
    public interface IOrdersServiceClient
    {
        Task<BulkUpsertResult> BulkUpsertAsync(List<OrderDto> orders, CancellationToken cancellationToken);
    }
}

namespace Clients.Orders.Models
{
    public sealed class OrdersClientOptions
    {
        public string Server { get; set; }
    }

    public enum TransportError { None, ConnectionFailed }

    public sealed class BulkUpsertResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorCode { get; set; }
        public TransportError TransportError { get; set; }
    }
}

namespace Clients.Orders.Client
{
    public sealed class OrdersClient : IOrdersServiceClient
    {
        private readonly Func<OrdersClientOptions> _options;
        private readonly HttpClientFabric _httpClientFabric;
        private readonly ILogger _logger;
        private readonly HttpMessageHandler _handler;

        public OrdersClient(IKeycloakAuthClient authClient, Func<OrdersClientOptions> options, HttpClientFabric httpClientFabric, ILogger logger, HttpMessageHandler handler)
        {
            _options = options;
            _httpClientFabric = httpClientFabric;
            _logger = logger;
            _handler = handler;
        }

        /// <summary>POSTs the snapshots as JSON to {Server}/orders/bulk.</summary>
        public async Task<BulkUpsertResult> BulkUpsertAsync(List<OrderDto> orders, CancellationToken cancellationToken)
        {
            using var http = _httpClientFabric.Create(_handler);
            var url = $"{_options().Server.TrimEnd('/')}/orders/bulk";
            try
            {
                using var content = new StringContent(JsonConvert.SerializeObject(orders), Encoding.UTF8, "application/json");
                using var response = await http.PostAsync(url, content, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    return new BulkUpsertResult { IsSuccess = true };
                }

                var body = await response.Content.ReadAsStringAsync(cancellationToken);
                return new BulkUpsertResult { ErrorCode = $"{(int)response.StatusCode} {body}" };
            }
            catch (HttpRequestException exception)
            {
                _logger.Warning("Orders: {Url} unreachable: {Message}", url, exception.Message);
                return new BulkUpsertResult { TransportError = TransportError.ConnectionFailed };
            }
        }
    }
}

namespace Clients.OrgStructure.Models
{
    public sealed class OrgStructureClientOptions
    {
        public string Server { get; set; }
    }

    public sealed class OrgStructureContextResult
    {
        public int StatusCode { get; set; }
        public OrgStructureContext Context { get; set; }
    }

    public sealed class OrgStructureContext
    {
        public OrgStructureNode Unit { get; set; }
        public OrgStructureNode Brand { get; set; }
    }

    public sealed class OrgStructureNode
    {
        public Guid Id { get; set; }
        public bool IsActive { get; set; }
    }
}

namespace Clients.OrgStructure.Client
{
    public sealed class OrgStructureClient
    {
        private static readonly System.Net.Http.HttpClient Http = new HttpClientFabric().Create(new HttpClientHandler());
        private readonly OrgStructureClientOptions _options;

        public OrgStructureClient(IKeycloakAuthClient authClient, OrgStructureClientOptions options, ILogger logger) => _options = options;

        /// <summary>GETs {Server}/terminal-groups/{id}/context; the context is read only with status 200.</summary>
        public async Task<OrgStructureContextResult> GetContextAsync(Guid terminalGroupId, CancellationToken cancellationToken)
        {
            using var response = await Http.GetAsync($"{_options.Server.TrimEnd('/')}/terminal-groups/{terminalGroupId:D}/context", cancellationToken);
            var result = new OrgStructureContextResult { StatusCode = (int)response.StatusCode };
            if (result.StatusCode == 200)
            {
                result.Context = JsonConvert.DeserializeObject<OrgStructureContext>(await response.Content.ReadAsStringAsync(cancellationToken));
            }

            return result;
        }
    }
}
