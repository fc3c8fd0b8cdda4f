/*
 * One scheduled shift for an employee on a date, with start and end as times of day, a type, break
 * minutes, a status and notes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Staff shift/duty record
/// </summary>
public class StaffShift : BaseEntity
{
    public Guid EmployeeId { get; set; }
    
    public DateTime ShiftDate { get; set; }
    
    /// <summary>
    /// Times are TimeSpan values paired with ShiftDate rather than full timestamps.
    /// </summary>
    public TimeSpan StartTime { get; set; }
    
    public TimeSpan EndTime { get; set; }
    
    public ShiftType Type { get; set; }
    
    /// <summary>
    /// Break duration in minutes
    /// </summary>
    public int BreakMinutes { get; set; }
    
    public ShiftStatus Status { get; set; }
    
    [MaxLength(1000)]
    public string? Notes { get; set; }

    public virtual Employee Employee { get; set; } = null!;
}
