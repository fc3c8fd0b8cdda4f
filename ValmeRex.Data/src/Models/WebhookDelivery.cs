namespace ValmeRex.Data.Models;

/// <summary>
/// One attempt to deliver an event to a webhook subscription.
/// </summary>
public class WebhookDelivery : BaseEntity
{
    public Guid SubscriptionId { get; set; }
    public Guid EventLogId { get; set; }
    public string Status { get; set; } = string.Empty;
    public int? HttpStatusCode { get; set; }
    public int AttemptNumber { get; set; }
    public DateTime AttemptedAt { get; set; }
    public double? DurationMs { get; set; }
    public string? ErrorMessage { get; set; }
}
