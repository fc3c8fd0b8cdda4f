/*
 * Receives WhatsApp webhook calls for all clinics. It answers the subscription handshake by
 * comparing the verify token in constant time. It checks each notification's HMAC-SHA256 signature
 * over the raw body bytes against the app secret. Only then does it split the payload into
 * changes, match each change to a connected clinic account, and queue one event row per matched
 * change. All rows are written in a single save for later processing by the worker.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text;

namespace ValmeRex.Services.Implementations;

public sealed class WhatsAppWebhookReceiver : IWhatsAppWebhookReceiver
{
    private readonly ClinicDbContext _context;
    private readonly WhatsAppOptions _options;
    private readonly ILogger<WhatsAppWebhookReceiver> _logger;

    public WhatsAppWebhookReceiver(
        ClinicDbContext context,
        IOptions<WhatsAppOptions> options,
        ILogger<WhatsAppWebhookReceiver> logger)
    {
        _context = context;
        _options = options.Value;
        _logger = logger;
    }

    public string? VerifySubscription(string mode, string verifyToken, string challenge)
    {
        // Returns null unless mode is "subscribe", a challenge is present and a verify token is
        // configured, so an unset token never matches any request.
        if (mode != "subscribe" || string.IsNullOrEmpty(challenge) || string.IsNullOrEmpty(_options.WebhookVerifyToken))
        {
            return null;
        }

        // FixedTimeEquals takes the same time whatever the byte content is, and returns false when
        // the two lengths differ.
        if (verifyToken == null || !CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(verifyToken),
                Encoding.UTF8.GetBytes(_options.WebhookVerifyToken)))
        {
            return null;
        }

        // Echoing the challenge back is what confirms the subscription to the sender.
        return challenge;
    }

    public async Task<OperationResult> ReceiveAsync(
        byte[] body, string? signatureHeader, CancellationToken cancellationToken = default)
    {
        // The signature is checked on the exact received bytes before any decoding, since decoding
        // and re-encoding the text could change them.
        if (!HasValidSignature(body, signatureHeader))
        {
            return OperationResult.Failure("Invalid webhook signature.");
        }

        try
        {
            var changes = WhatsAppWebhookParser.SplitChanges(Encoding.UTF8.GetString(body));
            if (changes.Count == 0)
            {
                return OperationResult.Success();
            }

            // A clinic's account is addressed by phone number id, or by business account id for
            // the template change. A notification for a number no clinic has connected is not
            // stored: there is nothing to attribute it to.
            var phoneIds = changes.Select(c => c.PhoneNumberId).OfType<string>().Distinct().ToList();
            var accountIds = changes.Select(c => c.BusinessAccountId).OfType<string>().Distinct().ToList();
            // There is no tenant context for an incoming webhook, so the global filters are
            // bypassed and the deleted and tenant conditions are applied by hand. Rows are ordered
            // newest ConnectedAt first, so FirstOrDefault below picks the most recently connected
            // account when two rows share an id.
            var accounts = await _context.WhatsAppAccounts.IgnoreQueryFilters().AsNoTracking()
                .Where(a => !a.IsDeleted
                    && a.TenantId != null
                    && (phoneIds.Contains(a.PhoneNumberId) || accountIds.Contains(a.BusinessAccountId)))
                .OrderByDescending(a => a.ConnectedAt)
                .Select(a => new { a.TenantId, a.PhoneNumberId, a.BusinessAccountId })
                .ToListAsync(cancellationToken);

            var now = DateTime.UtcNow;
            foreach (var change in changes)
            {
                // A change that carries a phone number id matches only on that id; the business
                // account id is used only when the phone number id is null.
                var account = change.PhoneNumberId != null
                    ? accounts.FirstOrDefault(a => a.PhoneNumberId == change.PhoneNumberId)
                    : accounts.FirstOrDefault(a => change.BusinessAccountId != null
                        && a.BusinessAccountId == change.BusinessAccountId);
                if (account is null)
                {
                    _logger.LogInformation(
                        "Ignored a WhatsApp {Field} webhook for a number no clinic has connected.", change.Field);
                    continue;
                }

                // Field is cut to 64 characters, so a 70-character field keeps its first 64.
                // CreatedAt and ReceivedAt share one timestamp.
                _context.WhatsAppWebhookEvents.Add(new WhatsAppWebhookEvent
                {
                    TenantId = account.TenantId,
                    CreatedAt = now,
                    Field = change.Field.Length > 64 ? change.Field[..64] : change.Field,
                    PhoneNumberId = change.PhoneNumberId,
                    BusinessAccountId = change.BusinessAccountId,
                    PayloadJson = change.ValueJson,
                    ReceivedAt = now
                });
            }

            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates to the caller. Any other failure, including a failed save,
            // is logged and returned as a failure carrying the exception message.
            _logger.LogError(ex, "Storing a WhatsApp webhook failed.");
            return OperationResult.Failure(ex.Message);
        }
    }

    public bool HasValidSignature(byte[] body, string? signatureHeader)
    {
        // Returns false when no app secret is configured, the header is missing, or the header
        // lacks the "sha256=" prefix, which is matched case-insensitively.
        if (string.IsNullOrEmpty(_options.AppSecret)
            || signatureHeader is null
            || !signatureHeader.StartsWith("sha256=", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        byte[] provided;
        try
        {
            // FromHexString throws FormatException on an odd length or a non-hex character, so
            // "sha256=abc" yields false rather than an exception.
            provided = Convert.FromHexString(signatureHeader["sha256=".Length..]);
        }
        catch (FormatException)
        {
            return false;
        }

        // The key is the UTF-8 bytes of the secret, and the digest is 32 bytes. A provided value
        // of any other length fails the comparison.
        var expected = HMACSHA256.HashData(Encoding.UTF8.GetBytes(_options.AppSecret), body);
        return CryptographicOperations.FixedTimeEquals(expected, provided);
    }
}
