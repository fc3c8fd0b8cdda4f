namespace ValmeRex.Data.Models;

/// <summary>
/// A message queued for sending from a template at ScheduledAt; failed sends are retried up to three attempts.
/// </summary>
public class ScheduledCommunication : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient? Patient { get; set; }
    public Guid TemplateId { get; set; }
    public virtual CommunicationTemplate? Template { get; set; }

    public DateTime ScheduledAt { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? InvoiceId { get; set; }
    public CommunicationType Type { get; set; }
    public ScheduledStatus Status { get; set; }
    public int Attempts { get; set; }
    public DateTime? LastAttemptAt { get; set; }
    public string? LastError { get; set; }
}
