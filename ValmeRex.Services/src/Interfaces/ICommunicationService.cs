/*
 * Contract for patient correspondence, exposed remotely at FrontDesk access: message templates,
 * sending single, templated or bulk messages, the log of sent messages, scheduled sends and
 * statistics. Its methods return plain DTOs, nullable DTOs or bool rather than OperationResult
 * wrappers. The send calls take the acting user through a RemoteCaller parameter that defaults to
 * null.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Patient correspondence: template CRUD, per-patient messages, scheduled sends
/// and statistics.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface ICommunicationService
{
    #region Templates
    /// <summary>
    /// Each filter is optional and defaults to null, and type and category are plain strings rather
    /// than enums.
    /// </summary>
    Task<List<CommunicationTemplateDto>> GetTemplatesAsync(string? type = null, string? category = null, bool? isActive = null);
    Task<CommunicationTemplateDto?> GetTemplateByIdAsync(Guid id);
    Task<CommunicationTemplateDto> CreateTemplateAsync(CommunicationTemplateDto dto);
    Task<CommunicationTemplateDto> UpdateTemplateAsync(CommunicationTemplateDto dto);
    Task<bool> DeleteTemplateAsync(Guid id);
    Task<CommunicationTemplateDto?> GetDefaultTemplateAsync(string category, string type);
    #endregion

    #region Messages
    Task<CommunicationLogDto> SendMessageAsync(SendMessageDto dto, [RemoteCaller] Guid? userId = null);
    /// <summary>
    /// The template is chosen by id and the recipient by patient id, and placeholders are an
    /// optional name-to-value map.
    /// </summary>
    Task<CommunicationLogDto> SendFromTemplateAsync(Guid templateId, Guid patientId, Dictionary<string, string>? placeholders = null, [RemoteCaller] Guid? userId = null);
    Task<List<CommunicationLogDto>> SendBulkAsync(List<SendMessageDto> messages, [RemoteCaller] Guid? userId = null);
    #endregion

    #region Communication Log
    Task<List<CommunicationLogDto>> GetLogsAsync(Guid? patientId = null, string? type = null, string? status = null, DateTime? fromDate = null, DateTime? toDate = null);
    Task<CommunicationLogDto?> GetLogByIdAsync(Guid id);
    #endregion

    #region Scheduled Messages
    Task<List<ScheduledCommunicationDto>> GetScheduledAsync(string? status = null);
    Task<ScheduledCommunicationDto> ScheduleMessageAsync(ScheduledCommunicationDto dto);
    Task<bool> CancelScheduledAsync(Guid id);
    /// <summary>
    /// Takes no arguments and returns nothing, so the implementation alone decides which scheduled
    /// messages it handles.
    /// </summary>
    Task ProcessScheduledMessagesAsync();
    #endregion

    #region Statistics
    Task<CommunicationStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null);
    #endregion

    #region Helpers
    Task ScheduleAppointmentReminderAsync(Guid bookingId, int hoursBeforeAppointment = 24);
    Task SchedulePaymentReminderAsync(Guid invoiceId);
    #endregion
}
