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

    private static readonly TimeSpan ConfirmationWindow = TimeSpan.FromHours(48);

    private static readonly TemplateCategory[] BookingCategories =
    {
        TemplateCategory.BookingConfirmation,
        TemplateCategory.Reminder,
        TemplateCategory.BookingCancellation,
    };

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
        // Bookings whose last message is older than ten days are never looked at, so they get no
        // cancellation notice.
        var since = DateTime.UtcNow.AddDays(-10);

        // Recent booking messages: confirmations and reminders that went out, and every cancellation notice.
        var logged = await _context.CommunicationLogs
            .AsNoTracking()
            .Where(l => !l.IsDeleted
                        && l.Type == CommunicationType.WhatsApp
                        && l.BookingId != null
                        && l.SentAt >= since
                        && (l.Category == TemplateCategory.BookingConfirmation
                            || l.Category == TemplateCategory.Reminder
                            || l.Category == TemplateCategory.BookingCancellation)
                        && (l.Status == CommunicationStatus.Queued
                            || l.Status == CommunicationStatus.Sent
                            || l.Status == CommunicationStatus.Delivered
                            || l.Category == TemplateCategory.BookingCancellation))
            .ToListAsync(cancellationToken);

        // With no recent messages, the booking lookup is skipped.
        if (logged.Count == 0)
        {
            return 0;
        }

        // Safe to dereference, because the query keeps only rows with a BookingId.
        var bookingIds = logged.Select(l => l.BookingId!.Value).Distinct().ToList();
        // Holds the IDs of bookings that still exist and are not soft-deleted. Query filters are
        // ignored so that soft-deleted rows are judged by the explicit IsDeleted test, which is
        // why the tenant condition is repeated here.
        var cancelled = await _context.Bookings
            .IgnoreQueryFilters()
            .Where(b => b.TenantId == clinic.TenantId && !b.IsDeleted && bookingIds.Contains(b.Id))
            .Select(b => b.Id)
            .ToListAsync(cancellationToken);

        var queued = 0;

        foreach (var group in logged.GroupBy(l => l.BookingId!.Value))
        {
            // The booking still exists, or its cancellation notice has already been queued.
            if (cancelled.Contains(group.Key) || group.Any(l => l.Category == TemplateCategory.BookingCancellation))
            {
                continue;
            }

            // The newest message supplies the placeholder values and recipient, so the notice
            // repeats the appointment details and number that the patient last saw.
            var remembered = group
                .OrderByDescending(l => l.SentAt)
                .First();
            var values = WhatsAppMessageComposer.Deserialize(remembered.PlaceholderValuesJson);
            // The appointment text is parsed with the invariant culture and compared with local
            // time. A missing or unparsable value, a time not later than nowLocal, or no patient
            // ID skips the booking.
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

            var patient = await _context.Patients.FirstOrDefaultAsync(
                                  p => p.Id == remembered.PatientId.Value, cancellationToken)
                              ;
            if (patient == null)
            {
                continue;
            }

            var language = await _composer.GetPreferredLanguageAsync(remembered.PatientId.Value, cancellationToken);
            var template = await _composer.FindTemplateAsync(
                TemplateCategory.BookingCancellation,
                CommunicationType.WhatsApp,
                language,
                requireApproved: true,
                cancellationToken);

            var message = await BuildAsync(
                patient,
                remembered.RecipientContact,
                template,
                values,
                TemplateCategory.BookingCancellation,
                group.Key,
                consentMode,
                cancellationToken);

            // Messages carrying a FailureReason are still enqueued and counted.
            _outbox.Enqueue(message);
            queued++;
        }

        return queued;
    }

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
        // Values follow the language of the template actually found, and fall back to the
        // preferred language when none is approved.
        var values = WhatsAppMessageComposer.BookingValues(booking, patient, clinic, template?.Language ?? language);

        // The first of the three phones that converts to international form is used. If none
        // converts, the recipient is null and BuildAsync records the failure.
        var recipient = WhatsAppPhoneNumbers.ToInternational(patient.Phone01, clinic.CountryCode)
                        ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone02, clinic.CountryCode)
                        ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone03, clinic.CountryCode);

        var message = await BuildAsync(patient, recipient, template, values, category, booking.Id, consentMode, cancellationToken);
        _outbox.Enqueue(message);
    }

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
        // Only the first failing check is recorded. Consent is checked only once a phone number
        // and a template are both present.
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
            var contact = await _contacts.FindAsync(recipient, null, cancellationToken);
            if (!await _contacts.HasConsentAsync(patient.Id, contact, consentMode, cancellationToken))
            {
                failure = "The patient has not agreed to WhatsApp messages.";
            }
        }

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
