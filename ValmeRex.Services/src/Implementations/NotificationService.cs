/*
 * Creates, lists, counts, marks read and deletes notification rows through one shared
 * ServerDbContext, saving at the end of each changing call. Every per-user method starts from
 * ForUser, so it sees only that user's rows plus rows with no user, and only rows that have not
 * expired. The typed helpers fill a CreateNotificationDto with a fixed title, type, priority, link
 * and expiry, then hand it to CreateAsync, which turns the type and priority names back into
 * enums. Only DeleteExpiredAsync skips ForUser, clearing expired rows of every user.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// In-app notifications of the current clinic. A notification with no UserId goes to every user
/// of the clinic; expired notifications are no longer listed and are removed by DeleteExpiredAsync.
/// </summary>
public class NotificationService : INotificationService
{
    /// <summary>How many of the newest notifications the summary carries.</summary>
    private const int RecentCount = 5;

    /// <summary>
    /// Queries here do not call AsNoTracking, so rows loaded for marking read or deleting are
    /// tracked, and their changes are written by SaveChangesAsync.
    /// </summary>
    private readonly ServerDbContext _context;

    public NotificationService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<NotificationDto> CreateAsync(CreateNotificationDto dto)
    {
        // Type and priority arrive as names; an unknown name falls back to Info and Normal.
        var notification = new Notification
        {
            UserId = dto.UserId,
            Title = dto.Title,
            Message = dto.Message,
            Type = Enum.TryParse<NotificationType>(dto.Type, true, out var type) ? type : NotificationType.Info,
            Priority = Enum.TryParse<NotificationPriority>(dto.Priority, true, out var priority) ? priority : NotificationPriority.Normal,
            LinkUrl = dto.LinkUrl,
            RelatedEntityType = dto.RelatedEntityType,
            RelatedEntityId = dto.RelatedEntityId,
            ExpiresAt = dto.ExpiresAt,
            CreatedAt = DateTime.UtcNow
        };
        // CreatedAt comes from UtcNow and IsRead keeps its default; the DTO is mapped only after
        // SaveChangesAsync, so it shows the row as saved.
        _context.Notifications.Add(notification);
        await _context.SaveChangesAsync();
        return MapToDto(notification);
    }

    public async Task<List<NotificationDto>> GetUserNotificationsAsync(Guid userId, bool unreadOnly = false)
    {
        // Newest first. unreadOnly narrows the user and expiry filter from ForUser rather than
        // replacing it.
        var query = ForUser(userId);
        if (unreadOnly) query = query.Where(n => !n.IsRead);
        var notifications = await query
            .OrderByDescending(n => n.CreatedAt)
            .ToListAsync();
        return notifications.Select(MapToDto).ToList();
    }

    public async Task<NotificationSummaryDto> GetUserSummaryAsync(Guid userId)
    {
        // ForUser fixes its cutoff time when called, so the list and all three counts below use
        // the same expiry moment even though each runs as its own query.
        var query = ForUser(userId);
        var recent = await query
            .OrderByDescending(n => n.CreatedAt)
            .Take(RecentCount)
            .ToListAsync();
        // Urgent counts only unread rows of High or Urgent priority; e.g. three unread rows of
        // Normal, High and Urgent priority give UnreadCount 3 and UrgentCount 2.
        return new NotificationSummaryDto
        {
            TotalCount = await query.CountAsync(),
            UnreadCount = await query.CountAsync(n => !n.IsRead),
            UrgentCount = await query.CountAsync(n => !n.IsRead
                && (n.Priority == NotificationPriority.High || n.Priority == NotificationPriority.Urgent)),
            RecentNotifications = recent.Select(MapToDto).ToList()
        };
    }

    public async Task MarkAsReadAsync(Guid notificationId, Guid userId)
    {
        // An unknown id, another user's row or an expired row gives null, and the call returns
        // quietly; a row already read keeps its first ReadAt. A clinic-wide row is marked on the
        // shared record itself, so it then reads as read for every user.
        var notification = await ForUser(userId).FirstOrDefaultAsync(n => n.Id == notificationId);
        if (notification == null || notification.IsRead) return;
        notification.IsRead = true;
        notification.ReadAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
    }

    public async Task MarkAllAsReadAsync(Guid userId)
    {
        var now = DateTime.UtcNow;
        // All rows marked in one call share the same ReadAt, and nothing is saved when none were
        // unread.
        var unread = await ForUser(userId).Where(n => !n.IsRead).ToListAsync();
        foreach (var notification in unread)
        {
            notification.IsRead = true;
            notification.ReadAt = now;
        }
        if (unread.Count > 0) await _context.SaveChangesAsync();
    }

    public async Task DeleteAsync(Guid notificationId, Guid userId)
    {
        // Goes through ForUser like the mark-read calls, so any user can remove a clinic-wide row,
        // which then disappears for all users.
        var notification = await ForUser(userId).FirstOrDefaultAsync(n => n.Id == notificationId);
        if (notification == null) return;
        _context.Notifications.Remove(notification);
        await _context.SaveChangesAsync();
    }

    public async Task DeleteExpiredAsync()
    {
        var now = DateTime.UtcNow;
        // Strictly earlier than now, while ForUser hides rows whose ExpiresAt is not later than
        // now, so a row expiring at exactly this moment is already hidden but is deleted only on a
        // later run; rows with no ExpiresAt are never removed.
        var expired = await _context.Notifications
            .Where(n => n.ExpiresAt != null && n.ExpiresAt < now)
            .ToListAsync();
        if (expired.Count == 0) return;
        _context.Notifications.RemoveRange(expired);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Expires one hour after the appointment time, e.g. an appointment at 14:00 stops being listed
    /// after 15:00, compared against UtcNow in ForUser. The message formats the time with the
    /// current culture's general pattern.
    /// </summary>
    public Task CreateAppointmentReminderAsync(Guid bookingId, Guid userId, DateTime appointmentTime) =>
        CreateAsync(new CreateNotificationDto
        {
            UserId = userId,
            Title = "Appointment Reminder",
            Message = $"You have an appointment on {appointmentTime:g}.",
            Type = nameof(NotificationType.AppointmentReminder),
            Priority = nameof(NotificationPriority.High),
            LinkUrl = $"/bookings/{bookingId}/edit",
            RelatedEntityType = "Booking",
            RelatedEntityId = bookingId,
            ExpiresAt = appointmentTime.AddHours(1)
        });

    public Task CreateFollowUpReminderAsync(Guid examinationId, Guid userId, DateTime followUpDate) =>
        CreateAsync(new CreateNotificationDto
        {
            UserId = userId,
            Title = "Follow-up Due",
            Message = $"A follow-up visit is due on {followUpDate:d}.",
            Type = nameof(NotificationType.FollowUpReminder),
            Priority = nameof(NotificationPriority.Normal),
            LinkUrl = "/examinations",
            RelatedEntityType = "Examination",
            RelatedEntityId = examinationId,
            ExpiresAt = followUpDate.AddDays(7)
        });

    /// <summary>
    /// Unlike the two reminders above, this notice and the payment notice expire 30 days after
    /// creation, not relative to a date passed in.
    /// </summary>
    public Task CreateLabResultReadyAsync(Guid labOrderId, Guid userId, Guid patientId) =>
        CreateAsync(new CreateNotificationDto
        {
            UserId = userId,
            Title = "Lab Result Ready",
            Message = "A lab result is ready for review.",
            Type = nameof(NotificationType.LabResultReady),
            Priority = nameof(NotificationPriority.High),
            LinkUrl = $"/patients/{patientId}",
            RelatedEntityType = "LabOrder",
            RelatedEntityId = labOrderId,
            ExpiresAt = DateTime.UtcNow.AddDays(30)
        });

    /// <summary>
    /// N2 follows the current culture, e.g. 1234.5 becomes 1,234.50 under an English culture.
    /// </summary>
    public Task CreatePaymentDueAsync(Guid invoiceId, Guid userId, decimal amount) =>
        CreateAsync(new CreateNotificationDto
        {
            UserId = userId,
            Title = "Payment Due",
            Message = $"A payment of {amount:N2} is due.",
            Type = nameof(NotificationType.PaymentDue),
            Priority = nameof(NotificationPriority.Normal),
            LinkUrl = $"/billing/invoice/{invoiceId}/print",
            RelatedEntityType = "Invoice",
            RelatedEntityId = invoiceId,
            ExpiresAt = DateTime.UtcNow.AddDays(30)
        });

    /// <summary>The user's own and the clinic-wide notifications that have not expired.</summary>
    private IQueryable<Notification> ForUser(Guid userId)
    {
        // Read once per call, so the returned query keeps comparing against this value each time
        // it is executed.
        var now = DateTime.UtcNow;
        return _context.Notifications
            .Where(n => (n.UserId == null || n.UserId == userId) && (n.ExpiresAt == null || n.ExpiresAt > now));
    }

    /// <summary>
    /// Type and Priority are written as enum member names, the same form CreateAsync parses back.
    /// </summary>
    private static NotificationDto MapToDto(Notification notification) => new()
    {
        Id = notification.Id,
        UserId = notification.UserId,
        Title = notification.Title,
        Message = notification.Message,
        Type = notification.Type.ToString(),
        Priority = notification.Priority.ToString(),
        LinkUrl = notification.LinkUrl,
        RelatedEntityType = notification.RelatedEntityType,
        RelatedEntityId = notification.RelatedEntityId,
        IsRead = notification.IsRead,
        ReadAt = notification.ReadAt,
        CreatedAt = notification.CreatedAt,
        ExpiresAt = notification.ExpiresAt
    };
}
