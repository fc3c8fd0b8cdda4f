/*
 * One calendar entry for display, with start and end times, status and color strings, optional
 * patient, resource, doctor and branch, and notes.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CalendarEventDto
{
    public Guid Id { get; set; }
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// Start and End are plain DateTime values with no ordering enforced here, and IsAllDay is a
    /// separate flag.
    /// </summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? PatientName { get; set; }
    public Guid? PatientId { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Color { get; set; } = string.Empty;
    public bool IsAllDay { get; set; }
    public string? Notes { get; set; }
    public Guid? ResourceId { get; set; }
    public string ResourceName { get; set; } = string.Empty;
    public Guid? DoctorId { get; set; }
    public string? DoctorName { get; set; }
    public string? Reason { get; set; }
    public Guid? BranchId { get; set; }
}
