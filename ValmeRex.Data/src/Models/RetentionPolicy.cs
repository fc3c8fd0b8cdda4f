/*
 * A data retention rule: the entity type, the days to keep, the action to take, an optional
 * filter, and the last and next run dates.
 */
namespace ValmeRex.Data.Models;

public class RetentionPolicy : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public int RetentionDays { get; set; }
    public RetentionAction Action { get; set; }
    public bool IsActive { get; set; } = true;
    public string? Description { get; set; }
    public string? FilterCriteria { get; set; }
    public DateTime? LastRunDate { get; set; }
    public DateTime? NextRunDate { get; set; }
}
