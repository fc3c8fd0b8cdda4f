using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ValmeRex.Data.Models;
using ValmeRex.Services.WhatsApp;

namespace ValmeRex.Services.Implementations;

public sealed partial class WhatsAppOutbox
{
    /// <summary>
    /// Free text may only be sent while the customer-service window is open, that is within 24
    /// hours of the contact's last message; outside it only an approved template may go out.
    /// </summary>
    private static readonly TimeSpan ServiceWindow = TimeSpan.FromHours(24);

    /// <summary>
    /// Sends one queued message now. Returns true only when WhatsApp accepted it. A message that
    /// cannot go out yet is held (see HoldOrFailAsync), a transient error is retried after the
    /// next RetryDelays step until MaxAttempts, and anything else fails the row.
    /// </summary>
    public async Task<bool> TrySendAsync(CommunicationLog log, CancellationToken cancellationToken = default)
    {
        if (log.Status != DeliveryStatus.Queued)
        {
            return false;
        }

        var now = DateTime.UtcNow;
        // The claim keeps a parallel SendDueAsync run from picking the row while this one sends.
        log.NextAttemptAt = now + ClaimLease;
        await _context.SaveChangesAsync(cancellationToken);

        var blocked = await _clinic.GetBlockingReasonAsync(requireAccount: true, cancellationToken);
        if (blocked is not null)
        {
            return await HoldOrFailAsync(log, blocked, now, cancellationToken);
        }

        // Automatic messages wait for the recipient's quiet hours to end; manual sends go out.
        if (log.SentByUserId is null && log.PatientId is { } patientId
            && await QuietHoursEndAsync(patientId, now, cancellationToken) is { } quietEnd)
        {
            log.NextAttemptAt = quietEnd;
            await _context.SaveChangesAsync(cancellationToken);
            return false;
        }

        var account = await _clinic.GetAccountAsync(cancellationToken);
        var access = account is null ? null : _clinic.GetAccess(account);
        if (access is null)
        {
            return await HoldOrFailAsync(log, "Reconnect the clinic's WhatsApp number.", now, cancellationToken);
        }

        var contact = await _contacts.FindAsync(log.RecipientContact, null, cancellationToken);
        if (contact?.OptedOutAt is not null)
        {
            return await FailAsync(log, null, "The recipient has opted out of WhatsApp messages.", cancellationToken);
        }

        var template = log.TemplateId is { } templateId
            ? await _context.CommunicationTemplates.AsNoTracking().FirstOrDefaultAsync(t => t.Id == templateId, cancellationToken)
            : null;
        var businessScopedUserId = contact?.BusinessScopedUserId ?? string.Empty;
        JsonObject payload;
        var usesTemplate = template is not null && WhatsAppMessageComposer.IsApproved(template);
        if (usesTemplate)
        {
            payload = WhatsAppPayloads.Template(
                log.RecipientContact,
                businessScopedUserId,
                template!.ProviderTemplateName,
                string.IsNullOrWhiteSpace(template.Language) ? "ar" : template.Language,
                WhatsAppMessageComposer.Deserialize(log.PlaceholderValuesJson).ToList());
        }
        else if (contact?.LastInboundAt is { } lastInbound && lastInbound > now - ServiceWindow)
        {
            payload = WhatsAppPayloads.Text(log.RecipientContact, businessScopedUserId, log.Body);
        }
        else
        {
            return await HoldOrFailAsync(log,
                "There is no approved WhatsApp template for this message, and the patient has not written in the last 24 hours.",
                now, cancellationToken);
        }

        var result = await _client.SendMessageAsync(access, payload, cancellationToken);
        log.AttemptCount++;
        if (result.Success)
        {
            log.Status = DeliveryStatus.Sent;
            log.ExternalReference = result.Value ?? string.Empty;
            log.ErrorCode = string.Empty;
            log.ErrorMessage = null;
            log.NextAttemptAt = null;
            // The thread shows the sent message from its row, which the webhook's status updates
            // advance by the provider's id.
            contact ??= await _contacts.GetOrCreateAsync(log.RecipientContact, null, null, null, log.PatientId, cancellationToken);
            contact.LastMessageAt = now;
            contact.LastMessagePreview = Preview(log.Body);
            _context.WhatsAppMessages.Add(new WhatsAppMessage
            {
                Contact = contact,
                PatientId = log.PatientId ?? contact.PatientId,
                Direction = WhatsAppMessageDirection.Outbound,
                Source = WhatsAppMessageSource.Api,
                Kind = usesTemplate ? WhatsAppMessageKind.Template : WhatsAppMessageKind.Text,
                Status = DeliveryStatus.Sent,
                Body = log.Body,
                TemplateName = usesTemplate ? template!.ProviderTemplateName : null,
                ProviderMessageId = result.Value,
                Timestamp = now,
                IsReadByStaff = true,
                SentByUserId = log.SentByUserId,
                CommunicationLogId = log.Id,
            });
            await _context.SaveChangesAsync(cancellationToken);
            return true;
        }

        if (result.IsTransient && log.AttemptCount < MaxAttempts)
        {
            log.ErrorCode = result.ErrorCode ?? string.Empty;
            log.ErrorMessage = result.ErrorMessage;
            log.NextAttemptAt = now + RetryDelays[Math.Min(log.AttemptCount - 1, RetryDelays.Length - 1)];
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogWarning("WhatsApp send {LogId} failed (attempt {Attempt}); retrying: {Error}", log.Id, log.AttemptCount, result.ErrorMessage);
            return false;
        }

        return await FailAsync(log, result.ErrorCode, result.ErrorMessage ?? "WhatsApp did not accept the message.", cancellationToken);
    }
}
