namespace ValmeRex.Services.DTOs;

public class RefreshSessionRequest
{
    public string RefreshToken { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
}

/// <summary>
/// Picks the clinic of a session. The refresh token is sent when switching from an existing session.
/// </summary>
public class TenantSelectionRequest
{
    public Guid TenantId { get; set; }
    public string? RefreshToken { get; set; }
    public string DeviceId { get; set; } = string.Empty;
}

public class RegisterRequest
{
    public string DisplayName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
}

public class WebHandoffTicketRequest
{
    /// <summary>A local application path to open after sign-in.</summary>
    public string ReturnPath { get; set; } = "/";
}

public class WebHandoffTicketResponse
{
    /// <summary>The single-use redemption URL, absolute or relative to the server origin.</summary>
    public string RedemptionUrl { get; set; } = string.Empty;
}

/// <summary>
/// The account and clinic created by a trial registration.
/// </summary>
public class RegisterResponse
{
    public Guid UserId { get; set; }
    public Guid TenantId { get; set; }
    public string TenantKey { get; set; } = string.Empty;
}
