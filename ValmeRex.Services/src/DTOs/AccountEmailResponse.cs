namespace ValmeRex.Services.DTOs;

/// <summary>
/// Answer to a password-reset or verification-mail request. Message is set only on failure.
/// </summary>
public class AccountEmailResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }
}
