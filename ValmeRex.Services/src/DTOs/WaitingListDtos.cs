/*
 * Carries waiting-list entries between the service layer and its callers in two shapes. The read
 * shape holds ids, resolved display names and follow-up fields such as status, notification time
 * and booked appointment. The create shape holds only what the requester supplies.
 */
namespace ValmeRex.Services.DTOs;

public class WaitingListEntryDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? PreferredEmployeeId { get; set; }
    public string? PreferredEmployeeName { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string? ServiceName { get; set; }
    public string Priority { get; set; } = string.Empty;
    public DateTime RequestedDate { get; set; }
    public DateTime? PreferredDateFrom { get; set; }
    public DateTime? PreferredDateTo { get; set; }
    public TimeSpan? PreferredTimeFrom { get; set; }
    public TimeSpan? PreferredTimeTo { get; set; }

    public string Status { get; set; } = string.Empty;
    public DateTime? NotifiedAt { get; set; }
    public Guid? BookedAppointmentId { get; set; }
    public string? Notes { get; set; }
}

public class WaitingListEntryCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? PreferredEmployeeId { get; set; }
    public Guid? MedicalServiceId { get; set; }
    /// <summary>
    /// Defaults to "Normal" when the caller omits it, while the read shape's Priority starts empty.
    /// Neither shape limits the value to a fixed set.
    /// </summary>
    public string Priority { get; set; } = "Normal";
    public DateTime? PreferredDateFrom { get; set; }
    public DateTime? PreferredDateTo { get; set; }
    public TimeSpan? PreferredTimeFrom { get; set; }
    public TimeSpan? PreferredTimeTo { get; set; }
    public string? Notes { get; set; }
}
