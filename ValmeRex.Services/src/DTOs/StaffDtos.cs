/*
 * Holds staff records: credentials with expiry and CME credits, leave requests with their approval
 * outcome, per-employee performance figures, and shift schedules with their create/update input.
 * Status and type values travel either as enum member names in strings (credentials, leave) or as
 * the enums themselves (schedules). For schedules, the read view derives the display names from
 * the enums.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class StaffCredentialDto
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string CredentialType { get; set; } = string.Empty;
    public string? CredentialNumber { get; set; }
    public string? IssuingAuthority { get; set; }
    public DateTime IssueDate { get; set; }
    /// <summary>
    /// A null ExpiryDate means no expiry date is recorded.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }
    /// <summary>CredentialStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public int? CmeCredits { get; set; }
}

public class StaffLeaveDto
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    /// <summary>LeaveType member name.</summary>
    public string LeaveType { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// Stored as given, not computed from StartDate and EndDate here, so nothing in this class
    /// keeps the three consistent.
    /// </summary>
    public int TotalDays { get; set; }
    public string? Reason { get; set; }
    /// <summary>LeaveStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// The approval fields and RejectionReason are all nullable, since a request may not yet be
    /// decided.
    /// </summary>
    public string? ApprovedByName { get; set; }
    public DateTime? ApprovedDate { get; set; }
    public string? RejectionReason { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// Performance figures of one employee. The analytics service fills the period totals through the
/// constructor; the staff performance service fills the today/this-month figures.
/// </summary>
public class StaffPerformanceDto
{
    /// <summary>
    /// Declaring the parameterized constructor removes the implicit parameterless one. This empty
    /// constructor keeps object initializers and deserializers that need `new
    /// StaffPerformanceDto()` working.
    /// </summary>
    public StaffPerformanceDto()
    {
    }

    /// <summary>
    /// Sets only the five period totals. CompletedAppointments, CompletionRate, AverageRating and
    /// the today/this-month figures keep their defaults of zero until set separately.
    /// </summary>
    public StaffPerformanceDto(Guid employeeId, string employeeName, int totalAppointments, int patientCount, decimal revenue)
    {
        EmployeeId = employeeId;
        EmployeeName = employeeName;
        TotalAppointments = totalAppointments;
        PatientCount = patientCount;
        Revenue = revenue;
    }

    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;

    public int TotalAppointments { get; set; }
    public int CompletedAppointments { get; set; }
    /// <summary>A fraction, 0 to 1.</summary>
    public double CompletionRate { get; set; }
    public int PatientCount { get; set; }
    public decimal Revenue { get; set; }
    public double AverageRating { get; set; }

    public int PatientsSeenToday { get; set; }
    public int PatientsSeenThisMonth { get; set; }
    public decimal RevenueThisMonth { get; set; }
    public int AverageVisitDurationMinutes { get; set; }
    /// <summary>
    /// A percentage (for example 12.5), unlike CompletionRate, which is a 0 to 1 fraction.
    /// </summary>
    public double NoShowRatePercent { get; set; }
    public int AverageSatisfactionRating { get; set; }
}

public class StaffScheduleDto
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;
    public DateTime ShiftDate { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public ShiftType ShiftType { get; set; }
    /// <summary>
    /// Computed on each read with no setter, so it always follows ShiftType. Enum.ToString prints
    /// the number for a value with no defined member.
    /// </summary>
    public string ShiftTypeName => ShiftType.ToString();
    public StaffScheduleStatus Status { get; set; }
    /// <summary>
    /// Computed the same way from Status.
    /// </summary>
    public string StatusName => Status.ToString();
    public Guid? ResourceId { get; set; }
    public string? ResourceName { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Nullable: null means no break length is recorded, which is different from a zero-minute
    /// break.
    /// </summary>
    public double? BreakMinutes { get; set; }
}

public class StaffScheduleCreateUpdateDto
{
    /// <summary>
    /// Nullable, unlike the read view's Id; the read view also adds the status and the employee and
    /// resource names, which this input does not carry.
    /// </summary>
    public Guid? Id { get; set; }
    public Guid EmployeeId { get; set; }
    public DateTime ShiftDate { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public ShiftType ShiftType { get; set; }
    public Guid? ResourceId { get; set; }
    public string? Notes { get; set; }
    public double? BreakMinutes { get; set; }
}
