using System;

namespace ValmeRex.Data.Models;

/// <summary>
/// Schedule blockout — lunch, meeting, block — can be added/removed by employees
/// </summary>
public class ScheduleBlockout : BaseEntity
{
    /// <summary>
    /// Both ids are optional, so a blockout can target an employee, a room, or both.
    /// </summary>
    public Guid? EmployeeId { get; set; }

    public Guid? RoomId { get; set; }

    public DateTime StartDateTime { get; set; }

    public DateTime EndDateTime { get; set; }

    public string? Reason { get; set; }

    public bool IsRecurring { get; set; } = false;

    public virtual Employee? Employee { get; set; }
    public virtual Room? Room { get; set; }
}
