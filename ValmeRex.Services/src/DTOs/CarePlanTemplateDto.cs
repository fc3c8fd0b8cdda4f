/*
 * One flat shape for care plan templates, used both for editing and for display.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CarePlanTemplateDto
{
    public string Name { get; set; } = string.Empty;
    public string? Specialty { get; set; }
    public string? Description { get; set; }
    public string? Conditions { get; set; }
    public int DurationDays { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// These three fields hold JSON as raw strings, and nothing here parses or validates them.
    /// </summary>
    public string? TasksJson { get; set; }
    public string? MedicationsJson { get; set; }
    public string? FollowUpScheduleJson { get; set; }
    public Guid Id { get; set; }
}
