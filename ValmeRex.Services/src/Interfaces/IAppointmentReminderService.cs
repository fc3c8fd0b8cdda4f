/*
 * Declares the reminder workflow under RemoteAccess.FrontDesk: reminder settings, message
 * templates, the reminders attached to bookings, and a call that sends the reminders that are due.
 * Every call is asynchronous and cancellable and returns OperationResult. Cancel, delete and
 * scheduling return only success or failure.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Appointment reminder settings, templates and the reminders scheduled for bookings.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IAppointmentReminderService
{
    /// <summary>
    /// Settings take no id, so there is one settings object to read and replace.
    /// </summary>
    Task<OperationResult<AppointmentReminderSettingsDto>> GetSettingsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<AppointmentReminderSettingsDto>> UpdateSettingsAsync(AppointmentReminderSettingsDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Sends the reminders that are due now.
    /// </summary>
    Task<OperationResult<ReminderResultDto>> SendRemindersAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<AppointmentReminderDto>>> GetRemindersAsync(
        DateTime? from = null, DateTime? to = null, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<ReminderTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult> CancelReminderAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// One call serves both creating and updating a template. It takes
    /// ReminderTemplateCreateUpdateDto and no separate id.
    /// </summary>
    Task<OperationResult<ReminderTemplateDto>> CreateOrUpdateTemplateAsync(
        ReminderTemplateCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<AppointmentReminderDto>>> GetByBookingAsync(Guid bookingId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Pairs with GetByBookingAsync for a single booking, but returns no reminder data, only
    /// success or failure.
    /// </summary>
    Task<OperationResult> ScheduleRemindersForBookingAsync(Guid bookingId, CancellationToken cancellationToken = default);
}
