using ValmeRex.Services.DTOs;

namespace ValmeRex.Sync.Client.Session;

/// <summary>
/// The trusted identity of the current client session. It holds no token, and a full session is
/// cached (JSON, Web defaults) in the secure store so the shell can start offline.
/// </summary>
public sealed record ClientSessionSnapshot(
    string ServerProfileId,
    UserDto User,
    TenantDto? Tenant,
    DateTimeOffset ValidatedAt,
    DateTimeOffset? RefreshTokenExpiresAt)
{
    /// <summary>True for an in-memory setup session that is not bound to a usable tenant.</summary>
    public bool RequiresOnboarding { get; init; }

    /// <summary>When the setup session's token expires; set only when RequiresOnboarding is true.</summary>
    public DateTimeOffset? OnboardingExpiresAt { get; init; }

    /// <summary>
    /// A setup session is usable until its own deadline. A full session needs an active user bound
    /// to an active tenant with subscription access, and is usable until the earliest of
    /// ValidatedAt plus the lifetime, the refresh-token expiry and the subscription expiry.
    /// </summary>
    public bool IsUsableOffline(DateTimeOffset now, TimeSpan offlineSessionLifetime)
    {
        if (User is not { IsActive: true }) return false;
        if (!RequiresOnboarding &&
            (Tenant is not { IsActive: true, IsSubscriptionEligible: true } tenant || tenant.Id == Guid.Empty))
            return false;
        return now < ClientSessionManager.GetOfflineDeadline(this, offlineSessionLifetime);
    }
}
