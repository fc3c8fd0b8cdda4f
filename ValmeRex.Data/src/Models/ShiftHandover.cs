/*
 * Handover from one employee to another at a shift change, with shift times, a summary, a status,
 * an acknowledgement time and its list of items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Shift handover record
/// </summary>
public class ShiftHandover : BaseEntity
{
    public Guid FromEmployeeId { get; set; }
    
    public Guid ToEmployeeId { get; set; }
    
    public DateTime HandoverTime { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Each of the three times defaults to UtcNow at construction, so a new record shows an
    /// effectively zero-length shift until they are set.
    /// </summary>
    public DateTime ShiftStartTime { get; set; } = DateTime.UtcNow;
    
    public DateTime ShiftEndTime { get; set; } = DateTime.UtcNow;
    
    [MaxLength(1000)]
    public string? Summary { get; set; }
    
    public ShiftHandoverStatus Status { get; set; }
    
    public DateTime? AcknowledgedAt { get; set; }
    
    [MaxLength(500)]
    public string? Notes { get; set; }

    public virtual ICollection<HandoverItem> Items { get; set; } = new List<HandoverItem>();
    public virtual Employee FromEmployee { get; set; } = null!;
    public virtual Employee ToEmployee { get; set; } = null!;
}
