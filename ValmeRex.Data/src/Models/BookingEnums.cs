/*
 * Booking type, online booking status, and recurrence pattern and status for recurring
 * appointments.
 */
namespace ValmeRex.Data.Models;

public enum BookingType { Scheduled, WalkIn, Recurring, FollowUp }
public enum OnlineBookingStatus { Pending, Confirmed, Rejected, Cancelled, NoShow }
/// <summary>
/// Custom is pinned at 99, which leaves 5 to 98 unnamed after Quarterly (4).
/// </summary>
public enum RecurrencePattern { Daily, Weekly, BiWeekly, Monthly, Quarterly, Custom = 99 }
public enum RecurringAppointmentStatus { Active, Paused, Completed, Cancelled }
