namespace ValmeRex.Services.DTOs;

public class RecurringAppointmentDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string? ServiceName { get; set; }
    public string? Title { get; set; }
    /// <summary>RecurrencePattern member name, e.g. "Weekly".</summary>
    public string Pattern { get; set; } = string.Empty;
    public int IntervalValue { get; set; }
    /// <summary>DayOfWeek number, Sunday = 0.</summary>
    public int? PreferredDayOfWeek { get; set; }
    public TimeSpan? PreferredTime { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? MaxOccurrences { get; set; }
    public int OccurrencesGenerated { get; set; }
    /// <summary>RecurringAppointmentStatus member name, e.g. "Active" or "Paused".</summary>
    public string Status { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public DateTime? NextOccurrenceDate { get; set; }

    /// <summary>The UI's name for Pattern.</summary>
    public string RecurrencePattern { get => Pattern; set => Pattern = value; }

    /// <summary>The UI's name for IntervalValue.</summary>
    public int IntervalDays { get => IntervalValue; set => IntervalValue = value; }
}

public class RecurringAppointmentCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? EmployeeId { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string? Title { get; set; }
    /// <summary>RecurrencePattern member name; anything else becomes Weekly.</summary>
    public string? Pattern { get; set; }
    public int IntervalValue { get; set; } = 1;
    /// <summary>DayOfWeek number, Sunday = 0.</summary>
    public int? PreferredDayOfWeek { get; set; }
    public TimeSpan? PreferredTime { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? MaxOccurrences { get; set; }
    public string? Notes { get; set; }

    /// <summary>The UI's name for Pattern.</summary>
    public string? RecurrencePattern { get => Pattern; set => Pattern = value; }

    /// <summary>The UI's name for IntervalValue.</summary>
    public int IntervalDays { get => IntervalValue; set => IntervalValue = value; }
}
