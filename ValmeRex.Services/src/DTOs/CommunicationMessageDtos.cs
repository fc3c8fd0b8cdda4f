namespace ValmeRex.Services.DTOs;

/// <summary>
/// A message to send now, either from a template or with the given subject and body.
/// Type is a CommunicationType member name.
/// </summary>
public class SendMessageDto
{
    public Guid? PatientId { get; set; }
    public Guid? TemplateId { get; set; }
    public string Type { get; set; } = string.Empty;
    public string RecipientName { get; set; } = string.Empty;
    public string RecipientContact { get; set; } = string.Empty;
    public string? Subject { get; set; }
    public string Body { get; set; } = string.Empty;
}

/// <summary>
/// A template message queued for ScheduledAt. Type and Status are member names of
/// CommunicationType and ScheduledStatus.
/// </summary>
public class ScheduledCommunicationDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid TemplateId { get; set; }
    public string? TemplateName { get; set; }
    public DateTime ScheduledAt { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? InvoiceId { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public int Attempts { get; set; }
    public DateTime? LastAttemptAt { get; set; }
    public string? LastError { get; set; }
}
