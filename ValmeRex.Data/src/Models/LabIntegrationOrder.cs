namespace ValmeRex.Data.Models;

/// <summary>
/// A LabOrder sent to an outside lab, and where that exchange stands.
/// </summary>
public class LabIntegrationOrder : BaseEntity
{
    public Guid LabOrderId { get; set; }
    public string ExternalLabCode { get; set; } = string.Empty;
    public string? ExternalOrderId { get; set; }
    public LabIntegrationStatus Status { get; set; }
    public DateTime SentDate { get; set; }
    public DateTime? ResultReceivedDate { get; set; }
    public string? ErrorMessage { get; set; }
    public int RetryCount { get; set; }
}
