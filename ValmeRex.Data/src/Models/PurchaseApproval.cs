using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Approval entry for a purchase requisition
/// </summary>
public class PurchaseApproval : BaseEntity
{
    public Guid PurchaseRequisitionId { get; set; }
    
    public Guid ApproverEmployeeId { get; set; }
    
    /// <summary>
    /// Approval level (1 = first approver, 2 = second, etc.)
    /// </summary>
    public int ApprovalLevel { get; set; } = 1;
    public int ApprovalOrder { get; set; }
    
    /// <summary>
    /// Takes the enum's zero member until assigned; DecisionDate is separate and nullable, so an
    /// undecided entry need carry no date.
    /// </summary>
    public PurchaseApprovalDecision Decision { get; set; }
    public DateTime? DecisionDate { get; set; }
    
    [MaxLength(1000)]
    public string? Comments { get; set; }

    public virtual PurchaseRequisition PurchaseRequisition { get; set; } = null!;
    public virtual Employee ApproverEmployee { get; set; } = null!;
}
