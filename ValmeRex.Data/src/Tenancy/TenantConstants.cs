namespace ValmeRex.Data.Tenancy;

public static class TenantConstants
{
    /// <summary>
    /// The key of the seeded default tenant.
    /// </summary>
    public static readonly Guid DefaultTenantId = new("10000000-0000-0000-0000-000000000001");
}
