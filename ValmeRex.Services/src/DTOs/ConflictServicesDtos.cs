/*
 * Carriers for scheduling data: rooms, weekly slot templates per employee, computed open slots,
 * blockouts for an employee or room, staff shifts, and the request and scored suggestions of a
 * schedule search. Nearly all members are plain get/set properties. Only
 * AvailableSlotDto.IsAvailable and ScheduleOptimizationRequestDto.PreferredDate contain logic, and
 * each reads from or writes to other properties of its own object.
 */
namespace ValmeRex.Services.DTOs;

public class RoomDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string Type { get; set; } = "Consultation";
    public int Capacity { get; set; } = 1;
    public string? Location { get; set; }
    public string? Description { get; set; }
    public string? Equipment { get; set; }
    public bool IsActive { get; set; } = true;
}

public class ScheduleSlotTemplateDto
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public Guid? RoomId { get; set; }
    public string? RoomName { get; set; }
    public DayOfWeek DayOfWeek { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public int SlotDurationMinutes { get; set; } = 30;
    /// <summary>
    /// Default of 1 booking per slot; AvailableSlotDto.MaxBookings carries the same kind of count
    /// for comparison against CurrentBookings.
    /// </summary>
    public int MaxBookings { get; set; } = 1;
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveUntil { get; set; }
    public bool IsActive { get; set; } = true;
}

public class AvailableSlotDto
{
    public DateTime Date { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public Guid? RoomId { get; set; }
    public string? RoomName { get; set; }
    public int CurrentBookings { get; set; }
    public int MaxBookings { get; set; }
    /// <summary>
    /// IsAvailable is computed on each read and never stored. With MaxBookings 1, CurrentBookings 0
    /// gives true and 1 gives false. A MaxBookings of 0 always gives false.
    /// </summary>
    public bool IsAvailable => CurrentBookings < MaxBookings;
}

public class ScheduleBlockoutDto
{
    public Guid Id { get; set; }
    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public Guid? RoomId { get; set; }
    public string? RoomName { get; set; }
    public DateTime StartDateTime { get; set; }
    public DateTime EndDateTime { get; set; }
    public string? Reason { get; set; }
    public bool IsRecurring { get; set; }
}

public class StaffShiftDto
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public DateTime ShiftDate { get; set; }
    public string Type { get; set; } = "Morning";
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public int BreakMinutes { get; set; }
    public string Status { get; set; } = "Scheduled";
    public string? Notes { get; set; }
}

public class StaffShiftCreateDto
{
    public Guid EmployeeId { get; set; }
    public DateTime ShiftDate { get; set; }
    public string Type { get; set; } = "Morning";
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public int BreakMinutes { get; set; }
    public string? Notes { get; set; }
}

public class ScheduleSuggestionDto
{
    public DateTime SuggestedDate { get; set; }
    public TimeSpan SuggestedTime { get; set; }
    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public Guid? RoomId { get; set; }
    public string? RoomName { get; set; }
    public decimal Score { get; set; }
    public string? Reason { get; set; }
}

public class ScheduleOptimizationRequestDto
{
    public Guid PatientId { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public Guid? PreferredEmployeeId { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
    public TimeSpan? PreferredTimeFrom { get; set; }
    public TimeSpan? PreferredTimeTo { get; set; }

    /// <summary>
    /// PreferredDate reads and writes DateFrom. Setting it also fills DateTo, but only while DateTo
    /// is still default(DateTime). Setting PreferredDate to 10 March with DateTo unset gives a
    /// one-day range of 10 March to 10 March. If DateTo was set before PreferredDate, DateTo keeps
    /// its value, so the order in which a serializer assigns these properties changes the result.
    /// Setting DateFrom directly never touches DateTo.
    /// </summary>
    public DateTime PreferredDate { get => DateFrom; set { DateFrom = value; if (DateTo == default) DateTo = value; } }
    /// <summary>
    /// Defaults of 5 suggestions and a 30-minute duration apply when the caller sends neither
    /// value.
    /// </summary>
    public int MaxSuggestions { get; set; } = 5;
    public int DurationMinutes { get; set; } = 30;
}
