/*
 * A single inbound or outbound WhatsApp message with a contact and an optional patient, holding
 * its kind, delivery status, text, template or media, provider ids, timestamps, errors and billing
 * data.
 */
namespace ValmeRex.Data.Models;

public class WhatsAppMessage : BaseEntity
{
    public Guid ContactId { get; set; }
    public virtual WhatsAppContact Contact { get; set; } = null!;
    public Guid? PatientId { get; set; }

    public WhatsAppMessageDirection Direction { get; set; }
    public WhatsAppMessageSource Source { get; set; }
    public WhatsAppMessageKind Kind { get; set; }
    public DeliveryStatus Status { get; set; }
    public string? Body { get; set; }
    public string? TemplateName { get; set; }
    public string? MediaId { get; set; }
    public string? MediaMimeType { get; set; }
    public string? MediaFileName { get; set; }
    /// <summary>Set once the media has been saved as a patient document.</summary>
    public Guid? DocumentId { get; set; }
    /// <summary>
    /// ProviderMessageId and ReplyToProviderMessageId hold the provider's own ids, so a reply links
    /// to its parent by id text rather than by foreign key.
    /// </summary>
    public string? ProviderMessageId { get; set; }
    public string? ReplyToProviderMessageId { get; set; }
    public DateTime Timestamp { get; set; }
    public bool IsReadByStaff { get; set; }
    public DateTime? DeliveredAt { get; set; }
    public DateTime? ReadAt { get; set; }
    public string? ErrorCode { get; set; }
    public string? ErrorMessage { get; set; }
    public Guid? SentByUserId { get; set; }
    public Guid? CommunicationLogId { get; set; }
    public string? PricingCategory { get; set; }
    /// <summary>
    /// IsBillable is nullable, so an unknown value stays distinct from false.
    /// </summary>
    public bool? IsBillable { get; set; }
}
