/*
 * Purchase requisition status, purchase order status and approval decisions.
 */
namespace ValmeRex.Data.Models;

public enum PurchaseRequisitionStatus { Draft, PendingApproval, Approved, Rejected, ConvertedToPO, Cancelled }
/// <summary>
/// Draft is 1, so 0 has no name and Cancelled is 7.
/// </summary>
public enum PurchaseOrderStatus { Draft = 1, Submitted, Approved, Ordered, PartiallyReceived, Received, Cancelled }
public enum PurchaseApprovalDecision { Pending, Approved, Rejected, Deferred }
