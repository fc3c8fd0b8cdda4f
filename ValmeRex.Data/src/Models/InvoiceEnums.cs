/*
 * Direction, priority and status of a referral.
 */
namespace ValmeRex.Data.Models;

public enum ReferralDirection { Outgoing, Incoming }
public enum ReferralPriority { Routine, Urgent, Emergency }
/// <summary>
/// Draft is -1, so Pending is 0 and is the default value.
/// </summary>
public enum ReferralStatus { Draft = -1, Pending, Sent, Acknowledged, Scheduled, Completed, Cancelled, Expired }
