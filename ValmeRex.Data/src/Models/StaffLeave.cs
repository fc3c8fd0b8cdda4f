/*
 * One leave request for an employee with its type, date range, stored day count, reason, status,
 * and approver, approval date or rejection reason.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Staff leave record
/// </summary>
public class StaffLeave : BaseEntity
{
    public Guid EmployeeId { get; set; }
    
    public LeaveType LeaveType { get; set; }
    
    /// <summary>
    /// TotalDays is stored, not computed from StartDate and EndDate here, so changing either date
    /// means updating it as well.
    /// </summary>
    public DateTime StartDate { get; set; }
    
    public DateTime EndDate { get; set; }
    
    /// <summary>
    /// Total days (calculated)
    /// </summary>
    public int TotalDays { get; set; }
    
    [MaxLength(500)]
    public string? Reason { get; set; }
    
    public LeaveStatus Status { get; set; }
    
    public Guid? ApprovedByEmployeeId { get; set; }
    
    public DateTime? ApprovedDate { get; set; }
    
    [MaxLength(200)]
    public string? RejectionReason { get; set; }
    
    [MaxLength(500)]
    public string? Notes { get; set; }

    public virtual Employee Employee { get; set; } = null!;
    public virtual Employee? ApprovedByEmployee { get; set; }
}
