/*
 * Creates orders-service clients whose server address comes from the remote plugin configuration.
 * Each call to Create builds a new OrdersClient with a new HttpClientHandler, while the injected
 * auth client, HTTP client factory and logger are shared across all clients.
 */
using System.Net.Http;
using Clients.General.HttpClient;
using Clients.Keycloak;
using Clients.Orders.Client;
using Clients.Orders.Interfaces;
using Clients.Orders.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Services.Orders
{
    public sealed class OrdersClientProvider
    {
        private readonly IKeycloakAuthClient _authClient;
        private readonly RemoteConfigurationService<PluginConfig> _configuration;
        private readonly HttpClientFabric _httpClientFabric;
        private readonly ILogger _logger;

        public OrdersClientProvider(
            IKeycloakAuthClient authClient,
            RemoteConfigurationService<PluginConfig> configuration,
            HttpClientFabric httpClientFabric,
            ILogger logger)
        {
            _authClient = authClient;
            _configuration = configuration;
            _httpClientFabric = httpClientFabric;
            _logger = logger;
        }

        public IOrdersServiceClient Create()
        {
            // The options are passed as a lambda, so the configuration is read each time the
            // client invokes it, not once here. A missing configuration, a missing OrdersSync
            // section or a null BaseUrl all give an empty server string.
            return new OrdersClient(
                _authClient,
                () => new OrdersClientOptions
                {
                    Server = _configuration.Get()?.OrdersSync?.BaseUrl
                             ?? string.Empty
                },
                _httpClientFabric,
                _logger,
                new HttpClientHandler());
        }
    }
}
