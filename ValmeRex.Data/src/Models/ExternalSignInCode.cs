namespace ValmeRex.Data.Models;

/// <summary>
/// A one-time code handed to the desktop app after an outside sign-in; only its hash is kept.
/// </summary>
public class ExternalSignInCode : BaseEntity
{
    public Guid UserId { get; set; }
    public string CodeHash { get; set; } = string.Empty;
    public string? CodeChallenge { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime? UsedAt { get; set; }
}
