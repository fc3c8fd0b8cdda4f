/*
 * A task with a category, priority, status, due date and an optional assignee, patient, creator
 * and related entity.
 */
namespace ValmeRex.Data.Models;

public class ClinicTask : BaseEntity
{
    public Employee? AssignedToEmployee { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public TaskCategory Category { get; set; }
    public TaskPriorityLevel Priority { get; set; }
    public ClinicTaskStatus Status { get; set; }
    public Guid? AssignedToEmployeeId { get; set; }
    /// <summary>
    /// Not nullable, so every task carries a due date.
    /// </summary>
    public DateTime DueDate { get; set; }
    public Guid? PatientId { get; set; }
    public string? RelatedEntityType { get; set; }
    /// <summary>
    /// The type name and the id are separate optional values, and nothing here requires both to be
    /// set.
    /// </summary>
    public Guid? RelatedEntityId { get; set; }
    public string? Notes { get; set; }
    public DateTime? CompletedDate { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public AppUser? CreatedByUser { get; set; }
    public Patient? Patient { get; set; }
}
