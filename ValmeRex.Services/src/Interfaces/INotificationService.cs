namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

/// <summary>
/// Members without their own RemoteAccess attribute declare only this FrontDesk role. None of these
/// methods take a CancellationToken. They return bare dtos or Task rather than OperationResult.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface INotificationService
{
    // Create notification
    Task<NotificationDto> CreateAsync(CreateNotificationDto dto);

    // Get user notifications (own user only)
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task<List<NotificationDto>> GetUserNotificationsAsync([RemoteCaller] Guid userId, bool unreadOnly = false);

    // Get notification summary (own user only)
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task<NotificationSummaryDto> GetUserSummaryAsync([RemoteCaller] Guid userId);

    // Mark as read (own or clinic-wide only)
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task MarkAsReadAsync(Guid notificationId, [RemoteCaller] Guid userId);

    // Mark all as read (own user only)
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task MarkAllAsReadAsync([RemoteCaller] Guid userId);

    // Delete notification (own or clinic-wide only)
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task DeleteAsync(Guid notificationId, [RemoteCaller] Guid userId);

    // Delete expired notifications (Server only)
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task DeleteExpiredAsync();

    // Helper: Create notification from appointment
    Task CreateAppointmentReminderAsync(Guid bookingId, Guid userId, DateTime appointmentTime);

    // Helper: Create notification from follow-up
    Task CreateFollowUpReminderAsync(Guid examinationId, Guid userId, DateTime followUpDate);

    // Helper: Create notification from lab result
    Task CreateLabResultReadyAsync(Guid labOrderId, Guid userId, Guid patientId);

    // Helper: Create notification from invoice
    Task CreatePaymentDueAsync(Guid invoiceId, Guid userId, decimal amount);
}
