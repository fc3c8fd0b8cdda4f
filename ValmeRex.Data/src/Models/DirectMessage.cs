/*
 * Stores a message's sender and recipient addresses, subject, body, optional attachment path and
 * status. IsIncoming tells which way it went, and optional IDs tie it to a sending employee and a
 * patient.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// A secure Direct message sent to or received from another provider's Direct address.
/// </summary>
public class DirectMessage : BaseEntity
{
    public Guid? SenderEmployeeId { get; set; }
    public string SenderAddress { get; set; } = string.Empty;
    public Guid? PatientId { get; set; }
    public string RecipientAddress { get; set; } = string.Empty;
    public string? RecipientName { get; set; }
    public DirectMessageStatus Status { get; set; }
    /// <summary>
    /// SentDate and ReadDate are nullable, so a message can exist with neither date set.
    /// </summary>
    public DateTime? SentDate { get; set; }
    public DateTime? ReadDate { get; set; }
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// IsIncoming starts false.
    /// </summary>
    public bool IsIncoming { get; set; }
    public string? AttachmentPath { get; set; }
    public string? Notes { get; set; }

    public virtual Employee? SenderEmployee { get; set; }
    public virtual Patient? Patient { get; set; }
}
