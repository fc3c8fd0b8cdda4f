/*
 * Three booking shapes. The first is the create and update input, which identifies patient,
 * resource and doctor by nullable ids. The second is the full booking read back with display names
 * and queue-state flags. The third is a per-day count summary.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BookingCreateUpdateDto
{
    public Guid? PatientId { get; set; }
    public Guid? ResourceId { get; set; }
    public Guid? DoctorEmployeeId { get; set; }
    /// <summary>
    /// AllowOverlap defaults to false when not set.
    /// </summary>
    public bool AllowOverlap { get; set; }
    public DateTime Date { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public bool? Confirmed { get; set; }
    /// <summary>
    /// BookingType is an int rather than an enum, and the read shape pairs it with BookingTypeName.
    /// </summary>
    public int BookingType { get; set; }
    public int? DurationMinutes { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? TreatmentSeriesId { get; set; }
    public string SlotType { get; set; } = string.Empty;
    public Guid? Id { get; set; }
}

public class BookingDto
{
    public Guid Id { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public DateTime Date { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// Number and EnterNumber are separate ints, both 0 until set.
    /// </summary>
    public int Number { get; set; }
    public int EnterNumber { get; set; }
    /// <summary>
    /// Confirmed is a nullable bool, so it has three states: true, false or unset.
    /// </summary>
    public bool? Confirmed { get; set; }
    public bool IsAbsent { get; set; }
    public bool IsExamined { get; set; }
    public bool IsAssistChecked { get; set; }
    public int BookingType { get; set; }
    public string BookingTypeName { get; set; } = string.Empty;
    public int? DurationMinutes { get; set; }
    public Guid? ResourceId { get; set; }
    public string ResourceName { get; set; } = string.Empty;
    public Guid? DoctorEmployeeId { get; set; }
    public Guid? BranchId { get; set; }
    public string? DoctorName { get; set; }
    public Guid? TreatmentSeriesId { get; set; }
    public string TreatmentSeriesName { get; set; } = string.Empty;
    public string SlotType { get; set; } = string.Empty;
}

public class BookingSummaryDto
{
    public DateTime Date { get; set; }
    public int TotalBookings { get; set; }
    public int Examined { get; set; }
    /// <summary>
    /// Examined, Pending and Absent are independent counts; nothing here makes them add up to
    /// TotalBookings.
    /// </summary>
    public int Pending { get; set; }
    public int Absent { get; set; }
}
