namespace ValmeRex.Data.Tenancy;

/// <summary>
/// Holds the current tenant; callers change it with <see cref="SetTenant"/> once the tenant is known.
/// </summary>
public class TenantAccessor : ITenantAccessor
{
    public TenantAccessor(Guid? tenantId, string? tenantKey)
    {
        CurrentTenantId = tenantId;
        CurrentTenantKey = tenantKey;
    }

    public Guid? CurrentTenantId { get; private set; }
    public string? CurrentTenantKey { get; private set; }

    public void SetTenant(Guid? tenantId, string? tenantKey)
    {
        CurrentTenantId = tenantId;
        CurrentTenantKey = tenantKey;
    }
}
