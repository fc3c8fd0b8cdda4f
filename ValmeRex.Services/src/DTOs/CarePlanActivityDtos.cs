/*
 * Carries care plan activities in and out. The create shape takes a required ScheduledDate, and
 * the read shape adds completion state, the assignee's display name and a string Status.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CarePlanActivityCreateDto
{
    public Guid CarePlanId { get; set; }
    public string ActivityType { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime ScheduledDate { get; set; }
    public Guid? AssignedToEmployeeId { get; set; }
    /// <summary>
    /// SortOrder is a plain integer with no range enforced here, and it defaults to 0.
    /// </summary>
    public int SortOrder { get; set; }
    public string? Notes { get; set; }
}

public class CarePlanActivityDto
{
    public Guid Id { get; set; }
    public Guid CarePlanId { get; set; }
    public string ActivityType { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Nullable here though required on create, so a read may carry an activity with no scheduled
    /// date.
    /// </summary>
    public DateTime? ScheduledDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public Guid? AssignedToEmployeeId { get; set; }
    public string? AssignedToName { get; set; }
    public int SortOrder { get; set; }
    public string? Notes { get; set; }
}
