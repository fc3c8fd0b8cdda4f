namespace ValmeRex.Data.Tenancy;

/// <summary>
/// Gives the tenant that the current scope works for.
/// </summary>
public interface ITenantAccessor
{
    Guid? CurrentTenantId { get; }
    string? CurrentTenantKey { get; }
}
