/*
 * Weekly booking template for one employee and an optional room: on a given weekday, between two
 * times of day, slots of a set length that each take up to MaxBookings, within optional effective
 * dates.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Schedule slot template for appointment booking
/// </summary>
public class ScheduleSlotTemplate : BaseEntity
{
    public Guid EmployeeId { get; set; }

    public Guid? RoomId { get; set; }

    public DayOfWeek DayOfWeek { get; set; }

    /// <summary>
    /// Times of day are held as TimeSpan and paired with DayOfWeek rather than with a calendar
    /// date.
    /// </summary>
    public TimeSpan StartTime { get; set; }

    public TimeSpan EndTime { get; set; }

    public int SlotDurationMinutes { get; set; } = 30;

    public int MaxBookings { get; set; } = 1;

    public bool IsActive { get; set; } = true;

    public DateTime? EffectiveFrom { get; set; }

    public DateTime? EffectiveUntil { get; set; }

    public virtual Employee Employee { get; set; } = null!;
    public virtual Room? Room { get; set; }
}
