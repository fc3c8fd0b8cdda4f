/*
 * Sign-in and sign-out shapes. The request names a user with optional device and tenant fields.
 * The response carries the outcome, user, tenant, access and refresh tokens with their expiry
 * times, and an onboarding flag.
 */
namespace ValmeRex.Services.DTOs;

public class LoginRequest
{
    public string? DeviceId { get; set; }
    public Guid? TenantId { get; set; }
    public string? TenantKey { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

public class LoginResponse
{
    public string? Message { get; set; }
    public bool Success { get; set; }
    public UserDto? User { get; set; }
    public bool RequiresOnboarding { get; set; }
    public TenantDto? Tenant { get; set; }
    public string? Token { get; set; }
    public DateTime? AccessTokenExpiresAt { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime? RefreshTokenExpiresAt { get; set; }
}

public class LogoutRequest
{
    public string? RefreshToken { get; set; }
}
