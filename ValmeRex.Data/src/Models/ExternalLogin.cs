namespace ValmeRex.Data.Models;

/// <summary>
/// An outside sign-in (for example Google) linked to an AppUser by provider and subject.
/// </summary>
public class ExternalLogin : BaseEntity
{
    public Guid UserId { get; set; }
    public string Provider { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string? Email { get; set; }
    public DateTime? LastUsedAt { get; set; }
}
