/*
 * Looks up the restaurant unit and brand of a terminal group through the org structure client and
 * caches the result for fifteen minutes. This lets OrdersSyncService tag each snapshot without a
 * remote call per change. Every failure returns null and is not cached, so the next call tries
 * again: no base URL, a non-200 reply, a missing or inactive unit or brand, or an exception.
 */
using System;
using Clients.Keycloak;
using Clients.OrgStructure.Client;
using Clients.OrgStructure.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Services.Orders;

/// <summary>
/// Размещение группы ресторана (терминальной группы) в оргструктуре:
/// ресторан и бренд, нужные оркестратору заказов.
/// </summary>
public sealed class OrgStructurePlacementService
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(15);

    private readonly IKeycloakAuthClient _authClient;
    private readonly RemoteConfigurationService<PluginConfig> _configuration;
    private readonly ILogger _logger;
    /// <summary>
    /// Only one placement is kept, and the cache check ignores terminalGroupId. Within the
    /// lifetime, every group id gets the last loaded placement.
    /// </summary>
    private OrgStructurePlacement _cached;

    public OrgStructurePlacementService(
        IKeycloakAuthClient authClient,
        RemoteConfigurationService<PluginConfig> configuration,
        ILogger logger)
    {
        _authClient = authClient;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Размещение группы; null, если группа или её бренд неактивны либо
    /// сервис недоступен.
    /// </summary>
    public OrgStructurePlacement Get(Guid terminalGroupId, bool forceRefresh = false)
    {
        // A placement loaded 14 minutes ago is returned as is, while one loaded 15 minutes ago is
        // fetched again. forceRefresh skips the cache entirely.
        if (!forceRefresh && _cached != null && DateTimeOffset.UtcNow - _cached.LoadedAt < Lifetime)
        {
            return _cached;
        }

        var baseUrl = _configuration.Get()?.OrdersSync?.OrgStructureBaseUrl;
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return null;
        }

        try
        {
            // A new client is built on every load, so a changed base URL takes effect on the next
            // fetch.
            var client = new OrgStructureClient(_authClient, new OrgStructureClientOptions
            {
                Server = baseUrl
            }, _logger);
            var result = client.GetContextAsync(terminalGroupId, default).GetAwaiter().GetResult();
            // The async call is blocked on, so this method holds its caller's thread (here, a
            // notification thread) for the whole request.
            if (result.StatusCode != 200 || result.Context?.Unit == null || result.Context.Brand == null)
            {
                _logger.Warning(
                    "Оргструктура: контекст группы {GroupId} не получен, код {Code}",
                    terminalGroupId, result.StatusCode);
                return null;
            }

            // An inactive unit or brand gives null just like a failed request, so orders of that
            // group are not synced.
            if (!result.Context.Unit.IsActive || !result.Context.Brand.IsActive)
            {
                _logger.Warning("Оргструктура: группа {GroupId} или её бренд неактивны", terminalGroupId);
                return null;
            }

            _cached = new OrgStructurePlacement(result.Context.Unit.Id, result.Context.Brand.Id);
            _logger.Information(
                "Оргструктура: группа {GroupId}, ресторан {UnitId}, бренд {BrandId}",
                terminalGroupId, _cached.UnitId, _cached.BrandId);
            return _cached;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Оргструктура: ошибка чтения контекста группы {GroupId}", terminalGroupId);
            return null;
        }
    }
}

/// <summary>Размещение группы в оргструктуре.</summary>
public sealed class OrgStructurePlacement
{
    public OrgStructurePlacement(Guid unitId, Guid brandId)
    {
        UnitId = unitId;
        BrandId = brandId;
        // LoadedAt is stamped when the placement is built right after a successful fetch; Get
        // measures the cache age from it.
        LoadedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>Ресторан группы (UnitId в оркестраторе).</summary>
    public Guid UnitId { get; }

    /// <summary>Бренд группы.</summary>
    public Guid BrandId { get; }

    public DateTimeOffset LoadedAt { get; }
}
