/*
 * Decides which booking messages are due for the current clinic, then queues confirmations,
 * reminders and cancellation notices on the WhatsApp outbox and saves once. QueueDueMessagesAsync
 * first checks the clinic context. It then loads upcoming bookings with their patients, and the
 * automatic WhatsApp logs already written for them, and calls QueueAsync for each due message.
 * QueueCancellationsAsync works from recent logs alone, because the booking it reports on no
 * longer exists. Both paths end in BuildAsync, which always returns a message and records why it
 * cannot be sent instead of dropping it.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.WhatsApp;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Queues booking lifecycle messages - confirmation, reminder and cancellation notice - on the WhatsApp outbox.
/// </summary>
public sealed class WhatsAppBookingNotifier
{
    private readonly ClinicDbContext _context;
    private readonly WhatsAppClinicContext _clinic;
    private readonly WhatsAppMessageComposer _composer;
    private readonly WhatsAppContactDirectory _contacts;
    private readonly WhatsAppOutbox _outbox;

    public WhatsAppBookingNotifier(
        ClinicDbContext context,
        WhatsAppClinicContext clinic,
        WhatsAppMessageComposer composer,
        WhatsAppContactDirectory contacts,
        WhatsAppOutbox outbox)
    {
        _context = context;
        _clinic = clinic;
        _composer = composer;
        _contacts = contacts;
        _outbox = outbox;
    }

    /// <summary>
    /// Bookings whose appointment is more than 48 hours ahead are not considered. For example, at
    /// Monday 10:00 local time the horizon is Wednesday 10:00.
    /// </summary>
    private static readonly TimeSpan ConfirmationWindow = TimeSpan.FromHours(48);

    /// <summary>
    /// Limits the log lookup in QueueDueMessagesAsync to the three booking message kinds, so other
    /// automatic messages never count as booking history.
    /// </summary>
    private static readonly TemplateCategory[] BookingCategories =
    {
        TemplateCategory.BookingConfirmation,
        TemplateCategory.Reminder,
        TemplateCategory.BookingCancellation,
    };

    /// <summary>
    /// Queues the current clinic's due booking messages and saves them: a confirmation for each
    /// upcoming booking that starts within the confirmation window, a reminder ReminderHoursBefore
    /// the appointment and a second one SecondReminderHoursBefore it (when set and shorter), and
    /// the cancellation notices. Each booking gets each message once; the clinic's settings switch
    /// each kind off. Returns how many messages were queued.
    /// </summary>
    public async Task<int> QueueDueMessagesAsync(CancellationToken cancellationToken = default)
    {
        // When the clinic context reports any blocking reason (with an account required), nothing
        // is queued, cancellations included.
        if (await _clinic.GetBlockingReasonAsync(requireAccount: true, cancellationToken) is not null)
        {
            return 0;
        }

        var clinic = await _clinic.GetClinicAsync(cancellationToken);
        if (clinic is null)
        {
            return 0;
        }

        var settings = await _clinic.GetSettingsAsync(cancellationToken);
        // Booking dates and start times are compared with the clinic's local time, not UTC.
        var nowLocal = clinic.LocalNow;
        var horizon = nowLocal + ConfirmationWindow;
        var queued = 0;

        // Bookings and their logs are loaded only if confirmations or reminders are switched on.
        if (settings.SendConfirmations || settings.SendReminders)
        {
            // Date >= nowLocal.Date keeps today's bookings whose start time is still ahead. Date <
            // horizon is only a coarse cut; the loop checks the exact start time.
            var bookings = await _context.Bookings
                .Include(b => b.Patient)
                .Where(b => !b.IsDeleted && !b.IsAbsent && !b.IsExamined && b.PatientId != null
                            && b.Date >= nowLocal.Date && b.Date < horizon)
                .ToListAsync(cancellationToken);
            var ids = bookings.Select(b => b.Id).ToList();
            // Status is not filtered here, so any existing log of a category counts as that
            // message already queued for the booking.
            var sent = await _context.CommunicationLogs
                .AsNoTracking()
                .Where(l => !l.IsDeleted
                            && l.Type == CommunicationType.WhatsAppAutomatic
                            && l.BookingId != null
                            && ids.Contains(l.BookingId.Value)
                            && BookingCategories.Contains((TemplateCategory)l.Category))
                .Select(l => new { BookingId = l.BookingId!.Value, l.Category })
                .ToListAsync(cancellationToken);

            foreach (var booking in bookings)
            {
                // The local appointment time; a booking without a start time counts from the
                // start of its day.
                var appointment = booking.StartDate ?? booking.Date;
                // A booking dated on the horizon day can still start after the horizon, for
                // example Wednesday 15:00 against a Wednesday 10:00 horizon. Such a booking is
                // skipped here and picked up by a later scan.
                if (appointment <= nowLocal || booking.Patient is null || appointment > horizon)
                {
                    continue;
                }

                var history = sent.Where(l => l.BookingId == booking.Id).Select(l => l.Category).ToList();
                // For example, an appointment at 14:00 with nowLocal 10:00 gives a lead of 4
                // hours.
                var lead = appointment - nowLocal;

                // The confirmation comes first. Because of the continue, a confirmation and a
                // reminder are never queued for the same booking in one scan.
                if (settings.SendConfirmations && !history.Contains(TemplateCategory.BookingConfirmation))
                {
                    await QueueAsync(booking, booking.Patient, TemplateCategory.BookingConfirmation, clinic, settings.ConsentMode, cancellationToken);
                    queued++;
                    // The reminders are looked at again on the next scan.
                    continue;
                }

                if (!settings.SendReminders)
                {
                    continue;
                }

                // Reminders are counted rather than just detected, because the second reminder is
                // only due once exactly one reminder has been logged.
                var reminders = history.Count(c => c == TemplateCategory.Reminder);
                var firstDue = settings.ReminderHoursBefore > 0 && lead <= TimeSpan.FromHours(settings.ReminderHoursBefore);
                // With ReminderHoursBefore 24 and SecondReminderHoursBefore 2, a lead of 20h
                // queues the first reminder and a later lead of 1.5h queues the second. If the
                // second value is not below the first, at most one reminder goes out. If
                // ReminderHoursBefore is 0, no reminder is ever sent.
                var secondDue = settings.SecondReminderHoursBefore > 0
                                && settings.SecondReminderHoursBefore < settings.ReminderHoursBefore
                                && lead <= TimeSpan.FromHours(settings.SecondReminderHoursBefore);
                // When a booking is first seen with a 1.5h lead, this scan queues only the first
                // reminder. The next scan finds one reminder logged and queues the second.
                if ((reminders == 0 && firstDue) || (reminders == 1 && secondDue))
                {
                    await QueueAsync(booking, booking.Patient, TemplateCategory.Reminder, clinic, settings.ConsentMode, cancellationToken);
                    queued++;
                }
            }
        }

        // Cancellation notices depend only on their own setting, not on the confirmation or
        // reminder switches.
        if (settings.SendCancellations)
        {
            queued += await QueueCancellationsAsync(clinic, settings.ConsentMode, nowLocal, cancellationToken);
        }

        // SaveChangesAsync is skipped when nothing was queued.
        if (queued > 0)
        {
            await _context.SaveChangesAsync(cancellationToken);
        }

        return queued;
    }

    /// <summary>
    /// Bookings that had a message in the last ten days and no longer exist (or are soft-deleted) get a
    /// cancellation notice, once, while their appointment is still ahead.
    /// </summary>
    private async Task<int> QueueCancellationsAsync(
        WhatsAppClinicInfo clinic,
        WhatsAppConsentMode consentMode,
        DateTime nowLocal,
        CancellationToken cancellationToken)
    {
        // The look-back is ten days from UTC now, compared against SentAt.
        var since = DateTime.UtcNow.AddDays(-10);

        // Recent booking messages: confirmations and reminders that went out, and every cancellation notice.
        var logged = await _context.CommunicationLogs
            .AsNoTracking()
            .Where(l => !l.IsDeleted
                        && l.Type == CommunicationType.WhatsAppAutomatic
                        && l.BookingId != null
                        && l.SentAt >= since
                        && (l.Category == TemplateCategory.BookingConfirmation
                            || l.Category == TemplateCategory.Reminder
                            || l.Category == TemplateCategory.BookingCancellation)
                        && (l.Status == DeliveryStatus.Queued
                            || l.Status == DeliveryStatus.Sent
                            || l.Status == DeliveryStatus.Delivered
                            || l.Category == TemplateCategory.BookingCancellation))
            .ToListAsync(cancellationToken);

        // Confirmations and reminders are kept only in Queued, Sent or Delivered status.
        // Cancellation logs are kept in any status, so the group check below can see notices
        // already queued.
        if (logged.Count == 0)
        {
            return 0;
        }

        var bookingIds = logged.Select(l => l.BookingId!.Value).Distinct().ToList();
        // cancelled holds the ids of bookings that still exist in this clinic's tenant and are not
        // soft-deleted. IgnoreQueryFilters turns off the context's global filters, so the TenantId
        // and IsDeleted conditions here decide the result.
        var cancelled = await _context.Bookings
            .IgnoreQueryFilters()
            .Where(b => b.TenantId == clinic.TenantId && !b.IsDeleted && bookingIds.Contains(b.Id))
            .Select(b => b.Id)
            .ToListAsync(cancellationToken);

        var queued = 0;

        // Each group holds all recent logs of one booking id.
        foreach (var group in logged.GroupBy(l => l.BookingId!.Value))
        {
            // The booking still exists, or its cancellation notice has already been queued.
            if (cancelled.Contains(group.Key) || group.Any(l => l.Category == TemplateCategory.BookingCancellation))
            {
                continue;
            }

            // The most recent log supplies the placeholder values and the recipient, because the
            // booking row is no longer available.
            var remembered = group
                .OrderByDescending(l => l.SentAt)
                .First();
            // The notice is skipped if AppointmentAt is missing or fails to parse with the
            // invariant culture, if the appointment is not after local now, or if the log has no
            // patient.
            var values = WhatsAppMessageComposer.Deserialize(remembered.PlaceholderValuesJson);
            if (!values.TryGetValue("AppointmentAt", out var appointmentText)
                || !DateTime.TryParse(
                    appointmentText,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var appointment)
                || appointment <= nowLocal || remembered.PatientId == null)
            {
                continue;
            }

            // This lookup goes through the context's normal query filters, so a patient hidden by
            // them is skipped.
            var patient = await _context.Patients.FirstOrDefaultAsync(
                                  p => p.Id == remembered.PatientId.Value, cancellationToken)
                              ;
            if (patient == null)
            {
                continue;
            }

            // Only an approved template in the patient's preferred language is used. A missing
            // template still yields a message that carries a failure reason.
            var language = await _composer.GetPreferredLanguageAsync(remembered.PatientId.Value, cancellationToken);
            var template = await _composer.FindTemplateAsync(
                TemplateCategory.BookingCancellation,
                CommunicationType.WhatsApp,
                language,
                requireApproved: true,
                cancellationToken);

            // The notice reuses the old message's recipient and placeholder values rather than the
            // patient's current phone numbers.
            var message = await BuildAsync(
                patient,
                remembered.RecipientContact,
                template,
                values,
                TemplateCategory.BookingCancellation,
                group.Key,
                consentMode,
                cancellationToken);

            // Enqueued messages are saved by the single SaveChangesAsync in QueueDueMessagesAsync.
            _outbox.Enqueue(message);
            queued++;
        }

        return queued;
    }

    /// <summary>
    /// Builds and enqueues one confirmation or reminder for a booking. The caller counts it and
    /// saves.
    /// </summary>
    private async Task QueueAsync(
        Booking booking,
        Patient patient,
        TemplateCategory category,
        WhatsAppClinicInfo clinic,
        WhatsAppConsentMode consentMode,
        CancellationToken cancellationToken)
    {
        var language = await _composer.GetPreferredLanguageAsync(patient.Id, cancellationToken);
        var template = await _composer.FindTemplateAsync(category, CommunicationType.WhatsApp, language, requireApproved: true, cancellationToken);
        // Placeholder values use the template's language when a template was found, otherwise the
        // preferred language, so the filled values match the text they go into.
        var values = WhatsAppMessageComposer.BookingValues(booking, patient, clinic, template?.Language ?? language);

        // The first of the three phone fields that converts to international form is used. If none
        // converts, recipient is null.
        var recipient = WhatsAppPhoneNumbers.ToInternational(patient.Phone01, clinic.CountryCode)
                        ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone02, clinic.CountryCode)
                        ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone03, clinic.CountryCode);

        var message = await BuildAsync(patient, recipient, template, values, category, booking.Id, consentMode, cancellationToken);
        _outbox.Enqueue(message);
    }

    /// <summary>
    /// The checks run in order: recipient, then template, then consent. The first one that fails
    /// sets the single failure reason.
    /// </summary>
    private async Task<WhatsAppOutboundMessage> BuildAsync(
        Patient patient,
        string? recipient,
        CommunicationTemplate? template,
        IReadOnlyDictionary<string, string> values,
        TemplateCategory category,
        Guid bookingId,
        WhatsAppConsentMode consentMode,
        CancellationToken cancellationToken)
    {
        string? failure = null;

        if (string.IsNullOrWhiteSpace(recipient))
        {
            failure = "The patient has no phone number that WhatsApp can use.";
        }
        else if (template == null)
        {
            // Still queued, carrying the reason it cannot be sent.
            failure = "No approved WhatsApp template for this message. Submit one on the WhatsApp settings page.";
        }
        else
        {
            // Consent is only looked up when there is both a usable recipient and a template.
            var contact = await _contacts.FindAsync(recipient, null, cancellationToken);
            if (!await _contacts.HasConsentAsync(patient.Id, contact, consentMode, cancellationToken))
            {
                failure = "The patient has not agreed to WhatsApp messages.";
            }
        }

        // A null recipient is stored as an empty string, and the body is rendered even when there
        // is no template.
        return new WhatsAppOutboundMessage
        {
            PatientId = patient.Id,
            RecipientName = patient.Name,
            Recipient = recipient ?? string.Empty,
            Template = template,
            Body = WhatsAppTemplateText.Render(template?.Body, values),
            Values = values,
            Category = category,
            BookingId = bookingId,
            FailureReason = failure,
        };
    }
}
