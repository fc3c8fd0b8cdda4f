/*
 * Defines care plans as sent in for creation and as returned for display. The returned plan embeds
 * its activities as CarePlanActivityDto items, so one read carries the whole plan. Template and
 * assigning employee are optional references, and each is paired with a display name on the read
 * side.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CarePlanCreateDto
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Goals { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public Guid? TemplateId { get; set; }
    public Guid? AssignedByEmployeeId { get; set; }
}

public class CarePlanDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? TemplateId { get; set; }
    public string? TemplateName { get; set; }
    public Guid? AssignedByEmployeeId { get; set; }
    public string? AssignedByName { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Goals { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? Notes { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so callers can iterate without a null check.
    /// </summary>
    public List<CarePlanActivityDto> Activities { get; set; } = new();
}
