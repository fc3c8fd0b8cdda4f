namespace ValmeRex.Data.Models;

/// <summary>
/// A WhatsApp user who wrote to or was messaged by the clinic, matched to a patient where possible.
/// </summary>
public class WhatsAppContact : BaseEntity
{
    /// <summary>Digits only, without the leading +.</summary>
    public string? PhoneNumber { get; set; }
    public string? BusinessScopedUserId { get; set; }
    public string? ProfileName { get; set; }
    public string? Username { get; set; }
    public Guid? PatientId { get; set; }
    public virtual Patient? Patient { get; set; }

    public string? OptInSource { get; set; }
    public DateTime? OptedInAt { get; set; }
    public DateTime? OptedOutAt { get; set; }
    public DateTime? LastInboundAt { get; set; }
    public DateTime? LastMessageAt { get; set; }
    public string? LastMessagePreview { get; set; }
    public int UnreadCount { get; set; }
}
