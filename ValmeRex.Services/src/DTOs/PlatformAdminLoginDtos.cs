/*
 * Request and result of a platform admin login. On the response, Admin is nullable and Message is
 * optional, so Success is the field that tells the outcome.
 */
namespace ValmeRex.Services.DTOs;

public class PlatformAdminLoginRequest
{
    public string? Password { get; set; }
    public string Username { get; set; } = string.Empty;
}

public class PlatformAdminLoginResponse
{
    public PlatformAdminDto? Admin { get; set; }
    public string? Message { get; set; }
    public bool Success { get; set; }
}
