namespace ValmeRex.Services.DTOs;

/// <summary>
/// Anonymous request to start account recovery; Culture picks the language of the email.
/// </summary>
public class PasswordResetRequest
{
    public string Email { get; set; } = string.Empty;
    public string? Culture { get; set; }
}
