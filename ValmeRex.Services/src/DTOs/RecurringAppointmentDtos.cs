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
    /// <summary>
    /// The first date of the series from today on: StartDate stepped by IntervalValue (at least 1)
    /// days, weeks, two weeks, months or quarters as Pattern says (Custom counts days); null once
    /// that date is past EndDate.
    /// </summary>
    public DateTime? NextOccurrenceDate
    {
        get
        {
            var next = StartDate.Date;
            for (var n = 1; next < DateTime.Today; n++) next = OccurrenceDate(n);
            return EndDate is { } end && next > end.Date ? null : next;
        }
    }

    private DateTime OccurrenceDate(int n)
    {
        var step = Math.Max(IntervalValue, 1);
        return Pattern switch
        {
            "Daily" or "Custom" => StartDate.Date.AddDays(step * n),
            "BiWeekly" => StartDate.Date.AddDays(14 * step * n),
            "Monthly" => StartDate.Date.AddMonths(step * n),
            "Quarterly" => StartDate.Date.AddMonths(3 * step * n),
            _ => StartDate.Date.AddDays(7 * step * n)
        };
    }

    /// <summary>The UI's name for Pattern.</summary>
    public string RecurrencePattern { get => Pattern; set => Pattern = value; }

    /// <summary>The interval the list shows in days: from StartDate to the series' second date.</summary>
    public int IntervalDays => (OccurrenceDate(1) - StartDate.Date).Days;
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
