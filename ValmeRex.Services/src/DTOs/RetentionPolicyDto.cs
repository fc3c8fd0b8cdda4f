/*
 * Describes a data retention policy: the entity type it covers, after how many days, what action
 * to take, and when it last ran and will next run.
 */
namespace ValmeRex.Services.DTOs;

public class RetentionPolicyDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public int RetentionDays { get; set; }
    /// <summary>RetentionAction member name; anything else becomes Delete.</summary>
    public string Action { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public string? Description { get; set; }
    /// <summary>
    /// Optional free text; this type sets no format for it.
    /// </summary>
    public string? FilterCriteria { get; set; }
    public DateTime? LastRunDate { get; set; }
    public DateTime? NextRunDate { get; set; }
}
