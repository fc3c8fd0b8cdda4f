/*
 * Describes outgoing webhook configuration and its audit trail: subscriptions, individual delivery
 * attempts and logged events. A delivery points at both a subscription and an event log entry
 * through SubscriptionId and EventLogId, so one event can be traced to each attempt made for it.
 */
namespace ValmeRex.Services.DTOs;

public class WebhookSubscriptionDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;

    // A CSV string (e.g. "Appointment.Booked,Prescription.Issued"), not split into a list.
    public string EventTypes { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public int MaxRetries { get; set; }
    public int TimeoutSeconds { get; set; }
    public DateTime? LastDeliveryAt { get; set; }
    public int ConsecutiveFailures { get; set; }
}

public class WebhookSubscriptionCreateDto
{
    public string Name { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string EventTypes { get; set; } = string.Empty;
    /// <summary>
    /// Secret and HeadersJson exist only on the create shape, and the read shape never returns
    /// them.
    /// </summary>
    public string? Secret { get; set; }
    public string? HeadersJson { get; set; }
    /// <summary>
    /// The defaults of 3 retries and 30 seconds apply when the caller omits them; no range is
    /// checked here.
    /// </summary>
    public int MaxRetries { get; set; } = 3;
    public int TimeoutSeconds { get; set; } = 30;
}

public class WebhookDeliveryDto
{
    public Guid Id { get; set; }
    public Guid SubscriptionId { get; set; }
    public string? SubscriptionName { get; set; }
    public Guid EventLogId { get; set; }

    // A free string, not an enum.
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so an attempt can be recorded without any HTTP status.
    /// </summary>
    public int? HttpStatusCode { get; set; }
    public int AttemptNumber { get; set; }
    public DateTime AttemptedAt { get; set; }
    public double? DurationMs { get; set; }
    public string? ErrorMessage { get; set; }
}

public class EventLogDto
{
    public Guid Id { get; set; }

    // Free-form; nothing constrains it to a fixed list.
    public string EventType { get; set; } = string.Empty;
    public string? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public Guid? TriggeredByUserId { get; set; }
    public DateTime OccurredAt { get; set; }
    public bool IsDispatched { get; set; }
    public int DeliveryCount { get; set; }
}
