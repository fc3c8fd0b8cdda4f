namespace ValmeRex.Services;

/// <summary>
/// Settings for the clinic-invitation join links the target node mints.
/// </summary>
public class TenantInvitationOptions
{
    /// <summary>
    /// Scheme and authority the join links are built under — required for <c>join_url</c>,
    /// which email carries; <c>https://host.example.com</c>, no path. Unset falls back to a
    /// relative path — links still resolve on this target, just not from external channels —
    /// and a scheme other than http/https is treated the same as unset.
    /// </summary>
    public string? PublicBaseUrl { get; set; }

    /// <summary>Days an invitation is joinable after minting.</summary>
    public int ExpiryDays { get; set; } = 7;
}
