using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Messaging;

/// <summary>
/// Fallback channel writer: queues a <see cref="CommunicationType.SMS"/> log row
/// for the background worker, which delivers it through <see cref="ISmsSender"/>.
/// The callers are the same scheduled jobs as the WhatsApp path (due appointment
/// reminders, post-visit follow-ups, birthday wishes) — when a patient did not
/// want, or could not have, the WhatsApp version, the very same message goes out
/// as SMS.
/// </summary>
public sealed class SmsOutbox(ClinicDbContext context, ISmsSender sender, ILogger<SmsOutbox> logger, IOptions<SmsOptions>? options = null)
{
    /// <summary>MaxAttempts before a row is switched to Failed and left alone.</summary>
    public const int MaxAttempts = 4;

    /// <summary>Failure reason shown on rows that the monthly cap leaves undelivered.</summary>
    public const string MonthlyLimitError = "The clinic's monthly SMS limit is reached.";

    /// <summary>
    /// Delays after failed attempts 1, 2 and 3. The fourth failure marks the row Failed instead.
    /// </summary>
    private static readonly TimeSpan[] RetryDelays =
    [
        TimeSpan.FromMinutes(5),
        TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(2)
    ];

    /// <summary>
    /// Missing options or a negative limit turns the cap off.
    /// </summary>
    private readonly int _monthlyLimit = Math.Max(0, options?.Value.MonthlyLimitPerClinic ?? 0);

    /// <summary>Queues one SMS; the caller saves (one save per batch of queued messages).</summary>
    public CommunicationLog Enqueue(
        Guid? patientId,
        string recipientName,
        string phone,
        string body,
        TemplateCategory? category,
        Guid? bookingId = null)
    {
        // SentAt is local time to match the month start in PartsSentThisMonthAsync. NextAttemptAt
        // is UTC and makes the row due at once.
        var log = new CommunicationLog
        {
            PatientId = patientId,
            RecipientName = recipientName,
            RecipientContact = phone,
            Type = CommunicationType.SMS,
            Body = body,
            Category = category,
            BookingId = bookingId,
            Status = DeliveryStatus.Queued,
            SentAt = DateTime.Now,
            NextAttemptAt = DateTime.UtcNow
        };
        // Only tracked. Nothing is written until SaveAsync.
        context.CommunicationLogs.Add(log);
        return log;
    }

    public Task SaveAsync(CancellationToken cancellationToken = default) => context.SaveChangesAsync(cancellationToken);

    /// <summary>
    /// Delivers due SMS rows and returns how many were sent. Failed sends are
    /// retried with growing delays until <see cref="MaxAttempts"/> is reached.
    /// </summary>
    public async Task<int> SendDueAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTime.UtcNow;
        // At most 50 rows per run, earliest due first. The rest wait for a later run.
        var due = await context.CommunicationLogs
            .Where(l => !l.IsDeleted
                        && l.Type == CommunicationType.SMS
                        && l.Status == DeliveryStatus.Queued
                        && (l.NextAttemptAt == null || l.NextAttemptAt <= now))
            .OrderBy(l => l.NextAttemptAt)
            .Take(50)
            .ToListAsync(cancellationToken);

        // The monthly SMS limit (fallback layer, expensive): parts beyond the
        // clinic's monthly cap are not delivered. Rows over the cap are marked
        // Failed with the reason.
        var remaining = due.Count == 0 || _monthlyLimit <= 0
            ? int.MaxValue
            : _monthlyLimit - await PartsSentThisMonthAsync(cancellationToken);

        var sent = 0;
        foreach (var log in due)
        {
            // Each row's parts are checked against what is left for this batch. With limit 500 and
            // 498 already sent, a 3-part message fails while a later 1-part one still goes.
            var parts = SmsText.Segments(log.Body);
            if (parts > remaining)
            {
                // A cap failure is not counted as an attempt and is never retried.
                log.Status = DeliveryStatus.Failed;
                log.ErrorMessage = MonthlyLimitError;
                log.NextAttemptAt = null;
                log.ModifiedAt = DateTime.UtcNow;
                continue;
            }

            SmsSendResult result;
            try
            {
                result = await sender.SendAsync(log.RecipientContact, log.Body, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any other exception becomes a failed attempt. Cancellation propagates after the
                // rows handled so far in this batch are saved.
                logger.LogWarning(ex, "SMS {LogId} could not be sent.", log.Id);
                result = new SmsSendResult(false, Error: ex.Message);
            }
            catch (OperationCanceledException)
            {
                await context.SaveChangesAsync(CancellationToken.None);
                throw;
            }

            log.AttemptCount++;
            log.ModifiedAt = DateTime.UtcNow;
            if (result.Success)
            {
                log.Status = DeliveryStatus.Sent;
                log.SentAt = DateTime.Now;
                log.ExternalReference = result.ExternalId;
                log.ErrorMessage = null;
                log.NextAttemptAt = null;
                // Only accepted sends use up the cap.
                remaining -= parts;
                sent++;
            }
            else if (log.AttemptCount >= MaxAttempts)
            {
                log.Status = DeliveryStatus.Failed;
                log.ErrorMessage = result.Error;
                log.NextAttemptAt = null;
            }
            else
            {
                log.ErrorMessage = result.Error;
                // Timed from batch start: attempt 1 waits 5 min, 2 waits 30 min, 3 waits 2 h.
                log.NextAttemptAt = now + RetryDelays[Math.Min(log.AttemptCount - 1, RetryDelays.Length - 1)];
            }
        }

        // One save covers the whole batch, cap failures included.
        if (due.Count > 0) await context.SaveChangesAsync(CancellationToken.None);
        return sent;
    }

    /// <summary>Parts (160/153 rule via <see cref="SmsText.Segments"/>) of this month's accepted SMS since the 1st, local time.</summary>
    private async Task<int> PartsSentThisMonthAsync(CancellationToken cancellationToken)
    {
        // Local month start because SentAt is stored in local time.
        var monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1); // local, like SentAt
        var bodies = await context.CommunicationLogs.AsNoTracking()
            .Where(l => !l.IsDeleted
                        && l.Type == CommunicationType.SMS
                        && (l.Status == DeliveryStatus.Sent || l.Status == DeliveryStatus.Delivered || l.Status == DeliveryStatus.Read)
                        && l.SentAt >= monthStart)
            .Select(l => l.Body)
            .ToListAsync(cancellationToken);
        // Counts parts, not messages, of all accepted SMS rows this context sees.
        return bodies.Sum(SmsText.Segments);
    }
}
