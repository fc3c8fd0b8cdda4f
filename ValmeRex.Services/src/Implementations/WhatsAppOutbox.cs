/*
 * Enqueue records WhatsApp sends as CommunicationLog rows, either queued or already failed, and
 * leaves saving to the caller. SendDueAsync picks up to 50 due queued rows, oldest first, and
 * hands each one to TrySendAsync, counting the deliveries. QuietHoursEndAsync, HoldOrFailAsync and
 * FailAsync support that delivery path. They work on the same tracked rows through the shared
 * DbContext: NextAttemptAt schedules the next look at a row, and Status Failed removes it from the
 * queue. Both HoldOrFailAsync and FailAsync save at once.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Queues WhatsApp sends and delivers them.
/// </summary>
public sealed partial class WhatsAppOutbox
{
    private static readonly TimeSpan[] RetryDelays = [TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromHours(1)];
    private static readonly TimeSpan ClaimLease = TimeSpan.FromMinutes(2);
    /// <summary>
    /// A message whose SentAt is older than this is failed instead of being held again.
    /// </summary>
    private static readonly TimeSpan HoldLimit = TimeSpan.FromDays(7);
    public const int MaxAttempts = 5;

    private readonly ValmeRex.Data.DbContext.ClinicDbContext _context;
    private readonly WhatsAppClinicContext _clinic;
    private readonly WhatsAppContactDirectory _contacts;
    private readonly IWhatsAppClient _client;
    private readonly ILogger<WhatsAppOutbox> _logger;

    public WhatsAppOutbox(
        ValmeRex.Data.DbContext.ClinicDbContext context,
        WhatsAppClinicContext clinic,
        WhatsAppContactDirectory contacts,
        IWhatsAppClient client,
        ILogger<WhatsAppOutbox> logger)
    {
        _context = context;
        _clinic = clinic;
        _contacts = contacts;
        _client = client;
        _logger = logger;
    }

    /// <summary>
    /// Adds a message to the log (queued, or failed up front when it cannot be queued at
    /// all). The caller saves with its other work.
    /// </summary>
    public CommunicationLog Enqueue(WhatsAppOutboundMessage message)
    {
        // SentAt is stamped at enqueue time. It then serves both as the queue order and as the age
        // checked against HoldLimit. A message with a FailureReason is stored as Failed, so
        // SendDueAsync never selects it.
        var log = new CommunicationLog
        {
            PatientId = message.PatientId,
            RecipientName = message.RecipientName,
            RecipientContact = message.Recipient,
            Type = CommunicationType.WhatsAppAutomatic,
            TemplateId = message.Template?.Id,
            Body = message.Body,
            SentAt = DateTime.UtcNow,
            Status = message.FailureReason is null ? DeliveryStatus.Queued : DeliveryStatus.Failed,
            ErrorMessage = message.FailureReason,
            SentByUserId = message.SentByUserId,
            Category = message.Category,
            BookingId = message.BookingId,
            PlaceholderValuesJson = message.Values.Count > 0 ? WhatsAppMessageComposer.Serialize(message.Values) : null,
        };
        // The row is only tracked here. Nothing is persisted until the caller saves.
        _context.CommunicationLogs.Add(log);
        return log;
    }

    /// <summary>Sends whatever is due. Returns how many were actually delivered.</summary>
    public async Task<int> SendDueAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTime.UtcNow;
        // A null NextAttemptAt means the row is due at once. Only ids are read here, and each row
        // is loaded again before sending.
        var ids = await _context.CommunicationLogs
            .Where(l => !l.IsDeleted
                        && l.Type == CommunicationType.WhatsAppAutomatic
                        && l.Status == DeliveryStatus.Queued
                        && (l.NextAttemptAt == null || l.NextAttemptAt <= now))
            .OrderBy(l => l.SentAt)
            .Take(50)
            .Select(l => l.Id)
            .ToListAsync(cancellationToken);

        var sent = 0;
        foreach (var id in ids)
        {
            // A row that disappears between the id query and this load comes back null and is
            // skipped.
            var log = await _context.CommunicationLogs.FirstOrDefaultAsync(l => l.Id == id, cancellationToken);
            if (log is not null && await TrySendAsync(log, cancellationToken))
            {
                sent++;
            }
        }
        return sent;
    }

    /// <summary>While the recipient's quiet hours are running, the UTC time they end; otherwise null.</summary>
    private async Task<DateTime?> QuietHoursEndAsync(Guid patientId, DateTime utcNow, CancellationToken cancellationToken)
    {
        var prefs = await _context.PatientCommunicationPreferences
            .Where(p => p.PatientId == patientId && !p.IsDeleted)
            .Select(p => new { p.QuietHoursStart, p.QuietHoursEnd })
            .FirstOrDefaultAsync(cancellationToken);
        // Missing or unparsable times mean no quiet hours. Equal start and end times also mean no
        // quiet hours, since that window has zero length.
        if (!TimeOnly.TryParse(prefs?.QuietHoursStart, out var start)
            || !TimeOnly.TryParse(prefs?.QuietHoursEnd, out var end)
            || start == end)
        {
            return null;
        }

        // Without clinic info the clinic's local time cannot be worked out, so no quiet hours
        // apply.
        var clinic = await _clinic.GetClinicAsync(cancellationToken);
        if (clinic is null)
        {
            return null;
        }

        var local = TimeZoneInfo.ConvertTimeFromUtc(utcNow, clinic.TimeZone);
        var time = TimeOnly.FromDateTime(local);
        // Example: with start 22:00 and end 07:00, the window wraps midnight. A local time of
        // 23:30 is inside because it is at or after the start, and 05:00 is inside because it is
        // before the end.
        var inside = start < end
            ? time >= start && time < end
            : time >= start || time < end; // spans midnight
        if (!inside)
        {
            return null;
        }

        // At 23:30 the window ends at 07:00 the next day, while at 05:00 it ends at 07:00 today.
        // The local end time is then converted back to UTC.
        var date = time < end ? local.Date : local.Date.AddDays(1);
        return clinic.ToUtc(date + end.ToTimeSpan());
    }

    /// <summary>
    /// Holds a message that cannot go out now and re-checks it in an hour. Manual sends and
    /// messages queued longer than the hold limit fail instead.
    /// </summary>
    private async Task<bool> HoldOrFailAsync(CommunicationLog log, string reason, DateTime now, CancellationToken cancellationToken)
    {
        // Manual sends, where SentByUserId is set, are failed immediately. So is a message queued
        // eight days ago.
        if (log.SentAt < now - HoldLimit || log.SentByUserId is not null)
        {
            return await FailAsync(log, null, reason, cancellationToken);
        }

        // Status stays Queued, so SendDueAsync selects the message again once NextAttemptAt has
        // passed. The method returns false because nothing was delivered.
        log.ErrorMessage = reason;
        log.NextAttemptAt = now.AddHours(1);
        await _context.SaveChangesAsync(cancellationToken);
        return false;
    }

    private async Task<bool> FailAsync(CommunicationLog log, string? errorCode, string message, CancellationToken cancellationToken)
    {
        // Clearing NextAttemptAt and setting Failed takes the row out of the due query. The error
        // text is cut to 1000 characters. The method always returns false, so callers can return
        // its result directly.
        log.Status = DeliveryStatus.Failed;
        log.ErrorCode = errorCode;
        log.ErrorMessage = message.Length > 1000 ? message[..1000] : message;
        log.NextAttemptAt = null;
        await _context.SaveChangesAsync(cancellationToken);
        return false;
    }

    /// <summary>A single-line preview of the body, at most 200 characters long.</summary>
    public static string Preview(string? body)
    {
        var text = (body ?? string.Empty).ReplaceLineEndings(" ").Trim();
        // Example: a 250-character text keeps its first 197 characters plus "...", giving exactly
        // 200.
        return text.Length <= 200 ? text : text[..197] + "...";
    }
}
