/*
 * Describes an employee's link to an external calendar provider, with the sync direction as text,
 * an enabled flag and the last sync time if there was one.
 */
namespace ValmeRex.Services.DTOs;

public class ExternalCalendarLinkDto
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string Provider { get; set; } = string.Empty;
    public string SyncDirection { get; set; } = string.Empty;
    public bool SyncEnabled { get; set; }
    public DateTime? LastSyncDate { get; set; }
    public DateTime CreatedAt { get; set; }
}
