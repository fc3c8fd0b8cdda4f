/*
 * One activity inside a care plan, with a type, status, schedule, assignee, sort position and an
 * optional link to another entity.
 */
namespace ValmeRex.Data.Models;

public class CarePlanActivity : BaseEntity
{
    public Guid CarePlanId { get; set; }
    public CarePlanActivityType ActivityType { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public CarePlanActivityStatus Status { get; set; }
    public Guid? AssignedToEmployeeId { get; set; }
    /// <summary>
    /// A plain int, and this class does not enforce uniqueness within a plan.
    /// </summary>
    public int SortOrder { get; set; }
    public string? Notes { get; set; }
    public Employee? AssignedToEmployee { get; set; }
    public DateTime? CompletedDate { get; set; }
    /// <summary>
    /// RelatedEntityId and RelatedEntityType are separate, so one may be set without the other.
    /// </summary>
    public Guid? RelatedEntityId { get; set; }
    public string? RelatedEntityType { get; set; }
}
