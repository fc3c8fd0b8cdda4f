/*
 * Builds one UTF-8 mail from an EmailMessage and sends it over a new SmtpClient on every call. The
 * text body is the main part, and a non-empty HTML body is added as an alternate view. Settings
 * are read once at construction and shared by all sends. Address, SMTP and client-state errors are
 * logged and returned as a failed OperationResult instead of being thrown.
 */
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Sends mail through the SMTP server in <see cref="EmailOptions"/>, with the plain-text and the
/// HTML body as alternatives of one message. A singleton: each send opens its own connection.
/// </summary>
public sealed class SmtpEmailSender : IEmailSender
{
    private readonly EmailOptions _options;
    private readonly ILogger<SmtpEmailSender> _logger;

    public SmtpEmailSender(IOptions<EmailOptions> options, ILogger<SmtpEmailSender>? logger = null)
    {
        // The options value is captured here and reused unchanged for every send made by this
        // instance.
        _options = options.Value;
        // The logger is optional. Without one, warnings go to a no-op logger, so the catch block
        // needs no null check.
        _logger = logger ?? NullLogger<SmtpEmailSender>.Instance;
    }

    /// <summary>A host and a from-address are both needed before anything can be sent.</summary>
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(_options.Host) && !string.IsNullOrWhiteSpace(_options.FromAddress);

    public async Task<OperationResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);
        // An unconfigured sender returns a failure without opening a connection, so callers handle
        // it like any other failed send.
        if (!IsConfigured)
            return OperationResult.Failure("Email is not configured on the server.");

        try
        {
            using var mail = new MailMessage
            {
                From = new MailAddress(_options.FromAddress, _options.FromName),
                Subject = message.Subject,
                SubjectEncoding = System.Text.Encoding.UTF8,
                BodyEncoding = System.Text.Encoding.UTF8,
                Body = message.TextBody,
                IsBodyHtml = false
            };
            // A malformed recipient address throws FormatException here, and the catch below turns
            // it into a failure result.
            mail.To.Add(new MailAddress(message.To));
            if (!string.IsNullOrEmpty(message.HtmlBody))
            {
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(
                    message.HtmlBody, System.Text.Encoding.UTF8, MediaTypeNames.Text.Html));
            }

            using var client = new SmtpClient(_options.Host, _options.Port)
            {
                EnableSsl = _options.EnableSsl,
                DeliveryMethod = SmtpDeliveryMethod.Network
            };
            // Without a username no credentials are set, and the message is sent without
            // authentication.
            if (!string.IsNullOrEmpty(_options.Username))
                client.Credentials = new NetworkCredential(_options.Username, _options.Password);

            await client.SendMailAsync(mail, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) when (ex is SmtpException or FormatException or InvalidOperationException)
        {
            // Any other exception type, cancellation included, is not caught and reaches the
            // caller.
            _logger.LogWarning(ex, "Email to {To} could not be sent.", message.To);
            return OperationResult.Failure("The email could not be sent: " + ex.Message);
        }
    }
}
