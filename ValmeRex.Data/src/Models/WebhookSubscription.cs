namespace ValmeRex.Data.Models;

/// <summary>
/// An outgoing webhook: events whose type is listed in EventTypes (comma-separated) are posted to
/// Url, signed with Secret when one is set.
/// </summary>
public class WebhookSubscription : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string EventTypes { get; set; } = string.Empty;
    public string? Secret { get; set; }
    public string? HeadersJson { get; set; }
    public bool IsActive { get; set; } = true;
    public int MaxRetries { get; set; } = 3;
    public int TimeoutSeconds { get; set; } = 30;
    public DateTime? LastDeliveryAt { get; set; }
    public int ConsecutiveFailures { get; set; }
}
