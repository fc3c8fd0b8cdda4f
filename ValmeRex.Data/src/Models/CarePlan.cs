/*
 * A patient's care plan with a status, dates, goals and its activities, optionally built from a
 * template and assigned by an employee.
 */
namespace ValmeRex.Data.Models;

public class CarePlan : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Goals { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// Nullable, so a plan can be open-ended.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Starts empty, never null, on a new plan.
    /// </summary>
    public ICollection<CarePlanActivity> Activities { get; set; } = new List<CarePlanActivity>();
    public CarePlanStatus Status { get; set; }
    public Guid PatientId { get; set; }
    public Patient Patient { get; set; } = null!;
    public Guid? TemplateId { get; set; }
    public CarePlanTemplate? Template { get; set; }
    public Guid? AssignedByEmployeeId { get; set; }
    public Employee? AssignedByEmployee { get; set; }
}
