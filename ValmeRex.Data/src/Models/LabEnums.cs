/*
 * Lab order status and priority, lab result status, and lab integration status, each numbered from
 * 0.
 */
namespace ValmeRex.Data.Models;

public enum LabOrderStatus { Pending, SampleCollected, Processing, Completed, Cancelled }
public enum LabOrderPriority { Routine, Urgent, STAT }
public enum LabResultStatus { Pending, Processing, PendingVerification, Verified, Released, Cancelled }
public enum LabIntegrationStatus { Pending, Sent, Acknowledged, ResultReceived, Failed }
