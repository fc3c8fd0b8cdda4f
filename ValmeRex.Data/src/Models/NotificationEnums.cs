/*
 * Notification priority, type and delivery status, Sdoh domain, referral status and risk level,
 * service order category, priority and status, and staff schedule and shift values.
 */
namespace ValmeRex.Data.Models;

public enum NotificationPriority { Low, Normal, High, Urgent }
public enum NotificationType { Info, Warning, Alert, Reminder, AppointmentReminder, FollowUpReminder, LabResultReady, PaymentDue, SystemMessage, ScanReportReady }
/// <summary>
/// Values run from Pending (0) to Undeliverable (7), with Queued at 6 after Failed (4) and Bounced
/// (5).
/// </summary>
public enum DeliveryStatus { Pending, Sent, Delivered, Read, Failed, Bounced, Queued, Undeliverable }
public enum SdohDomain { Housing, Food, Transportation, Education, Employment, Social, Safety, Financial }
public enum SdohReferralStatus { Pending, Accepted, InProgress, Completed, Declined, Cancelled }
public enum SdohRiskLevel { NoRisk, Low, Moderate, High }
public enum ServiceOrderCategory { Laboratory, Imaging, Procedure, Referral, Medication, Other }
public enum ServiceOrderPriority { Routine, Urgent, Stat, Asap }
public enum ServiceOrderStatus { Draft, Active, OnHold, Completed, Cancelled, EnteredInError }
/// <summary>
/// InProgress is 4 and NoShow 5, both after Cancelled (3).
/// </summary>
public enum StaffScheduleStatus { Scheduled, Confirmed, Completed, Cancelled, InProgress, NoShow }
// Shift tracking — distinct from StaffScheduleStatus (planning) vs ShiftStatus (actual clock-in/out)
public enum ShiftType { Morning, Afternoon, Evening, Night, FullDay, OnCall }
public enum ShiftStatus { Scheduled, CheckedIn, CheckedOut, Absent, Cancelled }
