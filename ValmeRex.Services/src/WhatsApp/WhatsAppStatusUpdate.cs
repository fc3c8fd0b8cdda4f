namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// One parsed delivery-status callback from Meta for a message that was sent.
/// </summary>
public sealed class WhatsAppStatusUpdate
{
    /// <summary>
    /// Defaults to empty rather than null when not set.
    /// </summary>
    public string MessageId { get; init; } = string.Empty;

    /// <summary>
    /// e.g. <c>sent</c>, <c>delivered</c>, <c>read</c> or <c>failed</c>.
    /// </summary>
    public string Status { get; init; } = string.Empty;

    public DateTime Timestamp { get; init; }

    public string? RecipientPhone { get; init; }

    public string? RecipientUserId { get; init; }

    public string? PricingCategory { get; init; }

    /// <summary>
    /// Nullable, so a missing value stays distinct from false.
    /// </summary>
    public bool? Billable { get; init; }

    public string? ErrorCode { get; init; }

    public string? ErrorMessage { get; init; }
}
