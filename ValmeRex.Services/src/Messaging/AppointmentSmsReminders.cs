/*
 * Finds upcoming bookings that are owed a session reminder and queues one message per such booking
 * through PatientMessenger. QueueDueAsync loads open bookings from today through eight days ahead
 * and their session communication logs in one query. For each booking it compares reminder slots
 * that have come due with logs already recorded, and it saves the context once at the end.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Messaging;

public sealed class AppointmentSmsReminders
{
    private readonly ClinicDbContext _db;
    private readonly IAppointmentReminderService _reminderSettings;
    private readonly WhatsAppClinicContext _clinicContext;
    private readonly PatientMessenger _messenger;

    public AppointmentSmsReminders(
        ClinicDbContext context,
        IAppointmentReminderService reminderSettings,
        WhatsAppClinicContext clinicContext,
        PatientMessenger messenger)
    {
        _db = context;
        _reminderSettings = reminderSettings;
        _clinicContext = clinicContext;
        _messenger = messenger;
    }

    /// <summary>
    /// Message templates keyed by language code; the values for their braced placeholders come from
    /// WhatsAppMessageComposer.BookingValues.
    /// </summary>
    private static readonly Dictionary<string, string> Bodies = new()
    {
        ["en"] = "Hello {PatientFirstName}, a reminder of your appointment at {ClinicName} on {AppointmentDate}, {AppointmentTime}.",
        ["ar"] = "مرحباً {PatientFirstName}، نذكّرك بموعدك في {ClinicName} يوم {AppointmentDate}، {AppointmentTime}."
    };

    /// <summary>
    /// Returns the number of non-null results from QueueAsync; returns 0 early when settings or
    /// clinic are missing, SMS is disabled, or no positive reminder hours are set.
    /// </summary>
    public async Task<int> QueueDueAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _reminderSettings.GetSettingsAsync(cancellationToken);
        if (settings.Response is null || !settings.Response.EnableSms) return 0;

        var clinic = await _clinicContext.GetClinicAsync(cancellationToken);
        if (clinic is null) return 0;
        var policyAllowsSms =
            await _clinicContext.GetBlockingReasonAsync(requireAccount: true, cancellationToken) is not null;

        var nowLocal = clinic.LocalNow;
        // Zero or negative hours drop a slot and equal values merge: 24 and 24 give [24], 24 and 0
        // give [24], 0 and 0 give nothing.
        var reminderHours = new[]
            {
                settings.Response.ReminderHoursBefore,
                settings.Response.SecondReminderHoursBefore
            }
            .Where(h => h > 0)
            .Distinct()
            .ToArray();
        if (reminderHours.Length == 0) return 0;

        // Bookings dated more than eight days ahead are not loaded, so they get no reminder on
        // this pass, even when a reminder hour reaches further out.
        var bookings = await _db.Bookings
            .Include(b => b.Patient)
            .Where(b => b.PatientId != null && !b.IsExamined && !b.IsAbsent && !b.IsDeleted &&
                        b.Date >= nowLocal.Date && b.Date <= nowLocal.Date.AddDays(8))
            .ToListAsync(cancellationToken);
        var bookingIds = bookings.Select(b => b.Id).ToList();

        var existing = await _db.CommunicationLogs.AsNoTracking()
            .Where(l => !l.IsDeleted && l.BookingId != null &&
                        l.Category == TemplateCategory.Session &&
                        bookingIds.Contains(l.BookingId!.Value))
            .Select(l => new { BookingId = l.BookingId!.Value, l.Type, l.Status })
            .ToListAsync(cancellationToken);
        var existingByBooking = existing.ToLookup(l => l.BookingId);

        var queued = 0;
        foreach (var booking in bookings)
        {
            // The appointment datetime lives in StartDate, falling back to Date.
            var appointment = booking.StartDate ?? booking.Date;
            if (appointment <= nowLocal || booking.Patient is null) continue;

            // Count, for each configured reminder time, whether that slot's
            // scheduled moment has already passed (and fell after the booking
            // was created) -- then compare with how many slots are already
            // filled. More due than filled means a reminder is owed.
            var dueSlots = reminderHours.Count(h =>
                appointment.AddHours(-h) <= nowLocal &&
                clinic.ToUtc(appointment.AddHours(-h)) >= booking.CreatedAt);
            // A failed SMS still fills a slot, but a failed WhatsApp log does not. Example: hours
            // [24, 2], appointment tomorrow at 10:00, now today at 11:00, booking created before
            // the 24-hour mark. Only that slot is due, so one delivered log gives 1 <= 1 and
            // nothing is queued.
            var filledSlots = existingByBooking[booking.Id]
                .Count(l => l.Status != DeliveryStatus.Failed || l.Type == CommunicationType.SMS);
            var hasFailedWhatsApp = existingByBooking[booking.Id]
                .Any(l => l.Type == CommunicationType.WhatsApp && l.Status == DeliveryStatus.Failed);
            // A message is also queued only when GetBlockingReasonAsync returned a non-null value
            // or this booking has a failed WhatsApp log.
            if (dueSlots <= filledSlots || !(policyAllowsSms || hasFailedWhatsApp)) continue;

            // At most one message per booking per call, even when two slots are owed.
            var result = await _messenger.QueueAsync(
                booking.Patient!,
                TemplateCategory.Session,
                Bodies,
                (info, language) => WhatsAppMessageComposer.BookingValues(booking, booking.Patient!, info, language),
                bookingId: booking.Id,
                allowWhatsApp: true,
                cancellationToken: cancellationToken);
            if (result is not null) queued++;
        }

        // Saves only when at least one message was queued.
        if (queued > 0) await _db.SaveChangesAsync(cancellationToken);
        return queued;
    }
}
