namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Processes incoming WhatsApp webhook deliveries: signature verification,
/// idempotent event storage, and promotion of user-initiated replies into
/// the clinic inbox.
/// </summary>
/// <remarks>
/// WhatsApp sends webhooks only for the subscribed clinic number, and
/// Facebook identifies the account — there is no per-clinic routing header.
/// The clinic is resolved from the per-clinic app secret: each clinic stores
/// the secret Facebook holds for its OWN app, so <see cref="ReceiveAsync"/>
/// checks the signature against every stored secret (a tiny set — normally
/// one per clinic) rather than trusting the body's routing field.
/// </remarks>
public interface IWhatsAppWebhookReceiver
{
    /// <summary>
    /// Facebook's endpoint verification. Returns the challenge string when
    /// <paramref name="mode"/> is "subscribe" and the verify token matches,
    /// otherwise null.
    /// </summary>
    string? VerifySubscription(string mode, string? verifyToken, string? challenge);

    /// <summary>
    /// True when the signature header matches the raw body under at least
    /// one clinic's configured app secret.
    /// </summary>
    bool HasValidSignature(byte[] body, string signatureHeader);

    /// <summary>
    /// Takes the raw body bytes because the signature covers the raw body. Parsing and
    /// re-serializing first would change the bytes and break verification. The header is the same
    /// one HasValidSignature checks.
    /// </summary>
    Task<OperationResult> ReceiveAsync(byte[] body, string signatureHeader, CancellationToken cancellationToken = default);
}
