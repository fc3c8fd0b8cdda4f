namespace ValmeRex.Services.Messaging;

/// <summary>
/// Transport abstraction for outbound SMS. One provider is active per clinic
/// at a time; the provider type is stored alongside credentials in
/// EmailSettings (a singleton) and <see cref="NotificationService"/> routes
/// accordingly.
/// </summary>
/// <remarks>
/// <para>
/// Resolution mirrors the existing email provider chain:
/// database <c>EmailSettings</c> row → configuration section → Azure KeyVault secret.
/// The same three providers already used by <see cref="IEmailSender"/> are
/// valid here (SMTP, SendGrid, Azure Communication Services Email); a
/// dedicated SMS gateway against Twilio or similar is a natural fourth
/// provider behind this same interface.
/// </para>
/// <para>
/// The contract intentionally mirrors <see cref="IEmailSender"/>'s
/// <c>ProviderName</c> so a delivery-log row can record which channel
/// actually carried a notification without changing call sites.
/// </para>
/// </remarks>
public interface ISmsSender
{
    /// <summary>
    /// Delivery-log rows record this name, as they do for IEmailSender, so the log shows which
    /// channel carried a notification.
    /// </summary>
    string ProviderName { get; }
    /// <summary>
    /// Returns an SmsSendResult rather than nothing, so the caller learns the outcome of each send.
    /// </summary>
    Task<SmsSendResult> SendAsync(string to, string body, CancellationToken cancellationToken = default);
}
