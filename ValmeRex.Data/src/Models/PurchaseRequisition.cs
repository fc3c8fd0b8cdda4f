/*
 * Header for a request to buy, covering who asked, when, for which department, why and for roughly
 * how much, with a status and its approval rows; once approved it can point at the purchase order
 * it produced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Purchase requisition header
/// </summary>
public class PurchaseRequisition : BaseEntity
{
    [Required]
    [MaxLength(50)]
    public string RequisitionNumber { get; set; } = string.Empty;
    
    public Guid RequestedByEmployeeId { get; set; }
    
    /// <summary>
    /// RequestDate defaults to the UTC construction time, while RequestedDate is a separate
    /// nullable field with no default.
    /// </summary>
    public DateTime RequestDate { get; set; } = DateTime.UtcNow;
    public DateTime? RequestedDate { get; set; }
    public DateTime? RequiredByDate { get; set; }
    
    public PurchaseRequisitionStatus Status { get; set; }
    
    [MaxLength(100)]
    public string? Department { get; set; }
    
    [MaxLength(500)]
    public string? Justification { get; set; }
    
    public decimal EstimatedTotal { get; set; }

    /// <summary>
    /// Links to created PO when requisition is approved
    /// </summary>
    public Guid? PurchaseOrderId { get; set; }

    [MaxLength(1000)]
    public string? Notes { get; set; }

    public virtual Employee RequestedByEmployee { get; set; } = null!;
    public virtual ICollection<PurchaseApproval> Approvals { get; set; } = new List<PurchaseApproval>();
}
