/*
 * Handover status and priority, plus a separate shift handover status.
 */
namespace ValmeRex.Data.Models;

public enum HandoverStatus { Draft, Submitted, Acknowledged }
public enum HandoverPriority { Routine, Important, Urgent, Critical }
public enum ShiftHandoverStatus { Pending, Submitted, Acknowledged, Completed }
