/*
 * Defines clinic tasks as created and as returned. The create shape takes category and priority as
 * free strings. The returned shape adds Status, completion date, creator, display names and
 * CreatedAt. A task may point at a patient, and at any other record through RelatedEntityType and
 * RelatedEntityId.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicTaskCreateDto
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public Guid? AssignedToEmployeeId { get; set; }
    /// <summary>
    /// DueDate is required and non-nullable, so an unset value is DateTime.MinValue.
    /// </summary>
    public DateTime DueDate { get; set; }
    public Guid? PatientId { get; set; }
    public string? RelatedEntityType { get; set; }
    /// <summary>
    /// The pair is loose, since nothing here checks that the type string matches the identifier.
    /// </summary>
    public Guid? RelatedEntityId { get; set; }
    public string? Notes { get; set; }
}

public class ClinicTaskDto
{
    public Guid Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public Guid? AssignedToEmployeeId { get; set; }
    public string? AssignedToName { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public string? CreatedByName { get; set; }
    public DateTime DueDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? RelatedEntityType { get; set; }
    public Guid? RelatedEntityId { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; }
}
