/*
 * Recall types and status, plus reminder channels, status and types.
 */
namespace ValmeRex.Data.Models;

public enum RecallType { FollowUp, Screening, Vaccination, AnnualCheckup, LabRecheck, Custom }
public enum RecallStatus { Scheduled, Sent, Responded, NoResponse, Cancelled }
public enum ReminderChannel { SMS, WhatsApp, Email }
public enum ReminderStatus { Pending, Sent, Delivered, Failed, Cancelled }
/// <summary>
/// SMS is 1 here but 0 in ReminderChannel, and WhatsApp is 4 here but 1 there.
/// </summary>
public enum ReminderType { InApp, SMS, Email, Push, WhatsApp, BeforeAppointment }
