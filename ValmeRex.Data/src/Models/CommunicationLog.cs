/*
 * Records one message sent to a recipient, with its channel type, rendered subject and body,
 * delivery Status, and retry and delivery bookkeeping. Optional IDs tie it to a booking, patient,
 * template and sending user. Every link except the booking also has a navigation property.
 */
namespace ValmeRex.Data.Models;

public class CommunicationLog : BaseEntity
{
    public string? PlaceholderValuesJson { get; set; }
    public string? ErrorCode { get; set; }
    public DeliveryStatus Status { get; set; }
    public CommunicationType Type { get; set; }
    /// <summary>
    /// NextAttemptAt and AttemptCount hold the retry state. AttemptCount starts at 0 on a new
    /// object, and NextAttemptAt may be null.
    /// </summary>
    public DateTime? NextAttemptAt { get; set; }
    public int AttemptCount { get; set; }
    public Guid? BookingId { get; set; }
    public TemplateCategory? Category { get; set; }
    public Guid? PatientId { get; set; }
    public string? RecipientName { get; set; }
    /// <summary>
    /// RecipientContact and Body start as empty strings, so neither is null on a new log.
    /// </summary>
    public string RecipientContact { get; set; } = string.Empty;
    public Guid? TemplateId { get; set; }
    public string? Subject { get; set; }
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// SentAt is a non-nullable DateTime, so an unset value reads as DateTime.MinValue, not null.
    /// </summary>
    public DateTime SentAt { get; set; }
    public Guid? SentByUserId { get; set; }
    public string? ErrorMessage { get; set; }
    public Patient? Patient { get; set; }
    public string? ExternalReference { get; set; }
    public CommunicationTemplate? Template { get; set; }
    public AppUser? SentByUser { get; set; }
    public DateTime? DeliveredAt { get; set; }
    public DateTime? ReadAt { get; set; }
}
