/*
 * Keeps reminder settings as string key/value pairs in the user settings store, manages reminder
 * templates, and turns bookings into queued reminder rows. ScheduleRemindersForBookingAsync
 * creates one Pending reminder per active template, with its send time set by that template's
 * hours-before offset. SendRemindersAsync later picks up the due Pending rows, raises a portal
 * notification for each, and records the outcome on the row. Cancelling a reminder or deactivating
 * a template takes it out of those later queries. Every public method catches exceptions and
 * returns them as a failed OperationResult rather than throwing.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Messaging;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Manages appointment reminder settings (key prefix
/// <c>appointmentReminders.*</c>) and reminder templates. It also runs the
/// "send reminders" job: fetch Pending reminders whose scheduled time has
/// passed, create an in-portal notification for each, mark them Sent, and
/// summarise the run.
///
/// SMS/e-mail transport itself is left to the deployment's messaging
/// integration. This service produces the queue and the in-portal notifications.
/// </summary>
public class AppointmentReminderService : IAppointmentReminderService
{
    /// <summary>
    /// Only the prefix fetch in GetSettingsAsync uses this; each individual key below is spelled
    /// out in full and must keep starting with this text to be read back.
    /// </summary>
    private const string SettingsPrefix = "appointmentReminders.";

    private readonly IRepository<AppointmentReminder> _reminderRepository;
    private readonly IRepository<ReminderTemplate> _templateRepository;
    private readonly IRepository<Booking> _bookingRepository;
    private readonly IUserSettingsService _userSettingsService;
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Optional dependency that stays null when no sender is supplied; the shown code reads only
    /// its ProviderName, for the settings view.
    /// </summary>
    private readonly ISmsSender? _smsSender;

    public AppointmentReminderService(
        IRepository<AppointmentReminder> reminderRepository,
        IRepository<ReminderTemplate> templateRepository,
        IRepository<Booking> bookingRepository,
        IUserSettingsService userSettingsService,
        INotificationService notificationService,
        ISmsSender? smsSender = null)
    {
        _reminderRepository = reminderRepository;
        _templateRepository = templateRepository;
        _bookingRepository = bookingRepository;
        _userSettingsService = userSettingsService;
        _notificationService = notificationService;
        _smsSender = smsSender;
    }

    public async Task<OperationResult<AppointmentReminderSettingsDto>> GetSettingsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var values = await _userSettingsService.GetSettingsByPrefixAsync(SettingsPrefix, null, cancellationToken);
            // A missing or unparsable flag counts as enabled because of the negated TryParse:
            // "false" parses to false and gives false, while an absent key fails to parse and
            // gives true. The first offset defaults to 24 hours and the second to 0, and
            // SmsProvider is null when no sender exists.
            var dto = new AppointmentReminderSettingsDto
            {
                EnableSms = !bool.TryParse(values.GetValueOrDefault("appointmentReminders.enableSms"), out var sms) || sms,
                EnableEmail = !bool.TryParse(values.GetValueOrDefault("appointmentReminders.enableEmail"), out var em) || em,
                ReminderHoursBefore = int.TryParse(values.GetValueOrDefault("appointmentReminders.reminderHoursBefore"), out var rh) ? rh : 24,
                SecondReminderHoursBefore = int.TryParse(values.GetValueOrDefault("appointmentReminders.secondReminderHoursBefore"), out var s) ? s : 0,
                SmsTemplate = values.GetValueOrDefault("appointmentReminders.smsTemplate"),
                EmailTemplate = values.GetValueOrDefault("appointmentReminders.emailTemplate"),
                SmsProvider = _smsSender?.ProviderName
            };
            return OperationResult<AppointmentReminderSettingsDto>.Success(dto);
        }
        catch (Exception ex)
        {
            return OperationResult<AppointmentReminderSettingsDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<AppointmentReminderSettingsDto>> UpdateSettingsAsync(AppointmentReminderSettingsDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Bools are stored via ToString as "True"/"False", which bool.TryParse in
            // GetSettingsAsync reads back case-insensitively.
            await _userSettingsService.SetSettingsAsync(
                new Dictionary<string, string>
                {
                    ["appointmentReminders.enableSms"] = dto.EnableSms.ToString(),
                    ["appointmentReminders.enableEmail"] = dto.EnableEmail.ToString(),
                    ["appointmentReminders.reminderHoursBefore"] = dto.ReminderHoursBefore.ToString(),
                    ["appointmentReminders.secondReminderHoursBefore"] = dto.SecondReminderHoursBefore.ToString(),
                    ["appointmentReminders.smsTemplate"] = dto.SmsTemplate,
                    ["appointmentReminders.emailTemplate"] = dto.EmailTemplate,
                },
                null, cancellationToken);

            // Returns the caller's DTO unchanged instead of re-reading the store, so SmsProvider
            // reflects whatever the caller sent.
            return OperationResult<AppointmentReminderSettingsDto>.Success(dto);
        }
        catch (Exception ex)
        {
            return OperationResult<AppointmentReminderSettingsDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Collects pending reminders that are due (scheduled time has passed),
    /// creates an in-portal notification for each and marks them
    /// <c>Sent</c>. Returns a summary of the run.
    /// </summary>
    public async Task<OperationResult<ReminderResultDto>> SendRemindersAsync(CancellationToken cancellationToken = default)
    {
        var result = new ReminderResultDto();
        try
        {
            // Captured once so the due-time cutoff and the SentAt/ModifiedAt stamps all use the
            // same instant.
            var now = DateTime.UtcNow;
            // Booking and Patient are loaded eagerly because the notification text and link need
            // the appointment time and the patient name.
            var pending = await _reminderRepository.Query()
                .Include(r => r.Booking)
                .ThenInclude(b => b.Patient)
                .Where(r => r.Status == ReminderStatus.Pending
                         && r.ScheduledSendTime <= now)
                .ToListAsync(cancellationToken);

            // Every fetched row ends up either sent or failed, so TotalReminders always equals
            // SentSuccessfully plus Failed.
            result.TotalReminders = pending.Count;

            foreach (var reminder in pending)
            {
                // The per-reminder try lets one bad reminder be recorded as Failed without
                // stopping the rest of the batch.
                try
                {
                    // Falls back from the booking's StartDate to its Date and then to the
                    // reminder's own ScheduledTime, so a reminder without a loaded booking still
                    // gets a time.
                    var appointmentTime = reminder.Booking?.StartDate ?? reminder.Booking?.Date ?? reminder.ScheduledTime;
                    var patientName = reminder.Booking?.Patient?.Name ?? "the patient";

                    // The notification has no UserId and links to the booking's edit page. It
                    // expires one hour after the appointment; an appointment at 14:00 gives an
                    // expiry of 15:00. The "g" format renders the time in the current culture's
                    // short date and time pattern.
                    await _notificationService.CreateAsync(new CreateNotificationDto
                    {
                        UserId = null,
                        Title = "Appointment Reminder Due",
                        Message = $"Reminder for {patientName}'s appointment on {appointmentTime:g} is due to be sent.",
                        Type = "AppointmentReminder",
                        Priority = "High",
                        LinkUrl = $"/bookings/{reminder.BookingId}/edit",
                        RelatedEntityType = "Booking",
                        RelatedEntityId = reminder.BookingId,
                        ExpiresAt = appointmentTime.AddHours(1)
                    });

                    // Moving the row out of Pending keeps the query in later runs from picking it
                    // up again.
                    reminder.Status = ReminderStatus.Sent;
                    reminder.IsSent = true;
                    reminder.SentAt = now;
                    reminder.ModifiedAt = now;
                    result.SentSuccessfully++;
                }
                catch (Exception ex)
                {
                    // Failed rows also leave Pending, so later runs do not retry them; the message
                    // is kept on the row and in the run summary.
                    result.Failed++;
                    result.Errors.Add($"Reminder {reminder.Id}: {ex.Message}");
                    reminder.Status = ReminderStatus.Failed;
                    reminder.FailureReason = ex.Message;
                    reminder.ModifiedAt = now;
                }
            }

            // One save persists the status changes of all rows at the end. If it throws, the outer
            // catch returns Failure and the counts gathered so far are dropped.
            await _reminderRepository.SaveChangesAsync(cancellationToken);
            return OperationResult<ReminderResultDto>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<ReminderResultDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<AppointmentReminderDto>>> GetRemindersAsync(
        DateTime? from = null, DateTime? to = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // With neither bound given, every reminder is returned, newest scheduled send time
            // first.
            IQueryable<AppointmentReminder> query = _reminderRepository.Query()
                .Include(r => r.Booking)
                .ThenInclude(b => b.Patient);

            // The lower bound is inclusive and compared exactly.
            if (from.HasValue) query = query.Where(r => r.ScheduledSendTime >= from.Value);
            // The upper bound is DateRanges.EndOfDay applied to the given value, compared
            // inclusively, rather than the raw value itself.
            if (to.HasValue) query = query.Where(r => r.ScheduledSendTime <= DateRanges.EndOfDay(to.Value));

            var reminders = await query.OrderByDescending(r => r.ScheduledSendTime).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<AppointmentReminderDto>>.Success(reminders.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AppointmentReminderDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<ReminderTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Only active templates are listed, sorted by name, so templates removed by
            // DeleteTemplateAsync disappear from this list.
            var templates = await _templateRepository.Query()
                .Where(t => t.IsActive)
                .OrderBy(t => t.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ReminderTemplateDto>>.Success(templates.Select(MapTemplateToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ReminderTemplateDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> CancelReminderAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var existing = await _reminderRepository.GetByIdAsync(id, cancellationToken);
            // A missing id gives a not-found result built through AddNotFoundError instead of the
            // generic Failure path.
            if (existing == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("AppointmentReminder");
                return notFound;
            }

            // The status is overwritten whatever it was before; leaving Pending is what keeps
            // SendRemindersAsync from ever picking this reminder up.
            existing.Status = ReminderStatus.Cancelled;
            existing.ModifiedAt = DateTime.UtcNow;
            await _reminderRepository.UpdateAsync(existing, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ReminderTemplateDto>> CreateOrUpdateTemplateAsync(
        ReminderTemplateCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // An Id that is null or Guid.Empty means create. Any other Id must exist, and a
            // missing one throws InvalidOperationException, which the catch below turns into a
            // failed result with that message.
            ReminderTemplate entity = (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
                ? (await _templateRepository.GetByIdAsync(dto.Id.Value, cancellationToken)
                   ?? throw new InvalidOperationException("ReminderTemplate not found"))
                : new ReminderTemplate();

            // ModifiedAt is stamped only on updates; new entities keep whatever defaults the model
            // gives them.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
                entity.ModifiedAt = DateTime.UtcNow;

            entity.Channel = dto.Channel;
            entity.Name = dto.Name;
            entity.TemplateText = dto.TemplateText;
            entity.HoursBeforeAppointment = dto.HoursBeforeAppointment;
            entity.IsActive = dto.IsActive;

            // The entity returned by AddAsync is the one mapped back, so the result carries the
            // values the repository assigned on insert.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
                await _templateRepository.UpdateAsync(entity, cancellationToken);
            else
                entity = await _templateRepository.AddAsync(entity, cancellationToken);

            return OperationResult<ReminderTemplateDto>.Success(MapTemplateToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ReminderTemplateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var existing = await _templateRepository.GetByIdAsync(id, cancellationToken);
            if (existing == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("ReminderTemplate");
                return notFound;
            }

            // A soft delete: the row stays but is no longer active, so it is left out of template
            // listings and of future scheduling. Reminders already created keep their own copy of
            // the text.
            existing.IsActive = false;
            existing.ModifiedAt = DateTime.UtcNow;
            await _templateRepository.UpdateAsync(existing, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<AppointmentReminderDto>>> GetByBookingAsync(Guid bookingId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Returns reminders of every status for the booking, newest scheduled send time first,
            // with patient names from the loaded booking.
            var reminders = await _reminderRepository.Query()
                .Include(r => r.Booking)
                .ThenInclude(b => b.Patient)
                .Where(r => r.BookingId == bookingId)
                .OrderByDescending(r => r.ScheduledSendTime)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<AppointmentReminderDto>>.Success(reminders.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AppointmentReminderDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> ScheduleRemindersForBookingAsync(Guid bookingId, CancellationToken cancellationToken = default)
    {
        try
        {
            var booking = await _bookingRepository.GetByIdAsync(bookingId, cancellationToken);
            if (booking == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Booking");
                return notFound;
            }

            // A booking without a patient cannot be reminded, so it fails before any templates are
            // read; this check also makes the later PatientId.Value read valid.
            if (booking.PatientId == null || booking.PatientId == Guid.Empty)
                return OperationResult.Failure("Booking has no associated patient to remind.");

            // StartDate is preferred, and the booking's Date is used when StartDate has no value.
            var appointmentTime = booking.StartDate ?? booking.Date;

            var activeTemplates = await _templateRepository.Query()
                .Where(t => t.IsActive)
                .OrderBy(t => t.Name)
                .ToListAsync(cancellationToken);

            // Each active template yields one reminder. Its send time is the appointment minus the
            // template's hours: for a 10:00 appointment, 24 hours gives 10:00 the day before and 2
            // hours gives 08:00. A send time that has already passed becomes due on the next
            // SendRemindersAsync run. The template text is copied, so later template edits do not
            // change queued reminders.
            var reminders = activeTemplates.Select(template => new AppointmentReminder
            {
                BookingId = booking.Id,
                PatientId = booking.PatientId.Value,
                Type = ReminderType.BeforeAppointment,
                Channel = template.Channel,
                Status = ReminderStatus.Pending,
                ScheduledTime = appointmentTime,
                ScheduledSendTime = appointmentTime - TimeSpan.FromHours(template.HoursBeforeAppointment),
                MessageText = template.TemplateText,
            }).ToList();

            // With no active templates nothing is added and the call still succeeds. Nothing here
            // checks for existing reminders, so each call adds a fresh set for the booking.
            if (reminders.Count > 0)
            {
                await _reminderRepository.AddRangeAsync(reminders, cancellationToken);
            }
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// PatientName is empty when the booking or patient was not loaded. MessageText falls back to
    /// the entity's Message field when MessageText is null.
    /// </summary>
    private static AppointmentReminderDto MapToDto(AppointmentReminder r)
    {
        return new AppointmentReminderDto
        {
            Id = r.Id,
            BookingId = r.BookingId,
            PatientId = r.PatientId,
            PatientName = r.Booking?.Patient?.Name ?? string.Empty,
            Channel = r.Channel,
            Status = r.Status,
            ScheduledSendTime = r.ScheduledSendTime,
            SentAt = r.SentAt,
            MessageText = r.MessageText ?? r.Message,
            FailureReason = r.FailureReason
        };
    }

    /// <summary>
    /// A field-for-field copy that includes inactive state, so callers can see a template that was
    /// just deactivated through CreateOrUpdateTemplateAsync.
    /// </summary>
    private static ReminderTemplateDto MapTemplateToDto(ReminderTemplate t)
    {
        return new ReminderTemplateDto
        {
            Id = t.Id,
            Channel = t.Channel,
            Name = t.Name,
            TemplateText = t.TemplateText,
            HoursBeforeAppointment = t.HoursBeforeAppointment,
            IsActive = t.IsActive
        };
    }
}
