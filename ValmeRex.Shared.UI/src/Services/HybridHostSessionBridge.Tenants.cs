using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Services;

public sealed partial class HybridHostSessionBridge
{
    public async Task<IReadOnlyList<TenantDto>> GetAccessibleTenantsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            return await _sessions.GetAccessibleTenantsAsync(cancellationToken);
        }
        catch (Exception exception) when (IsOfflineFailure(exception, cancellationToken))
        {
            // Offline, only the clinic of the current (or cached) session can be offered.
            return _sessions.Current?.Tenant is { } tenant ? [tenant] : [];
        }
    }
}
