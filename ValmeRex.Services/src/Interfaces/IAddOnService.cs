using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Catalog of paid modules (add-ons), the clinics' entitlements to them and their checkout.
/// </summary>
public interface IAddOnService
{
    Task<OperationResult<IEnumerable<AddOnProductDto>>> GetProductsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<AddOnProductDto>> UpdateProductAsync(AddOnProductCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<TenantAddOnDto>>> GetTenantAddOnsAsync(Guid tenantId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Grants an add-on by hand; a null expiresAt means no end date.
    /// </summary>
    Task<OperationResult<TenantAddOnDto>> GrantAsync(Guid tenantId, Guid addOnProductId, DateTime? expiresAt, string? notes, CancellationToken cancellationToken = default);
    Task<OperationResult> RevokeAsync(Guid tenantAddOnId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the checkout URL of the payment provider.
    /// </summary>
    Task<OperationResult<string>> CreateCheckoutAsync(
        Guid tenantId,
        Guid addOnProductId,
        string billingInterval,
        string successUrl,
        string cancelUrl,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Whether the clinic currently holds the add-on with this code, grace periods included.
    /// </summary>
    Task<bool> IsActiveAsync(Guid tenantId, string addOnCode, CancellationToken cancellationToken = default);
    Task<DateTime?> GetActiveSinceAsync(Guid tenantId, string addOnCode, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Guid>> GetTenantsWithActiveAddOnAsync(string addOnCode, CancellationToken cancellationToken = default);
}
