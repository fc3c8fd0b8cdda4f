using ValmeRex.Data.Tenancy;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Resolves a caller's phone number to a <see cref="CallerIdentificationDto"/>
/// in its own service scope, pinned to the current tenant.
/// </summary>
public sealed class CallerIdLookup
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ITenantAccessor _tenantAccessor;

    public CallerIdLookup(IServiceScopeFactory scopeFactory, ITenantAccessor tenantAccessor)
    {
        _scopeFactory = scopeFactory;
        _tenantAccessor = tenantAccessor;
    }

    public async Task<OperationResult<CallerIdentificationDto>> IdentifyAsync(string phoneNumber, CancellationToken cancellationToken = default)
    {
        // A separate scope keeps the lookup's scoped services apart from the caller's. It is
        // disposed after the awaited lookup completes.
        await using var scope = _scopeFactory.CreateAsyncScope();

        // The scope's own TenantAccessor must be pinned to the current tenant;
        // otherwise it falls back to the default tenant.
        var tenantAccessor = scope.ServiceProvider.GetService<TenantAccessor>();
        // When the scope returns the same accessor instance, it already holds the current tenant.
        if (tenantAccessor is not null && !ReferenceEquals(tenantAccessor, _tenantAccessor))
        {
            // Copies the tenant id and key at call time, so later tenant switches do not affect
            // this lookup.
            tenantAccessor.SetTenant(_tenantAccessor.CurrentTenantId, _tenantAccessor.CurrentTenantKey);
        }

        var callerIdService = scope.ServiceProvider.GetRequiredService<ICallerIdService>();
        return await callerIdService.IdentifyCallerAsync(phoneNumber, cancellationToken);
    }
}
