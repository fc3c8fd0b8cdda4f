using ValmeRex.Data.Models;

namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// One message a patient sent us, normalized out of the Cloud API webhook envelope so the
/// rest of the system never sees a Meta-shaped object.
/// </summary>
public sealed class WhatsAppIncomingMessage
{
    /// <summary>
    /// Meta's message id. Redelivery is not an edge case, it is the normal case on every
    /// transient failure, which makes this the idempotency key for the whole inbound path.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>Sender MSISDN, digits only. Empty when Meta omits it (username-enabled senders).</summary>
    public string? CustomerPhone { get; init; }

    /// <summary>
    /// Business-scoped user id, present on every webhook once username adoption is on. It
    /// survives a sender changing their phone number, so it is the stable identity.
    /// </summary>
    public string? CustomerUserId { get; init; }

    public string? CustomerProfileName { get; init; }

    /// <summary>@handle, with or without the "username." prefix depending on the send path.</summary>
    public string? CustomerUsername { get; init; }

    /// <summary>True for message_echoes, i.e. a reply the business typed on their phone.</summary>
    public bool FromBusiness { get; init; }

    /// <summary>Meta's timestamp, UTC.</summary>
    public DateTime Timestamp { get; init; }

    /// <summary>
    /// Kind decides how Body is read: as the message text itself, or as a caption for a kind that
    /// carries one.
    /// </summary>
    public WhatsAppMessageKind Kind { get; init; }

    /// <summary>Text body, or a media caption for the kinds that carry one.</summary>
    public string? Body { get; init; }

    /// <summary>
    /// Nullable, so a message with no media leaves these unset.
    /// </summary>
    public string? MediaId { get; init; }
    public string? MimeType { get; init; }
    public string? FileName { get; init; }

    /// <summary>Message id being replied to, for the quote on a timeline bubble.</summary>
    public string? ReplyToId { get; init; }

    /// <summary>Quick-reply button payload or interactive reply id.</summary>
    public string? ButtonPayload { get; init; }
}

/// <summary>One message to hand to the Cloud API. The service decides text vs template.</summary>
public sealed class WhatsAppOutboundMessage
{
    /// <summary>
    /// Optional links; a null leaves the row without that association.
    /// </summary>
    public Guid? PatientId { get; init; }
    /// <summary>
    /// Defaults to empty rather than null, so log and display code can use it without a null check.
    /// </summary>
    public string RecipientName { get; init; } = string.Empty;

    /// <summary>
    /// Raw recipient string (patient phone or, later, a business-scoped user id) stored on
    /// the log row. Normalized into a BSUID later if one is learned.
    /// </summary>
    public string Recipient { get; init; } = string.Empty;

    /// <summary>The outbound text. Used verbatim inside the 24h session, or as the template's parameter.</summary>
    public string Body { get; init; } = string.Empty;

    /// <summary>Named template parameters, e.g. { "patient_name", "Ola" }. Empty means free-form text.</summary>
    public IReadOnlyDictionary<string, string> Values { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// Logical template to send through when the 24h window is closed and the body is not
    /// sent standalone. Null means nothing approved fits, so the send fails loudly.
    /// </summary>
    public CommunicationTemplate? Template { get; init; }
    /// <summary>
    /// Nullable and separate from Template, so a row can carry a category with no template chosen.
    /// </summary>
    public TemplateCategory? Category { get; init; }
    public Guid? BookingId { get; init; }
    public Guid? SentByUserId { get; init; }

    /// <summary>Preserve the exception that queued this row for retry.</summary>
    public string? FailureReason { get; init; }
}

/// <summary>Binary payload fetched from Meta's media store through the authenticated Graph API client.</summary>
public sealed class WhatsAppMediaContent
{
    /// <summary>
    /// Defaults to an empty array, so an unfilled instance reads as zero bytes.
    /// </summary>
    public byte[] Data { get; init; } = [];
    /// <summary>
    /// The generic binary type is the default, so an unset MimeType is not blank.
    /// </summary>
    public string MimeType { get; init; } = "application/octet-stream";
}

/// <summary>A template as Meta sees it, for the settings screen.</summary>
public sealed class WhatsAppRemoteTemplate
{
    /// <summary>
    /// These are raw strings as Meta returns them, so a status or category value this code does not
    /// know still loads.
    /// </summary>
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Language { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;

    /// <summary>BODY.text, e.g. "{{1}} John, …". Shows whether a parameter was given a name.</summary>
    public string? BodyText { get; init; }

    public string? RejectedReason { get; init; }
}

/// <summary>The WABA's display number and its account-level limits.</summary>
public sealed class WhatsAppPhoneNumberInfo
{
    /// <summary>
    /// All nullable with no defaults, so a partial response still maps.
    /// </summary>
    public string? DisplayPhoneNumber { get; init; }
    public string? VerifiedName { get; init; }
    public string? QualityRating { get; init; } // GREEN / YELLOW / RED
    public string? MessagingLimitTier { get; init; }
    /// <summary>"CLOUD_API" or "ON_PREMISE". The latter is the Business App onboarding mode.</summary>
    public string? PlatformType { get; init; }
}
